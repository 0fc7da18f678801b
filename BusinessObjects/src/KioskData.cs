/*
 * Rows the kiosk keeps and reports to the events service: its event log, devices, traffic,
 * statistics, kiosk locks, survey votes and configuration history; the service-menu users and the
 * kiosk record the updates service sends.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects
{
    [DataContract(Name = "EventLog", Namespace = "")]
    public class EventLog
    {
        [DataMember] public int EventLogID { get; set; }
        [DataMember] public int EventSourceID { get; set; }
        [DataMember] public int EventID { get; set; }
        [DataMember] public DateTime TimeOccured { get; set; }
        [DataMember] public string BinData { get; set; }
    }

    [DataContract(Name = "KioskDevices", Namespace = "")]
    public class KioskDevices
    {
        [DataMember] public int KioskDeviceID { get; set; }
        [DataMember] public int DeviceTypeID { get; set; }
        [DataMember] public string DeviceModel { get; set; }
        [DataMember] public string DeviceSerial { get; set; }
        [DataMember] public string DeviceDescription { get; set; }
        [DataMember] public DateTime TimeInstalled { get; set; }
    }

    [DataContract(Name = "KioskTraffic", Namespace = "")]
    public class KioskTraffic
    {
        [DataMember] public int KioskTrafficID { get; set; }
        [DataMember] public DateTime Period { get; set; }
        [DataMember] public int Value { get; set; }
    }

    /// <summary>
    /// Блокировка киоска (kiosk lock) для онлайн-проверки реквизитов.
    /// </summary>
    [DataContract(Name = "KioskLosk", Namespace = "")]
    public class KioskLosk
    {
        [DataMember] public long kioskLockId { get; set; }
        [DataMember] public string kioskLockValue { get; set; }
    }

    [DataContract(Name = "KioskStatistics", Namespace = "")]
    public class KioskStatistics
    {
        [DataMember] public int KioskStatisticID { get; set; }
        [DataMember] public int StatisticTypeID { get; set; }
        [DataMember] public int StatisticObjectID { get; set; }
        [DataMember] public DateTime AccountingDate { get; set; }
        [DataMember] public decimal StatisticValue { get; set; }
        [DataMember] public int StatisticCount { get; set; }
        [DataMember] public bool NeedToSend { get; set; }
    }

    /// <summary>
    /// Тип статистики; GroupPeriodType - период накопления (StatisticGroupPeriodType).
    /// </summary>
    [DataContract(Name = "StatisticType", Namespace = "")]
    public class StatisticType
    {
        [DataMember] public int StatisticTypeID { get; set; }
        [DataMember] public string StatisticTypeName { get; set; }
        [DataMember] public int GroupPeriodType { get; set; }
    }

    public enum StatisticGroupPeriodType
    {
        Minute = 1,
        Hour,
        Day,
        Week,
        Month
    }

    /// <summary>
    /// Учитываемые события; значение - StatisticTypeID.
    /// </summary>
    public enum StatisticTypes
    {
        OpenedServiceCount = 1,
        Banner,
        BillRejected,
        BillReturned,
        NewService,
        ServiceSearch,
        ServicesCaption,
        ValidationRequests,
        MultiPay_ButtonNext
    }

    public class StatisticEventArgs : EventArgs
    {
        public StatisticEventArgs(int typeId, int objectId, decimal value)
        {
            TypeID = typeId;
            ObjectID = objectId;
            Value = value;
        }

        public int TypeID { get; private set; }
        public int ObjectID { get; private set; }
        public decimal Value { get; private set; }
    }

    [DataContract(Name = "User", Namespace = "")]
    public class User
    {
        [DataMember] public int UserID { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string UserLogin { get; set; }
        [DataMember] public string UserPassword { get; set; }
        [DataMember] public string UserMail { get; set; }
        [DataMember] public int? UserGroupProfileId { get; set; }
    }

    [DataContract(Name = "SurveyVoteData", Namespace = "")]
    public class SurveyVoteData
    {
        [DataMember] public int SurveyQuestionId { get; set; }
        [DataMember] public int SurveyAnswerId { get; set; }
        [DataMember] public string SurveyAnswerGuid { get; set; }
        [DataMember] public string AnswerGuid { get; set; }
        [DataMember] public string AnswerData { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public DateTime CreateDate { get; set; }
    }

    [DataContract(Name = "SurveyProfileQuestion", Namespace = "")]
    public class SurveyProfileQuestion
    {
        [DataMember] public int SurveyProfileId { get; set; }
        [DataMember] public int SurveyQuestionId { get; set; }
    }

    /// <summary>
    /// Запись истории изменения настроек киоска.
    /// </summary>
    [DataContract(Name = "ConnectionSettingsConfig", Namespace = "")]
    public class ConnectionSettingsConfig
    {
        [DataMember] public int KioskConfigId { get; set; }
        [DataMember] public int ParameterId { get; set; }
        [DataMember] public string SettingValue { get; set; }
        [DataMember] public int? UserId { get; set; }
        [DataMember] public DateTime CreateDate { get; set; }
        [DataMember] public DateTime SentDate { get; set; }
    }

    [DataContract(Name = "Kiosk", Namespace = "")]
    public class Kiosk
    {
        [DataMember] public int KioskId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Address { get; set; }
        [DataMember] public double Latitude { get; set; }
        [DataMember] public double Longitude { get; set; }
    }
}
