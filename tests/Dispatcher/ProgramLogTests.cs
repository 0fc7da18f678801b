using System;
using System.IO;
using System.Linq;
using System.Xml;
using log4net;
using log4net.Config;
using Xunit;

namespace Tests.Dispatcher
{
    /// <summary>
    /// The program's log, configured by the config file it ships with (Dispatcher/App.config,
    /// Dispatcher.exe.config once built).
    /// </summary>
    public class ProgramLogTests
    {
        private static readonly string LogFile = Path.Combine(
            Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar), "Dispatcher", "Logs", "Dispatcher.log");

        [Fact]
        public void LogIsWrittenWhereAndAsTheServiceMenuLogViewerReadsIt()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Dispatcher", "App.config")))
                folder = folder.Parent;
            var config = new XmlDocument();
            config.Load(Path.Combine(folder.FullName, "Dispatcher", "App.config"));
            var existed = File.Exists(LogFile);

            var repository = LogManager.CreateRepository("ProgramLogTests");
            XmlConfigurator.Configure(repository, (XmlElement)config.SelectSingleNode("configuration/log4net"));
            LogManager.GetLogger("ProgramLogTests", "UIDispatcher").Error("Страница не найдена");
            LogManager.GetLogger("ProgramLogTests", "UIDispatcher").Info("Загрузка страницы UIStart => Services");
            repository.Shutdown();

            try
            {
                // ServiceMenuLogs: an entry starts at its time stamp, the thread stands in brackets,
                // the level in the 7 characters after them, the message 8 characters after them.
                var lines = File.ReadAllLines(LogFile).Reverse().Take(2).Reverse().ToArray();
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[[^\]]+\] ERROR Страница не найдена$", lines[0]);
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[[^\]]+\] INFO  Загрузка страницы UIStart => Services$", lines[1]);
            }
            finally
            {
                if (!existed)
                    File.Delete(LogFile);
            }
        }
    }
}
