/*
 * Numbers the kiosk's hardware and system components from 1; Printer, Validator and Modem match
 * EventSource numbers.
 */
using Interfaces.Event;

namespace Interfaces.Device
{
    public enum DeviceType
    {
        Printer = 1,
        Validator = 2,
        Modem = 3,
        CPU = 4,
        RAM = 5,
        VideoAdapter = 6,
        HDD = 7,
        Motherboard = 8,
        Mac = 9,
        OS = 10,
        Lan = 11
    }
}
