/*
 * The kiosk's client of the terminal server's updates service: time, planned connects and
 * commands, and the catalogue, users, languages and other data the kiosk keeps.
 * Each call goes to the channel of the first address that accepted a connection.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Certificates;
using Garvifen.Common.BusinessObjects.Survey;
using Garvifen.TerminalServer.UpdatesService;
using Network.ServiceClients.Base;

namespace Network.ServiceClients
{
    public class UpdatesServiceClient : MultiAddressTerminalDbClient<IUpdatesService>, IUpdatesService
    {
        public UpdatesServiceClient(string reserveUrl, X509Certificate2 certificate)
            : base(ServiceTypes.UpdatesService, new Uri(reserveUrl), certificate)
        {
        }

        public DateTime SynchronizeTime()
        {
            return Client.SynchronizeTime();
        }

        public void UpdateSoftwareVersion(string version)
        {
            Client.UpdateSoftwareVersion(version);
        }

        public void UpdateCellData(string cellData)
        {
            Client.UpdateCellData(cellData);
        }

        public PlannedConnectResult DoPlannedConnect(PlannedConnectArgs args)
        {
            return Client.DoPlannedConnect(args);
        }

        public int GetCommandsCount()
        {
            return Client.GetCommandsCount();
        }

        public KioskCommand GetCommand()
        {
            return Client.GetCommand();
        }

        public void SetCommandStatus(KioskCommand kioskCommand)
        {
            Client.SetCommandStatus(kioskCommand);
        }

        public List<ServiceInfo> GetServicesInfo()
        {
            return Client.GetServicesInfo();
        }

        public List<ButtonInfo> GetButtonsInfo()
        {
            return Client.GetButtonsInfo();
        }

        public List<ButtonType> GetButtonsType()
        {
            return Client.GetButtonsType();
        }

        public List<StatisticType> GetStatisticsTypes()
        {
            return Client.GetStatisticsTypes();
        }

        public List<User> GetUsers()
        {
            return Client.GetUsers();
        }

        public byte[] GetUsersZip()
        {
            return Client.GetUsersZip();
        }

        public Kiosk GetKioskInfo()
        {
            return Client.GetKioskInfo();
        }

        public List<string> GetPlayList()
        {
            return Client.GetPlayList();
        }

        public List<BigmirCurrencyRate> GetCurrencyRates()
        {
            return Client.GetCurrencyRates();
        }

        public List<BigmirNews> GetNews()
        {
            return Client.GetNews();
        }

        public List<BigmirWeather> GetWeather()
        {
            return Client.GetWeather();
        }

        public SmtpSettings GetSmtpClient()
        {
            return Client.GetSmtpClient();
        }

        public List<Address> GetAddressTable()
        {
            return Client.GetAddressTable();
        }

        public ServiceInfo GetServicesInfoItem(int servId)
        {
            return Client.GetServicesInfoItem(servId);
        }

        public byte[] GetServicesInfoItemZip(int servId)
        {
            return Client.GetServicesInfoItemZip(servId);
        }

        public List<ServiceInfoHash> GetServicesInfoHash()
        {
            return Client.GetServicesInfoHash();
        }

        public byte[] GetServicesInfoHashZip()
        {
            return Client.GetServicesInfoHashZip();
        }

        public List<ServicePageLangParam> GetLanguages()
        {
            return Client.GetLanguages();
        }

        public byte[] GetLanguagesZip()
        {
            return Client.GetLanguagesZip();
        }

        public byte[] GetLanguagesBatchZip(int offset)
        {
            return Client.GetLanguagesBatchZip(offset);
        }

        public Dictionary<string, string> GetKioskInfoList()
        {
            return Client.GetKioskInfoList();
        }

        public byte[] GetKioskMapZip()
        {
            return Client.GetKioskMapZip();
        }

        public List<Banner> GetBannerList()
        {
            return Client.GetBannerList();
        }

        public List<Kiosk> GetKioskListForSite(bool approxCoordinates)
        {
            return Client.GetKioskListForSite(approxCoordinates);
        }

        public List<SurveyQuestion> GetSurveyQuestions()
        {
            return Client.GetSurveyQuestions();
        }

        public List<SurveyProfiles> GetSurveyProfile()
        {
            return Client.GetSurveyProfile();
        }

        public List<SurveyProfileQuestion> GetSurveyProfileQuestions()
        {
            return Client.GetSurveyProfileQuestions();
        }

        public List<BillAcceptInfo> GetBillAcceptInfos()
        {
            return Client.GetBillAcceptInfos();
        }

        public byte[] GenerateCertificate(CertificateGenerationArgs args)
        {
            return Client.GenerateCertificate(args);
        }
    }
}
