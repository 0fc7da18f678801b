/*
 * Where a monitor stands; the window is docked to the top or the bottom of the screen.
 */
namespace SettingsConfig.Sections
{
    public enum Position
    {
        Top,
        Bottom
    }
}
