/*
 * One row of the monitor transition table: a monitor at CurrentPosition moves to
 * TransitionPosition.
 */
namespace SettingsConfig.Sections
{
    public class TransitionTableRow
    {
        public Position CurrentPosition { get; set; }
        public Position TransitionPosition { get; set; }
    }
}
