/*
 * Sends one AT command over a serial port and polls the port until a final status line (OK, ERROR
 * or COMMAND NOT SUPPORT) arrives or a timeout passes. Received text is buffered, cut into
 * complete lines, and stripped of echoes and of unsolicited notifications named in a process-wide
 * ignore list. The remaining lines are scanned to set Status and Response. The static Send is the
 * usual entry point: it creates the command, runs the polling loop and turns any exception into an
 * Error result.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Network.Extensions;
using Utilities.ExtensionHelpers;


namespace Network.Commands
{
    public enum ATCommandResult
    {
        NoResponse,
        Ok,
        Error,
        NotSupported
    }

    public class ATCommand
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("ATCommandLogger");
        /// <summary>
        /// Parsed lines pile up across polls and are never cleared, so every poll rescans all lines
        /// received so far.
        /// </summary>
        private readonly List<String> commandArray = new List<string>();
        /// <summary>
        /// Holds raw text read from the port; only a trailing incomplete line is kept between
        /// polls.
        /// </summary>
        private readonly StringBuilder response = new StringBuilder();

        private static readonly Dictionary<ATCommandResult, string> FinishStatuses = new Dictionary<ATCommandResult, string>
                                                                                         {
                                                                                             { ATCommandResult.Ok, "OK" },
                                                                                             { ATCommandResult.Error, "ERROR" },
                                                                                             { ATCommandResult.NotSupported, "COMMAND NOT SUPPORT" },
                                                                                         };

        /// <summary>
        /// This list is shared by every command; a line is dropped if it starts with any entry,
        /// ignoring case.
        /// </summary>
        private static readonly List<string> IgnoreList = new List<string>
                                                              {
                                                                  "^boot", // идентификатор модема
                                                                  "^mode", //Режим работы модема
                                                                  "^rssi", // уровень сигнала
                                                                  "^simst", // Состояние карточки: 0-нет карты; 2-"PIN"; 3-"PUK"; 4-"PERM_LOCKED"
                                                                  "^srvst", // Наличие связи с оператором
                                                                  "^dsflowrpt", // информация о передаче данных
                                                                  "+creg", // Тип сети 2G или 3G
                                                                  "+cgreg", // статус передачи данных
                                                                  "+cbm",
                                                                  "^csnr",
                                                                  "^stin",
                                                              };

        /// <summary>
        /// These prefixes are cut out of the text before it is split, leaving only the value on
        /// that line.
        /// </summary>
        private static readonly string[] RemoveString = { "^ICCID:", "^SCID: " };

        public ATCommand(string command)
        {
            Command = command;
        }

        public string Command { get; private set; }

        public string Response { get; private set; }

        /// <summary>
        /// Status starts as NoResponse, the enum's default, and stays so if no status line arrives.
        /// </summary>
        public ATCommandResult Status { get; private set; }

        public bool WaitForExactResponse { get; private set; }

        public bool IsCorrect
        {
            get
            {
                return Status == ATCommandResult.Ok;
            }
        }

        /// <summary>
        /// Takes the first '+' or '^' followed by letters, so "AT+CSQ" gives "+CSQ". A command with
        /// no such token gives an empty string, which every line starts with.
        /// </summary>
        private string ExactCommand
        {
            get
            {
                return Regex.Match(Command, @"[\+\^][A-Za-z]+").Value;
            }
        }
        
        public static void DeleteCommandFromIgnoreList(string command)
        {
            if (!string.IsNullOrEmpty(command))
                IgnoreList.RemoveWhere(r => r.Equals(command, StringComparison.InvariantCultureIgnoreCase));
        }

        public static void AddCommandToIgnoreList(string command)
        {
            if (!string.IsNullOrEmpty(command) && !IgnoreList.Any(item => item.Equals(command, StringComparison.InvariantCultureIgnoreCase)))
            {
                IgnoreList.Add(command);
            }
        }

        /// <summary>
        /// Returns the command whether or not the wait timed out, because the loop's bool result is
        /// dropped here; callers check Status or IsCorrect instead.
        /// </summary>
        public static ATCommand Send(SerialPort port, string command, bool waitForExactResponse = false, TimeSpan? timeout = null, bool needToWaitResponse = true)
        {
            var atCommand = new ATCommand(command);
            try
            {
                atCommand.Send(port, timeout, waitForExactResponse, needToWaitResponse);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                atCommand.Status = ATCommandResult.Error;
                atCommand.Response = ex.Message;
                return atCommand;
            }
            return atCommand;
        }

        public bool Send(SerialPort port, TimeSpan? timeout = null, bool waitForExactResponse = false, bool needToWaiteResponse = true)
        {
            var dueTime = timeout ?? TimeSpan.FromSeconds(10);
            WaitForExactResponse = waitForExactResponse;
            // Discarding both buffers first keeps leftover text from earlier traffic out of this
            // command's parse.
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
            port.SendCommand(Command);
            var start = DateTime.Now;
            // Polls every 100 ms until the deadline. With a zero timeout the loop never runs, and
            // false is returned even when no response is wanted.
            while (start.AddSeconds(dueTime.TotalSeconds) > DateTime.Now)
            {
                // Without a wait, the method returns right after the write and leaves Status at
                // NoResponse.
                if (!needToWaiteResponse)
                    return true;
                ReadExisting(port);
                FetchNewCommands();
                if (CommandExists)
                {
                    // When an exact response was asked for, an OK with no matching response line
                    // counts as no response.
                    if (waitForExactResponse && IsCorrect && string.IsNullOrEmpty(Response))
                        Status = ATCommandResult.NoResponse;
                    return true;
                }
                Thread.Sleep(100);
            }
            if (waitForExactResponse && IsCorrect && string.IsNullOrEmpty(Response))
                Status = ATCommandResult.NoResponse;
            return false;
        }

        private void ReadExisting(SerialPort port)
        {
            response.Append(port.ReadExisting());
        }

        private void FetchNewCommands()
        {
            var str = response.ToString();
            // Only text up to the last CRLF is parsed. For example, "AT+CSQ\r\r\n+CSQ:
            // 20,99\r\n\r\nOK\r\n" yields the lines "AT+CSQ", "+CSQ: 20,99" and "OK", while any
            // partial trailing line stays buffered for the next read.
            int index = str.LastIndexOf("\r\n", StringComparison.InvariantCultureIgnoreCase);
            if (index == -1)
                return;
            index += "\r\n".Length;
            var temp = str.Substring(0, index);
            var clearedCommands = RemoveString.Aggregate(temp, (current, item) => current.Replace(item, String.Empty));
            // Splitting on CR and on LF separately, with empty entries removed, handles both lone
            // and paired line endings.
            foreach (var item in clearedCommands.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                string parcedItem = item.Trim();
                if (!IsInIgnoreList(parcedItem))
                    commandArray.Add(parcedItem);
            }         

            RemoveOldData(index);
        }

        /// <summary>
        /// Scans all lines, setting Status from each status word and Response from data lines, and
        /// skips the echo of the command itself. It becomes true once a status is seen and either
        /// no exact response is needed, Response is set, or the status is not OK. In exact mode, a
        /// matching line seen after a status also makes it true.
        /// </summary>
        private bool CommandExists
        {
            get
            {
                if (commandArray.Count == 0)
                    return false;
                var result = false;
                foreach (var item in commandArray)
                {
                    if (IsEndCommand(item))
                    {
                        var part1 = item;
                        // IsEndCommand has already checked the word, so First always finds it.
                        Status = FinishStatuses.First(o => o.Value == part1.ToUpper()).Key;
                        if (!WaitForExactResponse || !string.IsNullOrEmpty(Response) || Status != ATCommandResult.Ok)
                            result = true;
                    }
                    else if (!item.Equals(Command, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (WaitForExactResponse)
                        {
                            if (item.StartsWith(ExactCommand, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Response = item;
                                if (Status != ATCommandResult.NoResponse)
                                    result = true;
                            }
                        }
                        else
                        {
                            // Without exact mode, every non-echo, non-status line overwrites
                            // Response, so the last one wins.
                            Response = item;
                        }
                    }
                }
                return result;
            }
        }

        public bool IsEndCommand(string command)
        {
            // This is a whole-line match ignoring case, so "+CME ERROR: 10" is not a status line.
            return FinishStatuses.ContainsValue(command.ToUpper());
        }

        private bool IsInIgnoreList(string command)
        {
            return IgnoreList.Any(ignoreItem => command.StartsWith(ignoreItem, StringComparison.InvariantCultureIgnoreCase));
        }

        private void RemoveOldData(int offset)
        {
            response.Remove(0, offset);
        }

        public override string ToString()
        {
            return String.Format("{0}: {1} ({2})", Command, Response, Status);
        }

        public void PrintDebugInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Response buffer: " + response);
            sb.AppendLine("Commands: " + commandArray.Aggregate(string.Empty, (c, n) => c + n + ";"));
            Logger.Debug(sb.ToString());
        }

    }
}
