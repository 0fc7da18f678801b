/*
 * Runs a remote text query taken from the command's extended data and reports the outcome. The
 * first space-separated word picks the path: delete, insert and update go through
 * ExecuteOtherQuery and put a row-count message in Command.ErrorMessage. Select needs a URI
 * argument, writes the result text to a file in the query result folder, zips it and sends the
 * archive by FTP or mail. That folder is cleared before writing, after sending and in OnException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using Interfaces.DB;
using Garvifen.Common.BusinessObjects;
using Garvifen.Lj;
using Garvifen.TerminalServer.UpdatesService;
using Utilities;
using File = System.IO.File;

namespace RemoteController.ExecuteQuery
{
	public class ExecuteQueryLogic : RCLogic
	{
		/// <summary>
		/// Raw query text from command.ExtendedData; OnExecute checks it for null or empty before
		/// doing any work.
		/// </summary>
		private string queryText;
		private byte[] byteZip;
		/// <summary>
		/// Destination set from the URI argument in the select branch; SendFile reads it and, for
		/// FTP, appends the archive name to it.
		/// </summary>
		private string address;

		/// <summary>
		/// Создает экземпляр класса <see cref="ExecuteQueryLogic"/>.
		/// </summary>
		public ExecuteQueryLogic(KioskCommand command, IUpdatesService client) : base(command, client)
		{
			queryText = command.ExtendedData;
		}

		/// <see cref="ILogic.OnExecute"/>
		protected override void OnExecute()
		{
			if(string.IsNullOrEmpty(queryText))
			{
				OnException();
				return;
			}

			// The operation is the first space-separated token: "SELECT * FROM t" gives "SELECT",
			// matched after ToLower; text starting with a space gives an empty token and takes the
			// error path below.
			var operationType = queryText.Split(' ').FirstOrDefault();
			var res = 0;
			var executeQuery = DependencyManager.Resolve<IExecuteQuery>();

			if(string.IsNullOrEmpty(operationType))
			{
				Log.Error("Не удалось распознать запрос.");
				OnException();
				return;
			}

			string resultMessage;

			switch(operationType.ToLower())
			{
				case "delete":
					Log.Info("Подготовка запроса delete к выполнению.");
					res = executeQuery.ExecuteOtherQuery(queryText);
					resultMessage = string.Format("Удалео {0} строк.", res);
					Log.Info(string.Format("Запрос на удаление данных выполнен. {0}", resultMessage));
					Command.ErrorMessage = resultMessage;
					break;
				case "insert":
					Log.Info("Подготовка запроса insert к выполнению.");
					res = executeQuery.ExecuteOtherQuery(queryText);
					resultMessage = string.Format("Вставлено {0} строк.", res);
					Log.Info(string.Format("Запрос на вставку данных выполнен. {0}", resultMessage));
					Command.ErrorMessage = resultMessage;
					break;
				case "update":
					Log.Info("Подготовка запроса update к выполнению.");
					res = executeQuery.ExecuteOtherQuery(queryText);
					resultMessage = string.Format("Обновлено {0} строк", res);
					Log.Info(string.Format("Запрос на обновление данных выполнен. {0}", resultMessage));
					Command.ErrorMessage = string.Format("Обновлено {0} строк", res);
					break;
				case "select":
					Log.Info("Подготовка запроса select к выполнению");
					// A missing URI argument throws before the query runs, so nothing is written
					// to disk.
					address = ParsedArgs["URI"];
					if(address == null)
					{
						throw new Exception("При выполнении данного запроса необходимо указать e-mail.");
					}
					break;
				default:
					Log.Error("Не удалось распознать запрос.");
					OnException();
					return;
			}

			// Only select reaches this block, because every other case has either finished its
			// work in the switch or returned.
			if (operationType.ToLower() == "select")
			{
				var result = executeQuery.ExecuteSelectQuery(queryText);
				Log.Info("Запрос select выполнен.");
				var pathCsv = CreateCsvFile(result);
				var pathZipName = CreateZipFile(pathCsv);
				SendFile(pathZipName);
				// Removes the CSV and the archive once sending returns; a throw from SendFile
				// skips this line.
				RCLogic.SafeDeleteDirectory(DispatcherPathProvider.QueryResultFolder);
			}

		}

		private string CreateZipFile(string path)
		{
			

			// For a path ending in queryResults.txt, dir is the result folder and fileName becomes
			// queryResults.txt.zip; the returned path joins the two.
			var dir = Path.GetDirectoryName(path);
			var info = new DirectoryInfo(path);
			var fileName = info.Name + ".zip";

			Log.Info(string.Format("Архивация файла {0} начата ...", fileName));
			ZipUtil.ZipFiles(dir, fileName);
			Log.Info(string.Format("Архивация файла {0} выполнена ...", fileName));

			return Path.Combine(dir, fileName);
		}

		private void SendFile(string pathZipName)
		{
			var urlType = UrlType.Unknown;
			var nameZip = Path.GetFileName(pathZipName);

			Log.Info("Парсинг и валидация аргументов команды...");

			var comment = ParsedArgs["comment"];

			// FTP is tried first, then mail; an address that passes neither check stops the send
			// with an exception before any network work.
			if (!ValidateFtpAddress(address))
			{
				if (!ValidateMailAddress(address))
				{
					throw new Exception("Введен неверный фтп адрес для отправки логов на сервер");
				}
				urlType = UrlType.Mail;
			}
			else
			{
				urlType = UrlType.Ftp;
			}
			Log.InfoFormat("Тип адреса определен как {0}", Enum.GetName(urlType.GetType(), urlType));
			try
			{
				switch (urlType)
				{
					case UrlType.Ftp:
						Log.Info(string.Format("Отправка файла {0} по FTP...", nameZip));
						// The archive name is appended so the upload targets a file named after
						// the archive under the given address; the field keeps this longer value
						// afterwards.
						address = address + "/" + nameZip;
						var request = (FtpWebRequest) WebRequest.Create(address);
						request.Method = "STOR";
						byteZip = File.ReadAllBytes(pathZipName);
						request.ContentLength = byteZip.Length;
						using (var requestStream = request.GetRequestStream())
						{
							requestStream.Write(byteZip, 0, byteZip.Length);
							requestStream.Close();
						}
						Log.Info(string.Format("Отправка файла {0} по FTP выполнена", nameZip));
						break;
					case UrlType.Mail:
						Log.Info(string.Format("Отправка файла {0} на почту...", nameZip));
						// SMTP host, port, SSL flag and credentials come from the updates service,
						// and the configured username is also used as the sender address.
						var sett = Client.GetSmtpClient();
						var smtpClient = new SmtpClient
						{
							Host = sett.Host,
							Port = sett.Port,
							EnableSsl = sett.Ssl,
							Credentials = new NetworkCredential(sett.Username, sett.Password)
						};
						using (var mail = new MailMessage(sett.Username, address))
						{
							mail.Attachments.Add(new Attachment(pathZipName));
							// The subject is the archive's folder path, and the body carries the
							// comment argument only when one was given.
							mail.Subject = Path.GetDirectoryName(pathZipName);
							mail.Body = !string.IsNullOrEmpty(comment) ? string.Format("Комментарий к логам: {0}",comment) : "Attached";
							smtpClient.Send(mail);
						}
						Log.Info(string.Format("Отправка файла {0} на почту выполнена", nameZip));
						break;
					default:
						throw new InvalidOperationException("Неподдерживаемый тип адреса для отправки лог-файлов");
				}
			}
			catch (Exception ex)
			{
				// Any send failure is logged, the result folder is cleared through OnException,
				// and the exception is rethrown to the caller.
				Log.Error(ex);
				OnException();
				throw;
			}
		}

		private string CreateCsvFile(string text)
		{
			// Clearing the folder first means each select starts with no leftover result files.
			RCLogic.SafeDeleteDirectory(DispatcherPathProvider.QueryResultFolder);
			DispatcherPathProvider.CheckDirectory(DispatcherPathProvider.QueryResultFolder);
			// The folder path and the file name are joined by plain concatenation, so
			// QueryResultFolder must end with a directory separator for the file to land inside
			// it.
			var path = string.Format("{0}{1}", DispatcherPathProvider.QueryResultFolder, "queryResults.txt");
			if (File.Exists(path))
			{
				File.Delete(path);
			}

			// Creates an empty file and closes the handle at once; the StreamWriter below then
			// overwrites it with the result text.
			using (File.Create(path))
			{
				
			}
			
			Log.Info("Создание файла с результатами выполнения запроса.");
			using (var writer = new StreamWriter(path))
			{
				writer.Write(text);
			}
			return path;
		}

		/// <see cref="ILogic.OnException"/>
		protected override void OnException()
		{
			RCLogic.SafeDeleteDirectory(DispatcherPathProvider.QueryResultFolder);
		}
	}

}
