/*
 * Serializable data objects describing a configuration update, grouped under
 * UpdateConfigurationCommand into network, UI, logger, printer and validator sections. Value
 * settings are nullable and the rest are reference types, so any section or setting can be left
 * null. The classes hold no logic, and how null is treated is up to the code that reads them.
 */
using System;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace RemoteController.Model
{
	[Serializable]
	public class UpdateConfigurationCommand
	{
		/// <summary>
		/// Nullable, so a command may carry no user.
		/// </summary>
		public int? UserId { get; set; }
		public NetworkConfiguration NetworkConfiguration { get; set; }
		public UiConfiguration UiConfiguration { get; set; }
		public LoggerConfiguration LoggerConfiguration { get; set; }
		public PrintersConfiguration PrintersConfiguration { get; set; }
		public ValidatorConfiguration ValidatorConfiguration { get; set; }
	}

	[Serializable]
	public class NetworkConfiguration
	{
		/// <summary>
		/// The only timeout held as a TimeSpan; the other timeouts are plain integers whose unit is
		/// not fixed here.
		/// </summary>
		public TimeSpan? ConnectionTimeout { get; set; }
		public int? RetryCount { get; set; }
		public bool? EnableRouteUpdating { get; set; }
		public int? OpenTimeout { get; set; }
		public int? SendTimeout { get; set; }
		public int? OperationTimeout { get; set; }
		public int? CloseTimeout { get; set; }
		public bool? NeedPing { get; set; }
		public bool? EnableNetworkClientPooling { get; set; }
		public bool? EnablePaymentsClientPooling { get; set; }
	}

	[Serializable]
	public class UiConfiguration
	{
		public bool? AdvertisementPlayerEnabled { get; set; }
		public string Skin { get; set; }
		public string Language { get; set; }
	}

	[Serializable]
	public class ValidatorConfiguration
	{
		public bool? SecureMode { get; set; }
	}

	[Serializable]
	public class PrintersConfiguration
	{
		/// <summary>
		/// One settings entry per printer; Type, Name, Port and Encoding are free strings with no
		/// checking in these classes.
		/// </summary>
		public List<PrinterTypeSettings> Printers { get; set; }
		public bool? WorkWithoutPrinter { get; set; }
		public bool? UsePrinterManager { get; set; }
		public bool? PrintMultipleEncashmentChecks { get; set; }
		public int? EncashCheckCount { get; set; }
		public bool? EncashmentCheckPrintAsImage { get; set; }
	}

	[Serializable]
	public class LoggerConfiguration
	{
		public int? CleanLogsEveryMonthPeriod { get; set; }
		public int? CleanDbLogsEveryMonthPeriod { get; set; }
		public bool? DbLoggerEnabled { get; set; }
		public int? DbLoggerBufferSize { get; set; }
	}

	[Serializable]
	public class PrinterTypeSettings
	{
		public string Type { get; set; }
		public string Name { get; set; }
		public string Port { get; set; }
		public bool? UseCommands { get; set; }
		public bool? CutAfterPrint { get; set; }
		public bool? PrintAsImage { get; set; }
		public string Encoding { get; set; }
		public bool? CheckStatus { get; set; }
		public int? CharSize { get; set; }
	}
}
