/*
 * Holds the codes shared by cash validator drivers: currencies, device states, failure and reject
 * codes, driver status codes, and a flags set selecting validator types. Many members carry
 * explicit numbers, and every member without one takes the previous value plus one. So inserting a
 * member inside a run shifts every value after it, and any stored or transmitted codes shift with
 * it.
 */
using System;

namespace Interfaces.CashValidator.Enums
{
    public enum ValidatorCurrency
    {
        UNK = 0,
        UAH,
        RUR,
        USD,
        EUR,
        /// <summary>
        /// MAX is 5, one past EUR, so it can serve as a count or as an exclusive bound over UNK
        /// through EUR.
        /// </summary>
        MAX
    };

    public enum ValidatorState
    {
        // universal states

        Undefined = 0x00,
        OffLine = 0x01,

        PowerUp = 0x10,
        PowerUpWithBillInValidator = 0x11,
        PowerUpWithBillInStacker = 0x12,
        Initialize = 0x13,

        // minimal states 

        Idling = 0x14,
        Accepting = 0x15,
        /// <summary>
        /// Accepting is 0x15 and Stacking is 0x17, so no member has the value 0x16.
        /// </summary>
        Stacking = 0x17,
        Returning = 0x18,
        Disabled = 0x19,
        Holding = 0x1A,
        Busy = 0x1B,
        Rejecting = 0x1C,
        CassetteFull = 0x41,
        CassetteRemoved = 0x42,
        ValidatorJammed = 0x43,
        BillJammed = 0x44,
        Cheated = 0x45,
        Pause = 0x46,
        Failure = 0x47,
        Escrow = 0x80,
        BillStacked = 0x81,
        BillReturned = 0x82,

    }

    public enum ValidatorFailureCode
    {
        StackMotor = 0x50,
        TranspMotorSpeed,
        TranspMotor,
        AlignMotor,
        CassetteStatus,
        OpticSensor,
        MagneticSensor,

        /// <summary>
        /// CapacitanceSensor jumps to 0x5F after the implicit run from StackMotor 0x50 to
        /// MagneticSensor 0x56.
        /// </summary>
        CapacitanceSensor = 0x5F,

        //jcm

        JcmStackMotor = 0xA2,
        JcmTranspMotorSpeed = 0xA5,
        JcmTranspMotor = 0xA6,
        JcmCashbox = 0xAB,
        JcmValidatorRemoved = 0xAF,
        /// <summary>
        /// JcmBootRom follows JcmValidatorRemoved 0xAF and so takes 0xB0. The run ends with
        /// JcmExternalRomWriting at 0xB3, which makes Max 0xB4.
        /// </summary>
        JcmBootRom,
        JcmExternalRom,
        JcmRom,
        JcmExternalRomWriting,

        Max

    }

    public enum ValidatorRejectCode
    {
        NoteAccepted,
        NoteLengthIncorrect,
        InvalidNote,
        InvalidNote1,
        InvalidNote2,
        InvalidNote3,
        ChannelInhibited,
        SecondNoteInsertedDuringRead,
        HostRejectedNote,
        InvalidNote4,
        InvalidNoteRead0,
        NoteTooLong,
        ValidatorDisabled,
        MechanismSlowOrStalled,
        StrimAttempt,
        FraudChannelReject,
        NoNotesInserted,
        InvalidNoteRead,
        TwistedNoteDetected,
        EscrowTimeOut,
        BarCodeScanFail,
        InvalidNoteRead1,
        InvalidNoteRead2,
        InvalidNoteRead3,
        InvalidNoteRead4,
        IncorrectNoteWidth,
        NoteTooShort,


        /// <summary>
        /// Four value ranges share this enum: 0 to 26 from NoteAccepted, 96 to 109 from Insertion,
        /// 113 to 126 from here, and 146 to 149 for the barcode members. No two members collide,
        /// and Max follows BarcodeStop at 150, which is not the member count.
        /// </summary>
        InsertionError = 113,  //113
        MagneticPatternError,
        SensorDetectedSomething,
        DataAmplitudeError,
        FeedError,
        DenominationAssessingError,
        PhotoPatternError,
        PhotoLevelError,
        BillWasDisabled,
        Reserved,
        OperationError,
        ABillWasDetectedAtTheWrongTime,
        LengthError,
        ColorPatternError,  //126

        Insertion = 0x60,
        Magnetic,
        Remained,
        Multiplying,
        Conveying,
        Identification,
        Verification,
        Optic,
        Inhibit,
        Capacity,
        Operation,
        /// <summary>
        /// Length is set explicitly to 0x6C, skipping 0x6B after Operation at 0x6A, and Uv then
        /// becomes 109.
        /// </summary>
        Length = 0x6C,
        Uv,                 //109

        Barcode = 0x92,
        BarcodeData = 0x93,
        BarcodeStart = 0x94,
        BarcodeStop = 0x95,

        Max
    }

    public enum ValidatorStatusCode
    {
        // general
        STATUS_OK = 0,
        /// <summary>
        /// Error codes start at 1000 and run implicitly to STATUS_NOT_FOUND at 1004, then jump in
        /// tens from 1010 to 1040.
        /// </summary>
        STATUS_ERROR = 1000,
        STATUS_OPEN_ERROR,
        STATUS_READ_ERROR,
        STATUS_WRITE_ERROR,
        STATUS_NOT_FOUND,
        STATUS_TIMEOUT = 1010,
        STATUS_SYNTAX_ERROR = 1020,
        STATUS_CRC_ERROR = 1030,
        STATUS_INVALID_PARAM = 1040,
        ModuleNotReady = 1050,

    }

    /// <summary>
    /// The members are distinct powers of two, so they combine with |. Auto is 1+2+4+8 = 15 with
    /// the flags of the first four drivers set, so testing Auto against any of them with &amp; gives
    /// a non-zero result; SS, FonSG26 and Glory2toX lie outside it.
    /// </summary>
    [Flags]
    public enum Validators
    {
        ITL = 1,
        CashCode = 2,
        CashFlow = 4,
        JCM = 8,
        Auto = ITL + CashCode + CashFlow + JCM,
        SS = 16,
        FonSG26 = 32,
        Glory2toX = 64,
    };
}
