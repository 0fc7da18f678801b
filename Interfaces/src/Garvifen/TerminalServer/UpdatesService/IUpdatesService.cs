/*
 * WCF contract a kiosk polls to stay in step with the server: time synchronization, reporting
 * software version and cell data, planned connects, fetching pending commands, and downloading
 * services, buttons, users, languages, survey data, banners, maps and news content. Many lookups
 * come as a typed list and as a byte array variant whose layout the contract does not describe.
 * Almost every operation takes no kiosk id, so which kiosk the data belongs to is not part of its
 * messages. Every operation declares UpdatesServiceException as its typed fault.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Survey;
using Garvifen.Common.BusinessObjects.Certificates;

namespace Garvifen.TerminalServer.UpdatesService
{
    [ServiceContract(Namespace = "Garvifen.TerminalServer.UpdatesService")]
    public interface IUpdatesService : IDisposable
    {
        /// <summary>
        /// Returns the server's DateTime so the caller can align its clock.
        /// </summary>
        [OperationContract(Name = "SynchronizeTime")]
        [FaultContract(typeof(UpdatesServiceException))]
        DateTime SynchronizeTime();

        [OperationContract(Name = "UpdateSoftwareVersion")]
        [FaultContract(typeof(UpdatesServiceException))]
        void UpdateSoftwareVersion(string version);

		/// <summary>
		/// Sends cell data as a single string, and its layout is not defined by this contract.
		/// </summary>
		[OperationContract(Name = "UpdateCellData")]
		[FaultContract(typeof(UpdatesServiceException))]
		void UpdateCellData(string cellData);

        [OperationContract(Name = "DoPlannedConnect")]
        [FaultContract(typeof(UpdatesServiceException))]
        PlannedConnectResult DoPlannedConnect(PlannedConnectArgs args);

        /// <summary>
        /// GetCommand takes no argument, so the contract does not say which pending command is
        /// returned; the command then goes back through SetCommandStatus with its status.
        /// </summary>
        [OperationContract(Name = "GetCommandsCount")]
        [FaultContract(typeof(UpdatesServiceException))]
        int GetCommandsCount();

        [OperationContract(Name = "GetCommand")]
        [FaultContract(typeof(UpdatesServiceException))]
        KioskCommand GetCommand();

        [OperationContract(Name = "SetCommandStatus")]
        [FaultContract(typeof(UpdatesServiceException))]
        void SetCommandStatus(KioskCommand kioskCommand);

        [OperationContract(Name = "GetServicesInfo")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<ServiceInfo> GetServicesInfo();

        [OperationContract(Name = "GetButtonsInfo")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<ButtonInfo> GetButtonsInfo();

        [OperationContract(Name = "GetButtonsType")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<ButtonType> GetButtonsType();

        [OperationContract(Name = "GetStatisticsTypes")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<StatisticType> GetStatisticsTypes();

        [OperationContract(Name = "GetUsers")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<User> GetUsers();

        /// <summary>
        /// Byte array variant of GetUsers.
        /// </summary>
        [OperationContract(Name = "GetUsersZip")]
        [FaultContract(typeof(UpdatesServiceException))]
        byte[] GetUsersZip();

        [OperationContract(Name = "GetKioskInfo")]
        [FaultContract(typeof(UpdatesServiceException))]
        Kiosk GetKioskInfo();

        [OperationContract(Name = "GetPlayList")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<string> GetPlayList();

        [OperationContract(Name = "GetCurrencyRates")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<BigmirCurrencyRate> GetCurrencyRates();

        [OperationContract(Name = "GetNews")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<BigmirNews> GetNews();

        [OperationContract(Name = "GetWeather")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<BigmirWeather> GetWeather();

        [OperationContract(Name = "GetSmtpClient")]
        [FaultContract(typeof(UpdatesServiceException))]
        SmtpSettings GetSmtpClient();

        [OperationContract(Name = "GetAddressTable")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<Address> GetAddressTable();

        /// <summary>
        /// Fetches one service by id, while GetServicesInfo returns the full list.
        /// </summary>
        [OperationContract(Name = "GetServicesInfoItem")]
        [FaultContract(typeof(UpdatesServiceException))]
        ServiceInfo GetServicesInfoItem( int servId );

        [OperationContract(Name = "GetServicesInfoItemZip")]
        [FaultContract(typeof(UpdatesServiceException))]
        byte[] GetServicesInfoItemZip(int servId);

        /// <summary>
        /// Returns hashes per service separately from the service data itself.
        /// </summary>
        [OperationContract(Name = "GetServicesInfoHash")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<ServiceInfoHash> GetServicesInfoHash();

        [OperationContract(Name = "GetServicesInfoHashZip")]
        [FaultContract(typeof(UpdatesServiceException))]
        byte[] GetServicesInfoHashZip();

        [OperationContract(Name = "GetLanguages")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<ServicePageLangParam> GetLanguages();

        [OperationContract(Name = "GetLanguagesZip")]
        [FaultContract(typeof(UpdatesServiceException))]
        byte[] GetLanguagesZip();

        /// <summary>
        /// Takes an int offset, so language data can be requested from a given position instead of
        /// all at once as GetLanguagesZip does.
        /// </summary>
        [OperationContract(Name = "GetLanguagesBatchZip")]
        [FaultContract(typeof(UpdatesServiceException))]
        byte[] GetLanguagesBatchZip(int offset);

        /// <summary>
        /// Returns kiosk information as string key and value pairs, unlike GetKioskInfo, which
        /// returns a typed Kiosk.
        /// </summary>
        [OperationContract(Name = "GetKioskInfoList")]
        [FaultContract(typeof(UpdatesServiceException))]
        Dictionary<string, string> GetKioskInfoList();

        [OperationContract(Name = "GetKioskMapZip")]
        [FaultContract(typeof(UpdatesServiceException))]
        byte[] GetKioskMapZip();

        [OperationContract(Name = "GetBannerList")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<Banner> GetBannerList();

        /// <summary>
        /// The approxCoordinates flag chooses whether the returned kiosks carry approximate
        /// coordinates.
        /// </summary>
        [OperationContract(Name = "GetKioskListForSite")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<Kiosk> GetKioskListForSite(bool approxCoordinates);

        [OperationContract(Name = "GetSurveyQuestions")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<SurveyQuestion> GetSurveyQuestions();

        [OperationContract(Name = "GetSurveyProfile")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<SurveyProfiles> GetSurveyProfile();

        [OperationContract(Name = "GetSurveyProfileQuestions")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<SurveyProfileQuestion> GetSurveyProfileQuestions();

        [OperationContract(Name = "GetBillAcceptInfos")]
        [FaultContract(typeof(UpdatesServiceException))]
        List<BillAcceptInfo> GetBillAcceptInfos();

        /// <summary>
        /// Same signature as ITerminalService.GenerateCertificate but faults as
        /// UpdatesServiceException.
        /// </summary>
        [OperationContract(Name = "GenerateCertificate")]
        [FaultContract(typeof(UpdatesServiceException))]
        byte[] GenerateCertificate(CertificateGenerationArgs args);
    }
}
