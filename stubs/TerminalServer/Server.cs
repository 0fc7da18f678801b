/*
 * Stand-in for the terminal server, the outside server a kiosk reports to and takes its data and
 * commands from. It is not the real server: one object hosts the four services of the kiosk's
 * own contracts (IUpdatesService, IPaymentsService, IEventsService, ITerminalService) over
 * BasicHttpBinding on 127.0.0.1, at http://127.0.0.1:<port>/UpdatesService, /PaymentsService,
 * /EventsService and /TerminalService. It answers from its ServerState, keeps every call it
 * receives (Received, Calls) and prints it, and hands out the kiosk commands written to a
 * commands file, one a line: "<KioskCommandType name or number>[TAB raw args[TAB extended data]]".
 * The file is emptied as its lines are taken. A card payment (StartNcp) gets a confirmation code,
 * kept as "Sms" in place of the bank's SMS, and is confirmed only with that code. What a plain
 * stand-in cannot do (news, weather, certificates from a public key, and any certificate under
 * Mono) answers with the service's typed fault.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Certificates;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Survey;
using Garvifen.TerminalServer.EventsService;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.TerminalService;
using Garvifen.TerminalServer.UpdatesService;
using Newtonsoft.Json;

namespace TerminalServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class Server : IUpdatesService, IPaymentsService, IEventsService, ITerminalService
    {
        /// <summary>
        /// Language strings handed out per GetLanguagesBatchZip call.
        /// </summary>
        private const int LanguagesBatchSize = 500;

        private readonly object locker = new object();
        private readonly Queue<KioskCommand> commands = new Queue<KioskCommand>();
        private readonly List<KeyValuePair<string, object>> received = new List<KeyValuePair<string, object>>();
        private readonly Dictionary<int, List<Payment>> paymentBatches = new Dictionary<int, List<Payment>>();
        private readonly Dictionary<int, string> ncpCodes = new Dictionary<int, string>();
        private readonly Random random = new Random();
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        private long lastCommandId;

        public Server(ServerState state, string commandsFile)
        {
            State = state ?? new ServerState();
            CommandsFile = commandsFile;
        }

        public ServerState State { get; private set; }
        public string CommandsFile { get; set; }
        public int Port { get; private set; }

        /// <summary>
        /// Prints each call on the console; off for tests that host the server in their process.
        /// </summary>
        public bool Print { get; set; }

        public string BaseAddress
        {
            get { return string.Format("http://127.0.0.1:{0}/", Port); }
        }

        /// <summary>
        /// Starts the four services on 127.0.0.1, one host each (Mono serves one contract a host);
        /// port 0 takes a free port.
        /// </summary>
        public void Start(int port)
        {
            Port = port != 0 ? port : FreePort();
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
            foreach (Type contract in new[] { typeof(IUpdatesService), typeof(IPaymentsService), typeof(IEventsService), typeof(ITerminalService) })
            {
                var host = new ServiceHost(this, new Uri(BaseAddress + contract.Name.Substring(1)));
                host.AddServiceEndpoint(contract, binding, string.Empty);
                host.Open();
                hosts.Add(host);
            }
        }

        public void Stop()
        {
            foreach (ServiceHost host in hosts)
            {
                try
                {
                    host.Close();
                }
                catch (Exception)
                {
                    host.Abort();
                }
            }
            hosts.Clear();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Names of the operations called so far, in order.
        /// </summary>
        public string[] Calls
        {
            get { lock (locker) return received.Select(o => o.Key).ToArray(); }
        }

        /// <summary>
        /// What the kiosk sent with each call of an operation, in order: the argument, unpacked for
        /// the ...Zip operations (null for calls without one).
        /// </summary>
        public List<T> Received<T>(string operation)
        {
            lock (locker) return received.Where(o => o.Key == operation).Select(o => (T)o.Value).ToList();
        }

        private void Keep(string operation, object argument = null)
        {
            lock (locker)
                received.Add(new KeyValuePair<string, object>(operation, argument));
            if (Print)
                Console.WriteLine("{0:HH:mm:ss} {1} {2}", DateTime.Now, operation, argument == null ? string.Empty : JsonConvert.SerializeObject(argument));
        }

        /// <summary>
        /// Moves the lines written to the commands file into the queue and empties the file.
        /// </summary>
        private void ReadCommands()
        {
            if (string.IsNullOrEmpty(CommandsFile) || !File.Exists(CommandsFile))
                return;
            lock (locker)
            {
                string[] lines = File.ReadAllLines(CommandsFile);
                File.WriteAllText(CommandsFile, string.Empty);
                foreach (string line in lines.Where(o => o.Trim().Length > 0 && !o.StartsWith("#")))
                {
                    string[] parts = line.Split('\t');
                    int id;
                    commands.Enqueue(new KioskCommand
                    {
                        KioskCommandID = ++lastCommandId,
                        KioskID = State.KioskId,
                        CommandID = int.TryParse(parts[0], out id) ? id : (int)Enum.Parse(typeof(KioskCommandType), parts[0].Trim(), true),
                        RawArgs = parts.Length > 1 ? parts[1] : null,
                        ExtendedData = parts.Length > 2 ? parts[2] : null
                    });
                }
            }
        }

        private static FaultException<T> Fault<T>(T detail)
        {
            return new FaultException<T>(detail, "The stand-in terminal server does not serve this call");
        }

        public void Dispose()
        {
        }

        #region IUpdatesService

        public DateTime SynchronizeTime()
        {
            Keep("SynchronizeTime");
            return DateTime.UtcNow;
        }

        public void UpdateSoftwareVersion(string version)
        {
            Keep("UpdateSoftwareVersion", version);
        }

        public void UpdateCellData(string cellData)
        {
            Keep("UpdateCellData", cellData);
        }

        public PlannedConnectResult DoPlannedConnect(PlannedConnectArgs args)
        {
            Keep("DoPlannedConnect", args);
            return new PlannedConnectResult { AllowReceivePayments = State.AllowReceivePayments, CommandsCount = GetCommandsCount() };
        }

        public int GetCommandsCount()
        {
            ReadCommands();
            lock (locker) return commands.Count;
        }

        public KioskCommand GetCommand()
        {
            ReadCommands();
            KioskCommand command;
            lock (locker)
                command = commands.Count > 0 ? commands.Dequeue() : null;
            Keep("GetCommand", command);
            return command;
        }

        public void SetCommandStatus(KioskCommand kioskCommand)
        {
            Keep("SetCommandStatus", kioskCommand);
        }

        public List<ServiceInfo> GetServicesInfo()
        {
            Keep("GetServicesInfo");
            return State.Services;
        }

        public List<ButtonInfo> GetButtonsInfo()
        {
            Keep("GetButtonsInfo");
            return State.Services.Where(o => o.ButtonInfo != null).Select(o => o.ButtonInfo).ToList();
        }

        public List<ButtonType> GetButtonsType()
        {
            Keep("GetButtonsType");
            return Enum.GetValues(typeof(ButtonType)).Cast<ButtonType>().ToList();
        }

        public List<StatisticType> GetStatisticsTypes()
        {
            Keep("GetStatisticsTypes");
            return State.StatisticsTypes;
        }

        public List<User> GetUsers()
        {
            Keep("GetUsers");
            return State.Users;
        }

        public byte[] GetUsersZip()
        {
            Keep("GetUsersZip");
            return ArchiverSerializer.ArchiveObject(State.Users);
        }

        public Kiosk GetKioskInfo()
        {
            throw Fault(new UpdatesServiceException());
        }

        public List<string> GetPlayList()
        {
            Keep("GetPlayList");
            return State.PlayList;
        }

        public List<BigmirCurrencyRate> GetCurrencyRates()
        {
            throw Fault(new UpdatesServiceException());
        }

        public List<BigmirNews> GetNews()
        {
            throw Fault(new UpdatesServiceException());
        }

        public List<BigmirWeather> GetWeather()
        {
            throw Fault(new UpdatesServiceException());
        }

        public SmtpSettings GetSmtpClient()
        {
            Keep("GetSmtpClient");
            return State.Smtp;
        }

        public List<Address> GetAddressTable()
        {
            Keep("GetAddressTable");
            return State.Addresses;
        }

        public ServiceInfo GetServicesInfoItem(int servId)
        {
            Keep("GetServicesInfoItem", servId);
            return State.Services.FirstOrDefault(o => o.Service.ServiceID == servId);
        }

        public byte[] GetServicesInfoItemZip(int servId)
        {
            ServiceInfo item = GetServicesInfoItem(servId);
            return item == null ? null : ArchiverSerializer.ArchiveObject(item);
        }

        /// <summary>
        /// A service's hash is the MD5 of its serialized form, so it changes whenever the service
        /// does.
        /// </summary>
        public List<ServiceInfoHash> GetServicesInfoHash()
        {
            Keep("GetServicesInfoHash");
            using (var md5 = MD5.Create())
            {
                return State.Services.Select(o => new ServiceInfoHash
                {
                    ServiceId = o.Service.ServiceID,
                    ServiceHash = BitConverter.ToString(md5.ComputeHash(Serializer.WriteObject(o))).Replace("-", string.Empty).ToLowerInvariant()
                }).ToList();
            }
        }

        public byte[] GetServicesInfoHashZip()
        {
            return ArchiverSerializer.ArchiveObject(GetServicesInfoHash());
        }

        public List<ServicePageLangParam> GetLanguages()
        {
            Keep("GetLanguages");
            return State.Languages;
        }

        public byte[] GetLanguagesZip()
        {
            return ArchiverSerializer.ArchiveObject(GetLanguages());
        }

        /// <summary>
        /// The next strings after the given LangDictID, in id order; an empty array after the last.
        /// </summary>
        public byte[] GetLanguagesBatchZip(int offset)
        {
            Keep("GetLanguagesBatchZip", offset);
            return ArchiverSerializer.ArchiveObject(State.Languages.Where(o => o.LangDictID > offset).OrderBy(o => o.LangDictID).Take(LanguagesBatchSize).ToArray());
        }

        public Dictionary<string, string> GetKioskInfoList()
        {
            Keep("GetKioskInfoList");
            return State.KioskProperties;
        }

        public byte[] GetKioskMapZip()
        {
            Keep("GetKioskMapZip");
            return State.Map == null ? null : ArchiverSerializer.ArchiveObject(State.Map);
        }

        public List<Banner> GetBannerList()
        {
            Keep("GetBannerList");
            return State.Banners;
        }

        public List<Kiosk> GetKioskListForSite(bool approxCoordinates)
        {
            throw Fault(new UpdatesServiceException());
        }

        public List<SurveyQuestion> GetSurveyQuestions()
        {
            Keep("GetSurveyQuestions");
            return State.SurveyQuestions;
        }

        public List<SurveyProfiles> GetSurveyProfile()
        {
            Keep("GetSurveyProfile");
            return State.SurveyProfiles;
        }

        public List<SurveyProfileQuestion> GetSurveyProfileQuestions()
        {
            Keep("GetSurveyProfileQuestions");
            return State.SurveyProfileQuestions;
        }

        public List<BillAcceptInfo> GetBillAcceptInfos()
        {
            Keep("GetBillAcceptInfos");
            return State.BillAcceptInfos;
        }

        public byte[] GenerateCertificate(CertificateGenerationArgs args)
        {
            Keep("GenerateCertificate", args);
            try
            {
                return IssueCertificate(args.KioskID);
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is TypeLoadException)
            {
                throw new FaultException<UpdatesServiceException>(new UpdatesServiceException(ex.Message));
            }
        }

        /// <summary>
        /// A self-signed certificate named CN=&lt;kiosk id&gt;, as a PFX protected with the kiosk
        /// id, the form the kiosk imports. Mono has no CertificateRequest; the .NET Framework has.
        /// </summary>
        private static byte[] IssueCertificate(int kioskId)
        {
            using (RSA key = RSA.Create())
            {
                var request = new CertificateRequest("CN=" + kioskId, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                    return certificate.Export(X509ContentType.Pfx, kioskId.ToString());
            }
        }

        #endregion

        #region IPaymentsService

        public void DeliveryPayment(Payment payment)
        {
            Keep("DeliveryPayment", payment);
        }

        public void DeliveryPaymentZip(byte[] payment)
        {
            Keep("DeliveryPaymentZip", ArchiverSerializer.ExtractObject<Payment>(payment));
        }

        public void OpenCassette(Cassette cassette)
        {
            Keep("OpenCassette", cassette);
        }

        public void CloseCassette(Cassette cassette)
        {
            Keep("CloseCassette", cassette);
        }

        public StringDictionary Validate(int serviceId, StringDictionary props)
        {
            throw Fault(new PaymentsServiceException());
        }

        public byte[] ValidateExZip(byte[] inValidateArgs)
        {
            var args = ArchiverSerializer.ExtractObject<InValidateArgs>(inValidateArgs);
            Keep("ValidateExZip", args);
            OutValidateArgs answer;
            if (!State.Validation.TryGetValue(args.ServiceID, out answer))
            {
                bool known = State.Services.Any(o => o.Service.ServiceID == args.ServiceID);
                answer = new OutValidateArgs { ValidateResult = known, ValidateMessage = known ? null : "Unknown service " + args.ServiceID };
            }
            else if (answer == null)
            {
                throw new FaultException<PaymentsServiceException>(new PaymentsServiceException("No answer for service " + args.ServiceID));
            }
            return ArchiverSerializer.ArchiveObject(answer);
        }

        /// <summary>
        /// A payment delivered earlier, or null.
        /// </summary>
        public byte[] GetPaymentZip(long payId)
        {
            Keep("GetPaymentZip", payId);
            Payment payment = Received<Payment>("DeliveryPaymentZip").Concat(Received<Payment>("DeliveryPayment")).LastOrDefault(o => o.PayID == payId);
            return payment == null ? null : ArchiverSerializer.ArchiveObject(payment);
        }

        public ServiceParameters GetServiceParameters(int servId)
        {
            throw Fault(new PaymentsServiceException());
        }

        public int SavePaymentBatch(PaymentBatch paymentBatch, List<Payment> payments)
        {
            Keep("SavePaymentBatch", payments);
            lock (locker)
            {
                int id = paymentBatches.Count + 1;
                paymentBatches[id] = payments;
                return id;
            }
        }

        public List<Payment> GetPaymentBatch(int paymentBatchId)
        {
            Keep("GetPaymentBatch", paymentBatchId);
            lock (locker)
            {
                List<Payment> payments;
                return paymentBatches.TryGetValue(paymentBatchId, out payments) ? payments : null;
            }
        }

        public OutStartNcpArgs StartNcp(InStartNcpArgs inArgs)
        {
            Keep("StartNcp", inArgs);
            int ncpId;
            string code;
            lock (locker)
            {
                ncpId = ncpCodes.Count + 1;
                code = random.Next(1000000).ToString("D6");
                ncpCodes[ncpId] = code;
            }
            Keep("Sms", code);
            return new OutStartNcpArgs { Result = true, NcpId = ncpId, ClientDisplayMessage = "SMS code sent for payment " + ncpId };
        }

        /// <summary>
        /// Confirms a started card payment once, with the code sent for it.
        /// </summary>
        public OutConfirmNcpArgs ConfirmNcp(InConfirmNcpArgs inArgs)
        {
            Keep("ConfirmNcp", inArgs);
            string code;
            lock (locker)
            {
                if (!ncpCodes.TryGetValue(inArgs.NcpId, out code) || code == null || code != inArgs.SmsCode)
                    return new OutConfirmNcpArgs { Result = false, ClientDisplayMessage = "Wrong SMS code" };
                ncpCodes[inArgs.NcpId] = null;
            }
            return new OutConfirmNcpArgs { Result = true };
        }

        public void Ping()
        {
            Keep("Ping");
        }

        public string GetBankNameByMfo(string bankMfo)
        {
            Keep("GetBankNameByMfo", bankMfo);
            string name;
            if (bankMfo == null || !State.Banks.TryGetValue(bankMfo, out name))
                throw new FaultException<PaymentsServiceException>(new PaymentsServiceException("Unknown bank " + bankMfo));
            return name;
        }

        public List<ServiceForTerminalPayment> GetServicesForTerminalPayment()
        {
            throw Fault(new PaymentsServiceException());
        }

        public void DisableCurrentCertificate()
        {
            Keep("DisableCurrentCertificate");
        }

        public void SendPaymentNotification(PaymentNotification notification)
        {
            Keep("SendPaymentNotification", notification);
        }

        /// <summary>
        /// The encashment receipt (a receipt template) of a cassette the kiosk closed.
        /// </summary>
        public string GetEncashmentCheck(long cassetteId)
        {
            Keep("GetEncashmentCheck", cassetteId);
            Cassette cassette = Received<Cassette>("CloseCassette").LastOrDefault(o => o.CassetteID == cassetteId);
            if (cassette == null)
                throw new FaultException<PaymentsServiceException>(new PaymentsServiceException("Unknown cassette " + cassetteId));
            var check = new XElement("check", "Encashment " + cassetteId, new XElement("br"), cassette.TimeRemoved, new XElement("br"));
            foreach (BillsInfo bills in cassette.BillsInfos)
                check.Add(string.Format(CultureInfo.InvariantCulture, "{0:0.##} x {1}", bills.Denomination, bills.BillsCount), new XElement("br"));
            check.Add(string.Format(CultureInfo.InvariantCulture, "Total {0:0.00}", cassette.BillsInfos.Sum(o => o.Denomination * o.BillsCount)), new XElement("cut_paper"));
            return check.ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region IEventsService

        public void NewEventLogEntry(EventLog eventLogEntry)
        {
            Keep("NewEventLogEntry", eventLogEntry);
        }

        public void NewEventLogsZip(byte[] eventLogsZip)
        {
            Keep("NewEventLogsZip", ArchiverSerializer.ExtractObject<List<EventLog>>(eventLogsZip));
        }

        public void KioskDevicesChanged(KioskDevices kioskDevices)
        {
            Keep("KioskDevicesChanged", kioskDevices);
        }

        public void NewKioskTraffic(KioskTraffic kioskTraffic)
        {
            Keep("NewKioskTraffic", kioskTraffic);
        }

        public void NewTerminalStatistics(List<KioskStatistics> kiosksStatistics)
        {
            Keep("NewTerminalStatistics", kiosksStatistics);
        }

        public void NotClosedKioskLocks(List<KioskLosk> kiosksLosks)
        {
            Keep("NotClosedKioskLocks", kiosksLosks);
        }

        public void SaveVotingStatistic(List<SurveyVoteData> voteData)
        {
            Keep("SaveVotingStatistic", voteData);
        }

        public void SaveConfigConnectionHistory(ConnectionSettingsConfig settingsHistory)
        {
            Keep("SaveConfigConnectionHistory", settingsHistory);
        }

        #endregion

        #region ITerminalService

        public byte[] GenerateNewCertificate(int kioskId, string certSerial)
        {
            return ((ITerminalService)this).GenerateCertificate(new CertificateGenerationArgs { KioskID = kioskId, CertificateSerial = certSerial });
        }

        byte[] ITerminalService.GenerateCertificate(CertificateGenerationArgs args)
        {
            Keep("GenerateCertificate", args);
            try
            {
                return IssueCertificate(args.KioskID);
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is TypeLoadException)
            {
                throw new FaultException<TerminalServiceException>(new TerminalServiceException(ex.Message));
            }
        }

        public Dictionary<string, byte[]> GenerateNewSignedCertificate(int kioskId, byte[] publicKey)
        {
            throw Fault(new TerminalServiceException());
        }

        #endregion
    }
}
