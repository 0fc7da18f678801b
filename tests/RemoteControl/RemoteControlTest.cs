// What every remote-control test starts from: the terminal of the senders' tests (the real database
// layer, a terminal certificate, settings pointed at the stand-in terminal server, the connection
// manager) connected, the database layer behind every interface the controller resolves as
// DependencyConfigurator registers it, an FTP server for files, and the controller's two threads.
// A test writes commands to the stand-in server's commands file, and the controller fetches them
// on its next status report. The restart that some commands end with needs WPF, which Mono lacks:
// here DispatcherController fails after their status has been sent, and the test process stays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Interfaces.DB;
using Interfaces.Network.Loader;
using Network.Downloaders;
using Tests.PaymentsSender;
using Utilities;
using Xunit;
using Controller = RemoteController.RemoteController;

namespace Tests.RemoteControl
{
    public abstract class RemoteControlTest : TerminalTest
    {
        protected static readonly string DispatcherRoot = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar), "Dispatcher");
        private readonly string commandsFile = Path.GetTempFileName();
        private readonly string[] folders = { Path.Combine(Environment.CurrentDirectory, "Media"), Path.Combine(DispatcherRoot, "Logs"), Path.Combine(DispatcherRoot, "Tmp"), Path.Combine(DispatcherRoot, "Media") };
        private readonly bool[] foldersExisted;
        internal readonly Controller Controller = new Controller();
        protected readonly FtpServer Ftp = new FtpServer();
        /// <summary>
        /// Files a test makes in the kiosk's folders, removed afterwards.
        /// </summary>
        protected readonly List<string> Files = new List<string>();
        private bool started;

        protected RemoteControlTest()
        {
            foldersExisted = folders.Select(Directory.Exists).ToArray();
            Register<IDBMultimediaManager>(Db);
            Register<IDBUserManager>(Db);
            Register<IDBAdvertisementManager>(Db);
            Register<IDBSurveyManager>(Db);
            Register<IDBBillsManager>(Db);
            Register<IDBTerminalDataProvider>(Db);
            Register<IExecuteQuery>(Db);
            Register<IDBManager>(Db);
            Register<IMultimediaDownloader>(new Downloader());
            // The network tests' address table is put back by them afterwards.
            DependencyManager.RegisterDependency<IDBServerAddressManager>(Db);
            Server.CommandsFile = commandsFile;
            Connect();
        }

        protected List<KioskCommand> Statuses
        {
            get { return Server.Received<KioskCommand>("SetCommandStatus"); }
        }

        private int Connects
        {
            get { return Server.Received<object>("DoPlannedConnect").Count; }
        }

        /// <summary>
        /// Starts the controller's threads as Initialize does after its first step, which hooks the
        /// WPF main window's mouse and so can't run under Mono. Neither can the version report
        /// (Mono has no ClickOnce API) nor setting the clock (kernel32): they count as done.
        /// </summary>
        protected void Start()
        {
            Set("_needSendSoftwareVersion", false);
            Set("_nextTimeSynchronize", DateTime.MaxValue);
            typeof(Controller).GetMethod("ReadKioskProperties", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Controller, null);
            foreach (string name in new[] { "controllerEvent", "_pauseCommandExecutingEvent", "_shutdownCommandExecutingEvent" })
                Set(name, new ManualResetEvent(false));
            foreach (string name in new[] { "StatusSender", "RemoteController" })
            {
                var thread = new Thread((ThreadStart)Delegate.CreateDelegate(typeof(ThreadStart), Controller, name + "Thread")) { Name = name };
                Set(name == "StatusSender" ? "statusSenderThread" : "controllerThread", thread);
                thread.Start();
            }
            Set("isInitialized", true);
            started = true;
        }

        private void Set(string field, object value)
        {
            typeof(Controller).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Controller, value);
        }

        /// <summary>
        /// Has the controller report to the server again and waits until it has.
        /// </summary>
        protected void Reconnect()
        {
            int connects = Connects;
            Assert.True(SpinWait.SpinUntil(() =>
            {
                Controller.ForceCommandFetch();
                return SpinWait.SpinUntil(() => Connects > connects, 1500);
            }, Wait));
        }

        /// <summary>
        /// Queues commands in the stand-in server, one a line ("name[TAB raw args[TAB extended
        /// data]]"), has the controller fetch them and returns the statuses it sends back.
        /// </summary>
        protected List<KioskCommand> Run(params string[] commands)
        {
            int before = Statuses.Count;
            File.AppendAllLines(commandsFile, commands);
            if (started)
                Reconnect();
            else
                Start();
            Assert.True(SpinWait.SpinUntil(() => Statuses.Count >= before + commands.Length, Wait));
            return Statuses.Skip(before).Take(commands.Length).ToList();
        }

        /// <summary>
        /// A file on the FTP server as the server describes media: its catalogue, name and MD5.
        /// </summary>
        protected Multimedia Media(int id, string content)
        {
            var media = new Multimedia { MultimediaId = id, MultimediaCatalog = Ftp.Uri("media"), MultimediaName = Guid.NewGuid().ToString("N") + ".png" };
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
            Ftp.Files[media.MultimediaName] = bytes;
            media.MultimediaMd5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant();
            Files.Add(media.LocalPath);
            return media;
        }

        public override void Dispose()
        {
            if (started)
                Controller.Uninitialize();
            typeof(Controller).GetField("settingsManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Ftp.Dispose();
            File.Delete(commandsFile);
            Files.ForEach(File.Delete);
            for (int i = 0; i < folders.Length; i++)
                if (!foldersExisted[i] && Directory.Exists(folders[i]))
                    Directory.Delete(folders[i], true);
            base.Dispose();
        }
    }
}
