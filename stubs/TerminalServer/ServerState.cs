/*
 * Stand-in for the terminal server's data (see Server.cs): what the stand-in hands out to
 * a kiosk. It starts with an empty catalogue and the kiosk properties a kiosk needs at every start
 * (the four header keys and the ping frequency), and can be read from a file written by
 * DataContractSerializer (the same Serializer the kiosk's ...Zip payloads use).
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Map;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Survey;

namespace TerminalServer
{
    [DataContract(Name = "ServerState", Namespace = "")]
    public class ServerState
    {
        public ServerState()
        {
            SetDefaults();
        }

        /// <summary>
        /// Kiosk id written into the commands handed out.
        /// </summary>
        [DataMember] public int KioskId { get; set; }
        /// <summary>
        /// The answer to a kiosk's status report: whether it may take payments.
        /// </summary>
        [DataMember] public bool AllowReceivePayments { get; set; }
        [DataMember] public Dictionary<string, string> KioskProperties { get; set; }
        [DataMember] public List<ServiceInfo> Services { get; set; }
        [DataMember] public List<User> Users { get; set; }
        [DataMember] public List<ServicePageLangParam> Languages { get; set; }
        [DataMember] public List<Address> Addresses { get; set; }
        [DataMember] public List<StatisticType> StatisticsTypes { get; set; }
        [DataMember] public List<string> PlayList { get; set; }
        [DataMember] public List<SurveyProfiles> SurveyProfiles { get; set; }
        [DataMember] public List<SurveyProfileQuestion> SurveyProfileQuestions { get; set; }
        [DataMember] public List<SurveyQuestion> SurveyQuestions { get; set; }
        [DataMember] public List<Banner> Banners { get; set; }
        [DataMember] public List<BillAcceptInfo> BillAcceptInfos { get; set; }
        [DataMember] public KioskMap Map { get; set; }
        [DataMember] public SmtpSettings Smtp { get; set; }
        /// <summary>
        /// Bank names by bank code (MFO).
        /// </summary>
        [DataMember] public Dictionary<string, string> Banks { get; set; }
        /// <summary>
        /// Answers to online validation by service id. A service with no entry is valid when the
        /// catalogue holds it; a null answer fails the check with the service's fault.
        /// </summary>
        [DataMember] public Dictionary<int, OutValidateArgs> Validation { get; set; }

        public static ServerState Load(string path)
        {
            return Serializer.ExtractObject<ServerState>(File.ReadAllBytes(path));
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            KioskId = 1;
            AllowReceivePayments = true;
            KioskProperties = new Dictionary<string, string>
            {
                { "KioskID", "1" },
                { "PingFrequency", "60" },
                { "HeaderLicense", "Stand-in terminal server" },
                { "HeaderPhoneNumber", "000" },
                { "HeaderPhoneOperatorCodes", "000" },
                { "HeaderPaySystemsTabled", "0" }
            };
            Services = new List<ServiceInfo>();
            Users = new List<User>();
            Languages = new List<ServicePageLangParam>();
            Addresses = new List<Address>();
            StatisticsTypes = new List<StatisticType>();
            PlayList = new List<string>();
            SurveyProfiles = new List<SurveyProfiles>();
            SurveyProfileQuestions = new List<SurveyProfileQuestion>();
            SurveyQuestions = new List<SurveyQuestion>();
            Banners = new List<Banner>();
            BillAcceptInfos = new List<BillAcceptInfo>();
            Banks = new Dictionary<string, string>();
            Validation = new Dictionary<int, OutValidateArgs>();
        }
    }
}
