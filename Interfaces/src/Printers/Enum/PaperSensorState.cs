/*
 * Paper sensor bits that combine: 0x3 means paper near end and paper out together; 0 is normal.
 */
namespace Interfaces.Printers.Enum
{
	[System.Flags]
	public enum PaperSensorState
	{
		PaperSensorStateNormal          = 0x0000,
		PaperSensorStatePaperNearEnd    = 0x0001,                                                  
		PaperSensorStatePaperOut        = 0x0002,
		PaperSensorStatePaperInPresenter= 0x0004
	}
}
