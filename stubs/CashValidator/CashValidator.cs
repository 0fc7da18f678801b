/*
 * Stand-in for the bill validator driver library (ITL, CashCode, CashFlow and JCM drivers on a COM
 * port). The device is not rebuilt: the port is the path of a text file, and each line appended to
 * it while the validator is open is what the device does next:
 *   100 [UAH|RUR|USD|EUR]  a bill of that nominal is inserted (UAH when no currency is given);
 *   reject                 a note the device cannot read is inserted;
 *   removed / installed    the cassette is taken out / put back;
 *   failure [code]         a hardware failure (a ValidatorFailureCode name, StackMotor by default).
 * An enabled validator takes a bill in and holds it in escrow until StackBill or ReturnBill (ten
 * seconds, HoldBill adds ten more; then it returns the bill); a disabled one rejects it. The events
 * are raised on the validator's own thread, as a polling driver raises them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.Exceptions;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
	using Validators = Interfaces.CashValidator.Enums.Validators;

	/// <summary>Stand-in bill validator on a file port.</summary>
	public class CashValidator : ICashValidator
	{
		private static readonly TimeSpan EscrowTimeout = TimeSpan.FromSeconds(10d);
		private readonly object sync = new object();
		private volatile ValidatorState state;
		private volatile bool enabled;
		private volatile bool escrow;
		private ValidatorState decision;
		private DateTime escrowDeadline;
		private long position;
		private Thread reader;

		private CashValidator(Validators device, string port)
		{
			ValidatorType = device;
			PortName = port;
		}

		/// <summary>
		/// Driver for the given device on the given port. An automatic search is answered by the first
		/// driver it tries (ITL); a port of "-1" (none chosen) finds no device.
		/// </summary>
		public static ICashValidator Create(Validators device, string port)
		{
			if (string.IsNullOrEmpty(port) || port == "-1")
			{
				throw new ValidatorException(ValidatorStatusCode.STATUS_NOT_FOUND, "Bill validator not found");
			}
			return new CashValidator(device == Validators.Auto ? Validators.ITL : device, port);
		}

		public event EventHandler<PowerUpEventArgs> PowerUp;
		public event EventHandler Initializing;
		public event EventHandler Idling;
		public event EventHandler AcceptingBill;
		public event EventHandler StackingBill;
		public event EventHandler ReturningBill;
		public event EventHandler HoldingBill;
		public event EventHandler Disabled;
		public event EventHandler<BusyEventArgs> Busy;
		public event EventHandler<RejectingBillEventArgs> RejectingBill;
		public event EventHandler CassetteFull;
		public event EventHandler CassetteRemoved;
		public event EventHandler<BillJammedEventArgs> BillJammed;
		public event EventHandler Cheated;
		public event EventHandler Pause;
		public event EventHandler<FailureEventArgs> Failure;
		public event EventHandler<EscrowBillEventArgs> EscrowBill;
		public event EventHandler<BillStackedEventArgs> BillStacked;
		public event EventHandler<BillReturnedEventArgs> BillReturned;

		public string PartNumber => ValidatorType.ToString();
		public string SerialNumber => Path.GetFileNameWithoutExtension(PortName);
		public byte[] AssetNumber => new byte[0];
		public ValidatorState CurrentState => state;
		public int MaxBillIndex => throw new NotSupportedException();
		public bool IsOpen { get; private set; }
		public Validators ValidatorType { get; }
		public string PortName { get; set; }

		/// <summary>A bill is between the entry and the cassette or the customer.</summary>
		public bool IsReceivingMoney
		{
			get
			{
				ValidatorState current = state;
				return current == ValidatorState.Accepting || current == ValidatorState.Escrow || current == ValidatorState.Holding
					|| current == ValidatorState.Stacking || current == ValidatorState.Returning;
			}
		}

		public void OnPowerUp(PowerUpEventArgs e) => PowerUp?.Invoke(this, e);
		public void OnInitializing() => Initializing?.Invoke(this, EventArgs.Empty);
		public void OnIdling() => Idling?.Invoke(this, EventArgs.Empty);
		public void OnAcceptingBill() => AcceptingBill?.Invoke(this, EventArgs.Empty);
		public void OnStackingBill() => StackingBill?.Invoke(this, EventArgs.Empty);
		public void OnReturningBill() => ReturningBill?.Invoke(this, EventArgs.Empty);
		public void OnHoldingBill() => HoldingBill?.Invoke(this, EventArgs.Empty);
		public void OnDisabled() => Disabled?.Invoke(this, EventArgs.Empty);
		public void OnBusy(BusyEventArgs e) => Busy?.Invoke(this, e);
		public void OnRejectingBill(RejectingBillEventArgs e) => RejectingBill?.Invoke(this, e);
		public void OnCassetteFull() => CassetteFull?.Invoke(this, EventArgs.Empty);
		public void OnCassetteRemoved() => CassetteRemoved?.Invoke(this, EventArgs.Empty);
		public void OnBillJammed(BillJammedEventArgs e) => BillJammed?.Invoke(this, e);
		public void OnCheated() => Cheated?.Invoke(this, EventArgs.Empty);
		public void OnPause() => Pause?.Invoke(this, EventArgs.Empty);
		public void OnFailure(FailureEventArgs e) => Failure?.Invoke(this, e);
		public void OnEscrowBill(EscrowBillEventArgs e) => EscrowBill?.Invoke(this, e);
		public void OnBillStacked(BillStackedEventArgs e) => BillStacked?.Invoke(this, e);
		public void OnBillReturned(BillReturnedEventArgs e) => BillReturned?.Invoke(this, e);

		public void OnPowerUpCallback(object arg) => OnPowerUp((PowerUpEventArgs)arg);
		public void OnInitializingCallback(object arg) => OnInitializing();
		public void OnIdlingCallback(object arg) => OnIdling();
		public void OnAcceptingBillCallback(object arg) => OnAcceptingBill();
		public void OnStackingBillCallback(object arg) => OnStackingBill();
		public void OnReturningBillCallback(object arg) => OnReturningBill();
		public void OnHoldingBillCallback(object arg) => OnHoldingBill();
		public void OnDisabledCallback(object arg) => OnDisabled();
		public void OnBusyCallback(object arg) => OnBusy((BusyEventArgs)arg);
		public void OnRejectingBillCallback(object arg) => OnRejectingBill((RejectingBillEventArgs)arg);
		public void OnCassetteFullCallback(object arg) => OnCassetteFull();
		public void OnCassetteRemovedCallback(object arg) => OnCassetteRemoved();
		public void OnBillJammedCallback(object arg) => OnBillJammed((BillJammedEventArgs)arg);
		public void OnCheatedCallback(object arg) => OnCheated();
		public void OnPauseCallback(object arg) => OnPause();
		public void OnFailureCallback(object arg) => OnFailure((FailureEventArgs)arg);
		public void OnEscrowBillCallback(object arg) => OnEscrowBill((EscrowBillEventArgs)arg);
		public void OnBillStackedCallback(object arg) => OnBillStacked((BillStackedEventArgs)arg);
		public void OnBillReturnedCallback(object arg) => OnBillReturned((BillReturnedEventArgs)arg);

		/// <summary>
		/// Opens the port (the file must exist: no file, no device), initializes the device and starts
		/// reading what is fed to it from now on.
		/// </summary>
		public void Open()
		{
			if (!File.Exists(PortName))
			{
				throw new ValidatorException(ValidatorStatusCode.STATUS_OPEN_ERROR, "Bill validator not found on port " + PortName);
			}
			position = new FileInfo(PortName).Length;
			IsOpen = true;
			Reset();
			reader = new Thread(Read) { IsBackground = true, Name = "CashValidator " + PortName };
			reader.Start();
		}

		public void Close()
		{
			IsOpen = false;
			enabled = false;
			state = ValidatorState.OffLine;
		}

		/// <summary>Initializes the device again; it comes up disabled.</summary>
		public void Reset()
		{
			CheckOpen();
			enabled = false;
			state = ValidatorState.Initialize;
			OnInitializing();
			Settle();
		}

		/// <summary>Takes no more bills; a bill already inside is finished first.</summary>
		public void Disable()
		{
			CheckOpen();
			enabled = false;
			Settle();
		}

		public void Enable(bool bEscrow)
		{
			CheckOpen();
			escrow = bEscrow;
			enabled = true;
			Settle();
		}

		public void StackBill() => Decide(ValidatorState.Stacking);
		public void ReturnBill() => Decide(ValidatorState.Returning);

		/// <summary>Keeps the bill in escrow ten seconds more.</summary>
		public void HoldBill()
		{
			lock (sync)
			{
				if (state != ValidatorState.Escrow && state != ValidatorState.Holding)
				{
					return;
				}
				escrowDeadline = DateTime.Now + EscrowTimeout;
				state = ValidatorState.Holding;
			}
			OnHoldingBill();
		}

		public string GetRejectCodeDescr(ValidatorRejectCode code) => code.ToString();
		public string GetFailureCodeDescr(ValidatorFailureCode code) => code.ToString();

		public bool IsBillSupported(int index) => throw new NotSupportedException();
		public BillInfo GetBillInfo(int index) => throw new NotSupportedException();
		public BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency) => throw new NotSupportedException();
		public int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency) => throw new NotSupportedException();
		public ValidatorCurrency GetCurrency(char[] countryCode) => throw new NotSupportedException();
		public void Poll(ref ValidatorState validatorState, ref byte data) => throw new NotSupportedException();
		public void Detect() => throw new NotSupportedException();
		public bool Identify() => throw new NotSupportedException();
		public void InitializeBillTable() => throw new NotSupportedException();
		public void UpdateBillTable() => throw new NotSupportedException();

		private void CheckOpen()
		{
			if (!IsOpen)
			{
				throw new ValidatorException(ValidatorStatusCode.STATUS_ERROR, "Port " + PortName + " is closed");
			}
		}

		/// <summary>
		/// Idling when enabled, Disabled otherwise, once no bill is inside (the cassette stays out
		/// until put back). Commands and the device's own thread both come here, so the state is
		/// changed under the lock and the event raised outside it.
		/// </summary>
		private void Settle()
		{
			bool on;
			lock (sync)
			{
				on = enabled;
				ValidatorState target = on ? ValidatorState.Idling : ValidatorState.Disabled;
				if (state == target || state == ValidatorState.CassetteRemoved || IsReceivingMoney)
				{
					return;
				}
				state = target;
			}
			if (on)
			{
				OnIdling();
			}
			else
			{
				OnDisabled();
			}
		}

		private void Decide(ValidatorState next)
		{
			lock (sync)
			{
				if (state == ValidatorState.Escrow || state == ValidatorState.Holding)
				{
					decision = next;
					Monitor.PulseAll(sync);
				}
			}
		}

		/// <summary>Reads the lines appended to the port file until the port is closed (or opened again).</summary>
		private void Read()
		{
			while (IsOpen && reader == Thread.CurrentThread)
			{
				foreach (string line in NewLines())
				{
					try
					{
						Feed(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
					}
					catch (Exception ex)
					{
						Trace.WriteLine("CashValidator: " + line + ": " + ex);
					}
				}
				Thread.Sleep(50);
			}
		}

		private IEnumerable<string> NewLines()
		{
			byte[] data;
			int count;
			using (FileStream stream = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				if (stream.Length < position)
				{
					position = 0;
				}
				stream.Position = position;
				data = new byte[stream.Length - position];
				count = stream.Read(data, 0, data.Length);
			}
			int end = count == 0 ? 0 : Array.LastIndexOf(data, (byte)'\n', count - 1) + 1;
			position += end;
			return Encoding.UTF8.GetString(data, 0, end).Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private void Feed(string[] words)
		{
			ulong nominal;
			if (words.Length == 0)
			{
				return;
			}
			if (ulong.TryParse(words[0], out nominal))
			{
				Insert(nominal, words.Length > 1 ? (ValidatorCurrency)Enum.Parse(typeof(ValidatorCurrency), words[1], true) : ValidatorCurrency.UAH);
				return;
			}
			switch (words[0].ToLowerInvariant())
			{
				case "reject":
					Insert(0, ValidatorCurrency.UNK);
					break;
				case "removed":
					state = ValidatorState.CassetteRemoved;
					OnCassetteRemoved();
					break;
				case "installed":
					state = ValidatorState.Initialize;
					OnInitializing();
					Settle();
					break;
				case "failure":
					state = ValidatorState.Failure;
					OnFailure(new FailureEventArgs(words.Length > 1 ? (ValidatorFailureCode)Enum.Parse(typeof(ValidatorFailureCode), words[1], true) : ValidatorFailureCode.StackMotor));
					break;
			}
		}

		/// <summary>Takes one bill through the device: rejected, or escrow, then stacked or returned.</summary>
		private void Insert(ulong nominal, ValidatorCurrency currency)
		{
			bool taken;
			lock (sync)
			{
				taken = enabled && state == ValidatorState.Idling;
				if (taken)
				{
					state = ValidatorState.Accepting;
				}
			}
			if (!taken)
			{
				OnRejectingBill(new RejectingBillEventArgs(ValidatorRejectCode.ValidatorDisabled));
				return;
			}
			OnAcceptingBill();
			if (nominal == 0)
			{
				state = ValidatorState.Rejecting;
				OnRejectingBill(new RejectingBillEventArgs(ValidatorRejectCode.InvalidNote));
				Settle();
				return;
			}
			ValidatorState next = ValidatorState.Stacking;
			if (escrow)
			{
				lock (sync)
				{
					decision = ValidatorState.Undefined;
					escrowDeadline = DateTime.Now + EscrowTimeout;
					state = ValidatorState.Escrow;
				}
				OnEscrowBill(new EscrowBillEventArgs(nominal, currency));
				lock (sync)
				{
					while (decision == ValidatorState.Undefined && DateTime.Now < escrowDeadline)
					{
						Monitor.Wait(sync, 100);
					}
					next = decision == ValidatorState.Stacking ? ValidatorState.Stacking : ValidatorState.Returning;
				}
			}
			state = next;
			if (next == ValidatorState.Stacking)
			{
				OnStackingBill();
				state = ValidatorState.BillStacked;
				OnBillStacked(new BillStackedEventArgs(nominal, currency));
			}
			else
			{
				OnReturningBill();
				state = ValidatorState.BillReturned;
				OnBillReturned(new BillReturnedEventArgs(nominal, currency));
			}
			Settle();
		}
	}
}
