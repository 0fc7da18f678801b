/*
 * Implements the whole kiosk database contract with nothing behind it, so that code needing an
 * ITerminalDbLayer can run when no database is used. Every query answers null, zero, false, an
 * unset bool? or Collector.None. Every write, update, delete or mark-as-sent call returns without
 * effect, and property setters discard what they receive. The class keeps no state, so no call
 * order matters, and Initialize never turns IsInitialized true. Callers must tolerate null from
 * most collection members, because only GetAddressesList and GetSurveyQuestions return empty
 * collections instead.
 */
using System.Collections.Generic;


using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Common.BusinessObjects.Survey;

using System.Data.SQLite;
using System;
using Interfaces.DB;
using Interfaces.DB.Enums;
using System.Security.Cryptography.X509Certificates;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// The class has no fields, so every member returns the same constant whatever arguments or
    /// earlier calls it has seen.
    /// </summary>
    class DummyTerminalDbLayer : ITerminalDbLayer
    {
        #region IInitializable Members

        public Common.BusinessObjects.Enums.InitializePriority InitPriority
        {
            get
            {
                return Common.BusinessObjects.Enums.InitializePriority.None;
            }
        }

        /// <summary>
        /// Does nothing, so calling it zero, one or many times leaves the object as it was.
        /// </summary>
        public void Initialize()
        {
        }

        public void Uninitialize()
        {
        }

        /// <summary>
        /// Always false, even after Initialize has been called.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region IServiceManager Members

        public int? ParentButtonId(int buttonId)
        {
            return null;
        }

        public Common.BusinessObjects.ButtonInfo GetButtonInfo(int idButton)
        {
            return null;
        }

        public Common.BusinessObjects.ButtonInfo ButtonInfoToShow(int servId)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty list, even when buttons is empty, so callers must
        /// null-check before iterating.
        /// </summary>
        public List<Common.BusinessObjects.ButtonInfo> GetButtonInfos(int[] buttons)
        {
            return null;
        }
        public Common.BusinessObjects.ServiceInfo ServiceByIdentity(string identityValue)
        {
            return null;
        }


        /// <summary>
        /// False for any identity, which agrees with ServiceByIdentity above returning null.
        /// </summary>
        public bool HasServiceWithIdentity(string identity)
        {
            return false;
        }

        public Common.BusinessObjects.ServiceInfo GetServiceInfo(int serviceId)
        {
            return null;
        }

        /// <summary>
        /// filterInvisible has no effect; the result is null whichever value is passed.
        /// </summary>
        public List<Common.BusinessObjects.ServiceInfo> GetBriefServiceInfoList(int buttonID, bool filterInvisible = true)
        {
            return null;
        }

        public List<Common.BusinessObjects.ServiceInfo> GetBriefServicesList(IEnumerable<int> services)
        {
            return null;
        }

        public List<Common.BusinessObjects.ServiceInfo> GetServicesForButton(int buttonId)
        {
            return null;
        }

        public List<Common.BusinessObjects.ServicesGroup> Groups
        {
            get { return null; }
        }

        public Dictionary<int, string> ExistingServices
        {
            get { return null; }
        }

        /// <summary>
        /// Explicit implementation, reachable only through an IDBServiceManager reference;
        /// IDBTerminalDataProvider gets its own explicit ServicesCount below, and both are 0.
        /// </summary>
        int IDBServiceManager.ServicesCount
        {
            get { return 0; }
        }

        public List<int> NotValidServicesList
        {
            get { return null; }
        }

        public IDictionary<int, Interfaces.ClientService.Data.IServiceParameter[]> ServiceDataDictionary
        {
            get { return null; }
        }

        public List<Common.BusinessObjects.ServiceInfo> ServicesForSearch
        {
            get { return null; }
        }

        public List<Common.BusinessObjects.ServiceInfo> GetServicesForGroup(int groupid)
        {
            return null;
        }

        /// <summary>
        /// filter is never invoked, and pageSize and newServicesCount are ignored; the result is
        /// null.
        /// </summary>
        public List<Common.BusinessObjects.ServiceInfo> GetServiceInfoTop(int pageSize, int newServicesCount, Func<int, bool, bool> filter)
        {
            return null;
        }

        /// <summary>
        /// False for any id, so every service reads as inactive.
        /// </summary>
        public bool IsServiceActive(int serviceId)
        {
            return false;
        }

        public void UpdateButtonsInfo(Common.BusinessObjects.ButtonInfo btnInfo)
        {
        }

        /// <summary>
        /// The list overload and the single-service overload with its hash both discard their
        /// input.
        /// </summary>
        public void UpdateServicesInfo(List<Common.BusinessObjects.ServiceInfo> info)
        {

        }

        public void UpdateServicesInfo(Common.BusinessObjects.ServiceInfo serviceInfo, string serviceHash)
        {
        }

        public bool IsOnlineValidated(int serviceId)
        {
            return false;
        }

        public void UpdateServiceIntegrity(int servId, bool integrity)
        {

        }

        public void UpdateServicesIntegrity(bool integrity)
        {

        }

        public void DeleteServiceInfoById(int serviceId)
        {

        }



        /// <summary>
        /// IDBServiceManager and IDBTerminalDataProvider both declare ServicesCount, so C# lets the
        /// class carry both only as explicit implementations.
        /// </summary>
        int IDBTerminalDataProvider.ServicesCount
        {
            get { return 0; }
        }



        public void UpdateLanguages(List<Common.BusinessObjects.ServicePageLangParam> languages)
        {
        }

        /// <summary>
        /// 0 for any name, so a caller cannot tell a missing language from one whose id is 0.
        /// </summary>
        public int GetLanguageId(string name)
        {
            return 0;
        }

        /// <summary>
        /// Returns null for any langId, not an empty nested dictionary, so callers that index the
        /// result must check for null first.
        /// </summary>
        public Dictionary<int, Dictionary<string, Dictionary<int, string>>>
            FillLanguageDictionary(int langId)
        {
            return null;
        }

        /// <summary>
        /// IDBLanguageManager and IDBTerminalDataProvider both declare LanguagesCount, so each gets
        /// its own explicit getter; both report 0.
        /// </summary>
        int IDBLanguageManager.LanguagesCount
        {
            get { return 0; }
        }

        int IDBTerminalDataProvider.LanguagesCount
        {
            get { return 0; }
        }

        /// <summary>
        /// No user is ever found, whatever login and passwordMD5 are given.
        /// </summary>
        public Common.BusinessObjects.User GetUser(string login, string passwordMD5)
        {
            return null;
        }

        public void UpdateUsers(List<Common.BusinessObjects.User> users)
        {
        }

        int IDBUserManager.ServiceUsersCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns the null state of bool? for every userGroupId, including null; it never answers
        /// true or false.
        /// </summary>
        public bool? IsOnlySurvey(int? userGroupId)
        {
            return null;
        }

        int IDBTerminalDataProvider.ServiceUsersCount
        {
            get { return 0; }
        }



        int IDBTerminalDataProvider.KioskPropertiesCount
        {
            get { return 0; }
        }

        public bool CanBeEncashedWithoutCassette
        {
            get { return false; }
        }

        public Common.BusinessObjects.Map.KioskMap MapData
        {
            get { return null; }
        }

        public string GetKioskProperty(string name)
        {
            return null;
        }

        /// <summary>
        /// Both overloads, by string key and by KioskPropertyKeys, return null, so every property
        /// looks absent.
        /// </summary>
        public string GetKioskProperty(KioskPropertyKeys prop)
        {
            return null;
        }

        /// <summary>
        /// Returns false and stores nothing, so a later GetKioskProperty for the same key still
        /// returns null.
        /// </summary>
        public bool UpdateKioskProperty(string key, string value)
        {
            return false;
        }

        public void UpdateKioskProperties(IDictionary<string, string> properties)
        {
        }

        public void SetMapData(byte[] data)
        {

        }

        public Collector GetKioskCollector()
        {
            return Collector.None;
        }

        /// <summary>
        /// False for every key, which agrees with GetKioskProperty returning null.
        /// </summary>
        public bool HasKey(string key)
        {
            return false;
        }



        int IDBTerminalDataProvider.PlayListFilesCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Null, not an empty list, as are News, BigmirWeather and CurrencyRates below.
        /// </summary>
        public List<string> PlayListFiles
        {
            get { return null; }
        }

        public List<string> News
        {
            get { return null; }
        }

        public List<Common.BusinessObjects.BigmirWeather> BigmirWeather
        {
            get { return null; }
        }

        public List<Common.BusinessObjects.BigmirCurrencyRate> CurrencyRates
        {
            get { return null; }
        }
        /// <summary>
        /// These update methods drop the lists they receive, so the getters above keep returning
        /// null after any update.
        /// </summary>
        public void UpdatePlayList(List<string> playList)
        {
        }

        public void UpdateNews(IList<Common.BusinessObjects.BigmirNews> news)
        {
        }

        public void UpdateBigmirWeather(List<Common.BusinessObjects.BigmirWeather> weathers)
        {

        }
        public void UpdateCurrencyRates(List<Common.BusinessObjects.BigmirCurrencyRate> rates)
        {

        }



        long IDBTerminalDataProvider.AddressesCount
        {
            get { return 0; }
        }

        /// <summary>
        /// One of the few members that returns an empty array rather than null, so callers can
        /// iterate it for any type without a null check.
        /// </summary>
        public Common.BusinessObjects.Address[] GetAddressesList(Common.BusinessObjects.ServiceTypes type)
        {
            return new Common.BusinessObjects.Address[0];
        }

        public void UpdateServerAddressState(Common.BusinessObjects.Address address)
        {

        }

        /// <summary>
        /// The addresses are ignored, so AddressesCount stays 0 after a refresh.
        /// </summary>
        public void RefreshAddressesList(IList<Common.BusinessObjects.Address> addresses)
        {

        }



        /// <summary>
        /// Explicit IDBTerminalDataProvider member; the IDBSurveyManager member of the same name is
        /// implemented separately further down, also as 0.
        /// </summary>
        int IDBTerminalDataProvider.SurveyQuestionCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns null, not the question passed in, so the caller gets no question object back.
        /// </summary>
        public Common.BusinessObjects.Survey.SurveyQuestion GetAnswersForSurveyQuestion(Common.BusinessObjects.Survey.SurveyQuestion question)
        {
            return null;
        }

        public List<Common.BusinessObjects.SurveyVoteData> SurveyVotes
        {
            get { return null; }
        }

        public int GetQuestionNumber(string guid)
        {
            return 0;
        }

        public void MarkSurveyVotesAsSend(List<Common.BusinessObjects.SurveyVoteData> surveyVoteDatas)
        {

        }

        /// <summary>
        /// Null for any survey guid and profile id, in line with GetQuestionsCount returning 0.
        /// </summary>
        public SurveyQuestion RandomSurveyQuestion(string surveyGuid, int? userGroupProfileId)
        {
            return null;
        }

        /// <summary>
        /// An iterator holding only yield break, so the result is a non-null empty sequence and a
        /// foreach over it runs zero times without a null check.
        /// </summary>
        public IEnumerable<SurveyQuestion> GetSurveyQuestions(int? userGroupProfileId)
        {
            yield break;
        }

        public int GetQuestionsCount(int? userGroup)
        {
            return 0;
        }

        public SurveyQuestion GetSurveyQuestion(int questionID)
        {
            return null;
        }

        public int ClearSurveyQuestions()
        {
            return 0;
        }

        public int ClearSurveyProfiles()
        {
            return 0;
        }

        /// <summary>
        /// None of the three sequences is enumerated, so lazy sequences passed in are never
        /// evaluated.
        /// </summary>
        public void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfilequestions,
                                        IEnumerable<SurveyQuestion> questions, IEnumerable<Common.BusinessObjects.SurveyProfileQuestion> surveyProfileQuestions)
        {

        }

        public void SaveSurveyVote(Common.BusinessObjects.SurveyVoteData answer)
        {
        }

        /// <summary>
        /// Reports 0 votes removed, whatever cutoff date is given.
        /// </summary>
        public int RemoveSurveyVotes(DateTime last)
        {
            return 0;
        }



        /// <summary>
        /// Events are dropped, and EventLogs below keeps returning null.
        /// </summary>
        public void AddToEventLog(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode eventCode,
             string binData)
        {
        }

        public List<Common.BusinessObjects.EventLog> EventLogs
        {
            get { return null; }
        }

        public void MarkEventLogsAsSent(string eventLogIds)
        {

        }

        /// <summary>
        /// Both overloads, by id and by date, do nothing.
        /// </summary>
        public void DeleteEventLogEntry(int eventLogId)
        {

        }

        public void DeleteEventLogEntry(DateTime dateTime)
        {

        }



        /// <summary>
        /// The device details are discarded, and KioskDevices stays null.
        /// </summary>
        public void AddToKioskDevices(Interfaces.Device.DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription)
        {
        }

        public Common.BusinessObjects.KioskDevices KioskDevices
        {
            get { return null; }
        }

        public void MarkKioskDeviceAsSent(int kioskDeviceId)
        {

        }



        public void UpdateStatisticsTypes(List<Common.BusinessObjects.StatisticType> info)
        {
        }

        /// <summary>
        /// Null for any event args, so no statistic type is ever matched.
        /// </summary>
        public Common.BusinessObjects.StatisticType GetStatisticType(Common.BusinessObjects.StatisticEventArgs e)
        {
            return null;
        }

        public List<Common.BusinessObjects.KioskStatistics> StatisticsToSend
        {
            get { return null; }
        }

        public void MarkStatisticsAsSend(List<Common.BusinessObjects.KioskStatistics> kStatistics)
        {

        }

        /// <summary>
        /// Null for every type, object id and time, so no existing record is ever reported.
        /// </summary>
        public Common.BusinessObjects.KioskStatistics GetKioskStatistic(int statisticTypeId, int? objId, DateTime accountingTime)
        {
            return null;
        }

        public void UpdateKioskStatistic(int kioskStatisticId, decimal addStatisticValue)
        {

        }

        public void InsertKioskStatistic(Common.BusinessObjects.KioskStatistics kioskStatistic)
        {

        }




        /// <summary>
        /// The value is discarded, so GetTrafficByPeriod still returns 0 for that period.
        /// </summary>
        public void UpdateTrafficByPeriod(DateTime period, long value)
        {

        }

        public int GetTrafficByPeriod(DateTime period)
        {
            return 0;
        }

        public Common.BusinessObjects.KioskTraffic GetTrafficToSend(DateTime period)
        {
            return null;
        }

        public void MarkTrafficAsSent(int kioskTrafficId)
        {

        }

        public void DeleteTraffic(int kioskTrafficId)
        {

        }

        public void DeleteTraffic(DateTime dateTime)
        {

        }



        /// <summary>
        /// Explicit IDBSurveyManager counterpart of the IDBTerminalDataProvider SurveyQuestionCount
        /// above.
        /// </summary>
        int IDBSurveyManager.SurveyQuestionCount
        {
            get { return 0; }
        }



        public IList<Common.BusinessObjects.KioskLosk> NotClosedKioskLocks
        {
            get { return null; }
        }

        /// <summary>
        /// Reports 0 locks closed, while NotClosedKioskLocks above is null rather than empty.
        /// </summary>
        public int CloseAllKioskLocks()
        {
            return 0;
        }

        public void MarkKioskLockAsSent(long kioskLoskId)
        {

        }

        public void MarkKioskLockNeedToClose(double kioskLoskId)
        {

        }

        public void InsertKioskLock(long kioskLockId, int serviceId)
        {

        }

        /// <summary>
        /// new int?() is a null int?, so userId defaults to null; the call has no effect either
        /// way.
        /// </summary>
        public void AddToKioskConfigSettings(Interfaces.DB.Enums.KioskConfigParameters parameter,
            string settingValue, int? userId = new int?())
        {
        }

        public void MarkConfigSettingsAsSent(int id, DateTime time)
        {
        }

        /// <summary>
        /// Null, the no-value state of bool?, like LastEnableFirewall below.
        /// </summary>
        public bool? LastEnableRouteData
        {
            get { return null; }
        }

        public List<Common.BusinessObjects.ConnectionSettingsConfig> GetSettingsConfig
        {
            get { return null; }
        }

        public bool? LastEnableFirewall
        {
            get { return null; }
        }

        public string LastUsedComPort
        {
            get { return null; }
        }

        public string LastNetFramework
        {
            get { return null; }
        }

        public string LastValidatorName
        {
            get { return null; }
        }

        public string ComPortsList
        {
            get { return null; }
        }

        public bool VirtualPortsSecurityEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Null for every parameter, unlike the generic overload below, which does not always
        /// return null.
        /// </summary>
        public string GetConfigValue(Interfaces.DB.Enums.KioskConfigParameters parameter)
        {
            return null;
        }

        /// <summary>
        /// default(T) is boxed into object, so T = int gives a boxed 0, T = bool gives a boxed
        /// false, and T = string, also IConvertible, gives null.
        /// </summary>
        public object GetConfigValue<T>(Interfaces.DB.Enums.KioskConfigParameters parameter)
            where T : IConvertible
        {
            return default(T);
        }



        /// <summary>
        /// Explicit IDBServerAddressManager counterpart of the IDBTerminalDataProvider
        /// AddressesCount above; both are long and both are 0.
        /// </summary>
        long IDBServerAddressManager.AddressesCount
        {
            get { return 0; }
        }

        public List<Common.BusinessObjects.Multimedia> GetMultimedias()
        {
            return null;
        }

        public Common.BusinessObjects.Multimedia GetMultimedia(decimal id)
        {
            return null;
        }

        /// <summary>
        /// The decimal and int overloads both return null, and which one runs depends only on the
        /// argument's static type.
        /// </summary>
        public Common.BusinessObjects.Multimedia GetMultimedia(int id)
        {
            return null;
        }

        public void DeleteMultimedia()
        {

        }

        public void DisableServicesWithBrokenMultimedia()
        {

        }

        public Dictionary<int, Common.BusinessObjects.Multimedia> GetMultimedias(int[] multIds)
        {
            return null;
        }

        public List<Common.BusinessObjects.Multimedia> MultimediasForService(int servId)
        {
            return null;
        }

        /// <summary>
        /// Returns 0 without enumerating multimedias, so a lazy sequence passed in is never
        /// evaluated.
        /// </summary>
        public int UpdateServicesIntegrityByMultimedias(IEnumerable<Garvifen.Common.BusinessObjects.Multimedia> multimedias)
        {
            return 0;
        }





        /// <summary>
        /// Returns 0 as the cassette id and creates no record, so LastOpenCassetteId stays 0.
        /// </summary>
        public long OpenCassette(int capacity, int kioskId)
        {
            return 0;
        }

        public long CloseCassette(int userId, DateTime dateTime)
        {
            return 0;
        }

        public List<Common.BusinessObjects.BillsInfo> GetCassetteBillsInfo(long cassetteId)
        {
            return null;
        }

        public List<Common.BusinessObjects.BillsInfo> GetCassetteBillsInfoEx(long cassetteId)
        {
            return null;
        }

        public long LastOpenCassetteId
        {
            get { return 0; }
        }

        public Common.BusinessObjects.Cassette LastOpenCassette
        {
            get { return null; }
        }

        public long LastCasetteId
        {
            get { return 0; }
        }

        public Common.BusinessObjects.Cassette InstalledCassette
        {
            get { return null; }
        }

        public Common.BusinessObjects.Cassette RemovedCassette
        {
            get { return null; }
        }

        public Common.BusinessObjects.Cassette LastRemovedCassette
        {
            get { return null; }
        }

        /// <summary>
        /// Null for any id, so no cassette ever has a removal time.
        /// </summary>
        public DateTime? GetCassetteRemovedTime(long cassetteId)
        {
            return null;
        }

        public void MarkCassetteInstalledAsSent(long cassId)
        {

        }

        public void MarkCassetteRemovedAsSent(long cassId)
        {

        }

        public void DeleteCassette(long cassetteId)
        {

        }

        public void DeleteSentCassettesForPeriod(DateTime dateTime)
        {

        }



        public Common.BusinessObjects.Payment GetLastPayment()
        {
            return null;
        }

        public Common.BusinessObjects.Payment GetPayment(long payId)
        {
            return null;
        }

        public Common.BusinessObjects.Payment PaymentToSend(string failedPaymentsId)
        {
            return null;
        }

        public string GetPaymentCheck(long payId)
        {
            return null;
        }

        /// <summary>
        /// Returns null in place of a transaction and leaves the one passed in untouched, so
        /// callers that commit or dispose the result must check for null first.
        /// </summary>
        public SQLiteTransaction OpenPayment(Interfaces.ClientService.IClientService service, long? parentPayId = null,
             SQLiteTransaction transaction = null)
        {
            return null;
        }

        public void InsertPaymentParam(long payId, string paramName, string paramValue)
        {

        }

        /// <summary>
        /// Neither ClosePayment overload touches the transaction it is given; committing or
        /// disposing it stays with the caller.
        /// </summary>
        public void ClosePayment(long payId, int? statusCodeId = null, string payDesc = null,
             SQLiteTransaction transaction = null)
        {

        }

        public void ClosePayment(Interfaces.ClientService.IClientService service, SQLiteTransaction transaction)
        {
        }

        public void ChangePayment(long paiId, int newServiceId, string properties, decimal payment, decimal commision)
        {

        }

        /// <summary>
        /// 0 pending payments, in line with PaymentToSend returning null.
        /// </summary>
        public int NotSendPaymentsCount
        {
            get { return 0; }
        }

        public void MarkPaymentAsSent(long payId)
        {

        }

        public int CloseAllPayments()
        {
            return 0;
        }

        public int BindAllNullCassettePaymentsToLastCassette(long cassId)
        {
            return 0;
        }

        /// <summary>
        /// Returns null even when a transaction is passed in, rather than handing it back, and
        /// records no bill.
        /// </summary>
        public SQLiteTransaction AddPaymentBill(SQLiteTransaction transaction, long payId, long? parentPayId,
            int denomination, decimal cashAmount, decimal payAmount, decimal commAmount,
            int? unsuccessfulTries = null, bool fake = false)
        {
            return null;
        }

        public void CreatePaymentNotification(Common.BusinessObjects.PaymentNotification notification)
        {
        }

        public Common.BusinessObjects.PaymentNotification NotificationToSend()
        {
            return null;
        }

        public void MarkPaymentNotificationAsSent(long payId)
        {

        }

        public int NotSendPaymentNotificationCount
        {
            get { return 0; }
        }

        public IList<Common.BusinessObjects.Payment> GetChildPayments(long parentPayId)
        {
            return null;
        }



        /// <summary>
        /// Explicit IDBAdvertisementManager counterpart of the IDBTerminalDataProvider
        /// PlayListFilesCount above.
        /// </summary>
        int IDBAdvertisementManager.PlayListFilesCount
        {
            get { return 0; }
        }

        public void ClearCachedRequests()
        {
        }

        /// <summary>
        /// Null for any request, so every lookup misses; SaveCachedRequest below stores nothing
        /// that could change that.
        /// </summary>
        public Common.BusinessObjects.NonCashPayments.OutValidateArgs GetCachedRequest(Common.BusinessObjects.InValidateArgs validateArgs)
        {
            return null;
        }

        public void SaveCachedRequest(Common.BusinessObjects.InValidateArgs inValidateArgs, Common.BusinessObjects.NonCashPayments.OutValidateArgs outValidateArgs)
        {
        }

        public List<Common.BusinessObjects.Banner> Banners
        {
            get { return null; }
        }

        public void UpdateBanners(IList<Common.BusinessObjects.Banner> banners)
        {
        }

        /// <summary>
        /// The query text is never executed, and null is returned for any text.
        /// </summary>
        public string ExecuteSelectQuery(string text)
        {
            return null;
        }

        /// <summary>
        /// Reports 0 rows affected without running the text.
        /// </summary>
        public int ExecuteOtherQuery(string text)
        {
            return 0;
        }



        /// <summary>
        /// Explicit IDBKioskData counterpart of the IDBTerminalDataProvider KioskPropertiesCount
        /// above.
        /// </summary>
        int IDBKioskData.KioskPropertiesCount
        {
            get { return 0; }
        }

        public int UpdateBillAcceptInfos(List<Common.BusinessObjects.BillAcceptInfo> infos)
        {
            return 0;
        }

        public bool CanAcceptBill(int denomination)
        {
            return false;
        }



        /// <summary>
        /// 0 failed attempts from any date; SaveAttempt records nothing that could raise it.
        /// </summary>
        public int GetFailedAttempts(DateTime lookFrom)
        {
            return 0;
        }

        public Interfaces.Authorizer.IUnlock GetLastUnlocker()
        {
            return null;
        }

        public Interfaces.Authorizer.ILock GetLastLocker()
        {
            return null;
        }

        public void SaveAttempt(string binData)
        {
        }

        public void CreateLock(int number)
        {

        }

        public void CreateUnlock(int duration)
        {

        }

        public void DeleteLogsEntry(DateTime from)
        {

        }

        public void Vacuum()
        {

        }



        /// <summary>
        /// False, like DbExists below, while DbVersion reports 0.
        /// </summary>
        public bool Exists
        {
            get { return false; }
        }

        public int DbVersion
        {
            get { return 0; }
        }

        public bool HasError
        {
            get
            {
                return false;
            }
            // The value is discarded, so after HasError = true the getter still returns false;
            // ErrorMessage works the same way and keeps returning null.
            set
            {

            }
        }

        public string ErrorMessage
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public void Create()
        {

        }

        public void Recreate(bool withoutCert = false)
        {

        }

        public void TestConnection()
        {

        }

        public void ChangePassword(X509Certificate2 cert)
        {

        }

        /// <summary>
        /// C# requires out parameters to be assigned before return, so both are set to 0, reporting
        /// no version change.
        /// </summary>
        public void UpdateDbStructure(out int oldVersion, out int newVersion)
        {
            oldVersion = 0;
            newVersion = 0;
        }

        public bool CheckForCompatibility(int terminalId)
        {
            return false;
        }

        public string ConnectionString
        {
            get { return null; }
        }


        public bool DbExists()
        {
            return false;
        }


        /// <summary>
        /// Both ChangePassword overloads ignore the certificate and the serial number.
        /// </summary>
        public void ChangePassword(string certSerialNumber, X509Certificate2 cert)
        {

        }
        #endregion
    }
}
