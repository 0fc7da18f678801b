/*
 * Left, center and right alignment as 0, 1 and 2; left is the default value.
 */
namespace Interfaces.Printers.Enum
{
    public enum AlignType
    {
        AlignTypeLeft   = 0x0,
        AlignTypeCenter = 0x1,
        AlignTypeRight  = 0x2
    }
}
