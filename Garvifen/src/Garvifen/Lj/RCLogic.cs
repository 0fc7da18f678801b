/*
 * Base for remote kiosk commands. Execute parses the command's raw argument string into ParsedArgs
 * and then runs the subclass's OnExecute. If either step throws, OnException runs for cleanup and
 * the original exception is rethrown to the caller. Static helpers check FTP and e-mail targets
 * and delete folders without letting errors escape.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Garvifen.Common.BusinessObjects;

using Garvifen.TerminalServer.UpdatesService;
using System.Text.RegularExpressions;
using log4net;



namespace Garvifen.Lj
{
    public abstract class RCLogic
    {
        protected static readonly ILog Log = LogManager.GetLogger("RCLogic");

        public KioskCommand Command { get; private set; }
        public IUpdatesService Client { get; private set; }
        /// <summary>
        /// Null until Execute has parsed the arguments, so OnException may run with it unset when
        /// parsing itself failed.
        /// </summary>
        protected KioskArguments ParsedArgs;

        protected abstract void OnExecute();
        protected abstract void OnException();

        protected RCLogic()
        {

        }

        protected RCLogic(KioskCommand command, IUpdatesService client)
        {
            this.Command = command;
            this.Client = client;
        }

        public void Execute()
        {
            try
            {
                this.ParsedArgs = new KioskArguments(this.Command.RawArgs);
                this.OnExecute();
            }
            catch (Exception)
            {
                this.OnException();
                // A bare throw keeps the original stack trace, so callers see the real failure
                // after cleanup.
                throw;
            }

        }
        public static bool ValidateFtpAddress(string address)
        {
            // Only the scheme is checked, case-insensitively and after trimming; the rest of the
            // address is not examined.
            return !String.IsNullOrEmpty(address) && address.Trim().StartsWith("ftp://", StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool ValidateMailAddress(string inputEmail)
        {
            // The input may list several addresses separated by commas, and every one must match
            // or the whole string fails. A null input throws from Split.
            string[] siteMails = inputEmail.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
            Regex re = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                  @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
            foreach (string siteMail in siteMails)
            {
                if (!re.IsMatch(siteMail))
                {
                    return false;
                }
            }
            return true;

        }
                
        public static void SafeDeleteDirectory(string folder)
        {
            try
            {
                if(folder != null && Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch(Exception ex)
            {
                // Errors such as locked files are logged and swallowed, so cleanup does not
                // replace the exception being handled.
                Log.Error(ex.Message,ex);
            }
        }
    }
}
