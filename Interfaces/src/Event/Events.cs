/*
 * Event codes the kiosk raises and the subsystems they come from. Codes are grouped in hundreds by
 * subsystem: validator, printer, modem, player, web address, security, software, database and
 * equipment checks.
 */
using System.ServiceModel.Dispatcher;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.Event
{
    /// <summary>
    /// Software codes start at 709 rather than 700, and CasetteCapacityChanged is numbered among
    /// them at 716.
    /// </summary>
    public enum EventCode
    {
        ValidatorOnline = 100,
        ValidatorNotFound = 101,
        ValidatorCassetteRemoved = 102,
        ValidatorBillJammedInValidator = 103,
        ValidatorBillJammedInCassette = 104,
        ValidatorCassetteFull = 105,
        ValidatorPowerUp = 106,
        ValidatorBusy = 107,
        ValidatorFailure = 108,
        ValidatorSoftwareError = 109,
        ValidatorNonRespond = 110,
        ValidatorComPortChanged = 111,
        
        PrinterOnline = 200,
        PrinterNotFound = 201,
        PrinterPaperNearEnd = 202,
        PrinterPaperOut = 203,
        PrinterCoverOpen = 204,
        PrinterCutterError = 205,
        PrinterPresenterError = 206,
        PrinterUnrecoverableError = 207,
        PrinterAutoRecoveryError = 208,
        PrinterSoftwareError = 209,
        PrinterStatusUnknown = 210,
        PrinterMechanicalError = 211,

        ModemSignalQuality = 300,

        PlayerEnabled = 400,
        PlayerDisabled = 401,
        PlayerMissingFiles = 402,
        PlayerSecondScreenNotFound = 403,

        WebUrlAddressOnline = 500,
        WebUrlAddressOffline = 501,

        SecurityOn = 600,
        SecurityDeviceNotfound = 601,
        SecurityOff = 602,
        SecurityDoorOpen = 603,
        SecurityDoorHacked = 604,
        SecuritySabotage = 605,
        SecurityTempAlarm = 606,
        SecurityFloodAlarm = 607,
        SecurityHangAlarm = 608,

        SoftwareAuthorization = 709,
        SoftwareCertificate = 710,
        SoftwareException = 711,
        SoftwareNoFreeSpace = 712,
        SoftwareAuthorizationFailure = 713,
        SoftwareAuthorizationBlocked = 714,
        SoftwareAuthorizationUnlocked = 715,
        CasetteCapacityChanged = 716,
        LaunchSuccess = 717,
        
        DataBaseError = 800,
        DataBaseIsInitialized = 801,
        DataBaseCracking = 802,
        DataBaseSetPassword = 803,
        DataBaseChangePassword = 804,
        UpDatabase = 805,

        HardwareTestSuccessful = 900,
        ReplacementOfEquipment = 901,
        TechnicalInspection = 902
    }

    /// <summary>
    /// Code divided by 100 equals the source number for modem, player, security, software, database
    /// and equipment only. PrinterPaperOut is 203, and 203 / 100 = 2, which is Validator, not
    /// Printer. No source has value 5, so the 5xx web address codes have no matching source.
    /// </summary>
    public enum EventSource
    {
        Printer = 1,
        Validator = 2,
        Modem = 3,
        Player = 4,       
        Security = 6,
        Software = 7,
        DataBase = 8,
        Equipment = 9,
        Payment = 10,
        ServiceMenu = 11
    }
}
