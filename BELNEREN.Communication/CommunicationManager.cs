/*
 * Connects the program to its external trigger link: serial port, Profinet over serial, one of two
 * GPIO modes, or the capture helper. It turns incoming triggers into CommunicationHandler events
 * and sends comparison results and mode changes back. Start subscribes to the helper chosen by the
 * program version and the stored settings, starts it and clears busy; Stop clears busy,
 * unsubscribes and stops every helper. A shared busy flag gates triggers: raising a trigger event
 * sets it, the selected link's busy/ready output follows it, and it stays set until Free is
 * called. Send picks the reply format from the runtime type of the data and the selected method.
 */
using BELNEREN.Communication.Enums;
using BELNEREN.Communication.Events;
using BELNEREN.Communication.Helpers;
using BELNEREN.Communication.Interfaces;
using BELNEREN.Communication.Models;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Session;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BELNEREN.Communication
{
	public static class CommunicationManager
	{
		/// <summary>
		/// Shared busy flag read by the serial, Profinet and CompareOverGPIO handlers; it is
		/// assigned only through the IsBusy setter, so the link's busy/ready output always follows
		/// it.
		/// </summary>
		private static bool bsy = false;
		/// <summary>
		/// Raised with a null sender on a thread-pool thread. For events raised with busy set,
		/// nothing in this class clears busy after a successful raise; it stays set until Free is
		/// called.
		/// </summary>
		public static event EventHandler<CommunicationEventArgs> CommunicationHandler;
		/// <summary>
		/// Re-read from app settings and parsed from JSON on every access, so a change to the
		/// stored settings takes effect at the next read. If parsing yields null, defaults are
		/// used. Several reads in one method each parse again.
		/// </summary>
		public static BELNERENCommunicationMethodsSettings Settings
		{
			get
			{
				return AppSettingsHelper.Get<string>(SettingOption.BELNERENCommunicationMethods, new BELNERENCommunicationMethodsSettings().ToJson()).FromJson<BELNERENCommunicationMethodsSettings>() ?? new BELNERENCommunicationMethodsSettings();
			}
		}
		/// <summary>
		/// Fire-and-forget: IsBusy is set synchronously before the first await, so by the time the
		/// calling data handler returns, the next trigger already sees busy. setBusy is false for
		/// status and message updates so that they don't block triggers.
		/// </summary>
		private static async void OnCommunicationHandler(CommunicationEventArgs e, bool setBusy = true)
		{
			if (setBusy)
			{
				IsBusy = true;
			}
			try
			{
				await Task.Run(() =>
				{
					CommunicationHandler?.Invoke(null, e);
				});
			}
			catch (Exception ex)
			{
				// A subscriber that throws leaves no one to call Free, so the trigger's busy is
				// released here.
				ex.LogException();
				if (setBusy)
				{
					Free();
				}
			}
		}
		/// <summary>
		/// Setting it pushes busy or ready to the hardware output even when the value does not
		/// change; reading it only returns the flag.
		/// </summary>
		public static bool IsBusy
		{
			get => bsy;
			private set
			{
				bsy = value;
				// The BELNEREN and Capture versions each drive their own link, and only the one
				// selected by the settings.
				if(VersionHelper.Version == VersionType.ComparisonProgram)
				{
					if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.SerialPort)
					{
						if (bsy) {SerialPortHelper.SetBusy();}else{SerialPortHelper.SetReady(); }
					}
					if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.ProfinetOverSerialPort)
					{
						if (bsy) { ProfinetOverSerialPortHelper.SetBusy(true); } else { ProfinetOverSerialPortHelper.SetReady(true); }
					}
					if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.MoldOverGPIO)
					{
						if (bsy) { MoldOverGPIOHelper.SetBusy(); } else { MoldOverGPIOHelper.SetReady(); }
					}
					if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.CompareOverGPIO)
					{
						if (bsy) { CompareOverGPIOHelper.SetBusy(true); } else { CompareOverGPIOHelper.SetReady(true); }
					}
				}
				if (VersionHelper.Version == VersionType.CapturingProgram)
				{
					if (bsy) { CaptureHelper.SetBusy(); } else { CaptureHelper.SetReady(); }
				}
			}
		}
		/// <summary>
		/// Unsubscribing before subscribing keeps one handler per helper when Start runs again.
		/// result stays true if no branch matches, for example a version other than the two
		/// handled. Free at the end drives the running link to ready; an exception skips it and
		/// returns false.
		/// </summary>
		public static bool Start()
		{
			try
			{
				var result = true;
				if (VersionHelper.Version == VersionType.ComparisonProgram)
				{
					if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.SerialPort)
					{
						SerialPortHelper.DataReceived -= SerialPortHelper_DataReceived;
						SerialPortHelper.DataReceived += SerialPortHelper_DataReceived;
						result = SerialPortHelper.Start();
					}
					if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.ProfinetOverSerialPort)
					{
						ProfinetOverSerialPortHelper.DataReceived -= ProfinetOverSerialPortHelper_DataReceived;
						ProfinetOverSerialPortHelper.DataReceived += ProfinetOverSerialPortHelper_DataReceived;
						result = ProfinetOverSerialPortHelper.Start(Settings.ProfinetOverSerialPortSettings.ShapesBytesCount);
					}
					if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.MoldOverGPIO)
					{
						MoldOverGPIOHelper.DataAction -= MoldOverGPIOHelper_DataReceived;
						MoldOverGPIOHelper.DataAction += MoldOverGPIOHelper_DataReceived;
						result = MoldOverGPIOHelper.Start();
					}
					if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.CompareOverGPIO)
					{
						CompareOverGPIOHelper.DataReceived -= CompareOverGPIOHelper_DataReceived;
						CompareOverGPIOHelper.DataReceived += CompareOverGPIOHelper_DataReceived;
						result = CompareOverGPIOHelper.Start();
					}
				}
				if (VersionHelper.Version == VersionType.CapturingProgram)
				{
					CaptureHelper.CaptureEvent -= CaptureHelper_CaptureEvent;
					CaptureHelper.CaptureEvent += CaptureHelper_CaptureEvent;
					result = CaptureHelper.Start();
				}
				Free();
				return result;
			}
			catch (Exception e)
			{
				e.LogException();
			}
			return false;
		}
		/// <summary>
		/// Only Compare events are handled. An unknown role number is answered with "error" for
		/// that role instead of raising an event.
		/// </summary>
		private static void CompareOverGPIOHelper_DataReceived(object sender, CompareOverGPIOEventArgs e)
		{
			if (IsBusy)
			{
				CompareOverGPIOHelper.SendData("busy");
				return;
			}
			if (e.Type == CompareOverGPIOEventType.Compare)
			{
				var lookUp = Session.Content.ComparisonRoles.FirstOrDefault(x => x.Number == e.RoleNumber);
				if (lookUp == null)
				{
					CompareOverGPIOHelper.SendData(e.RoleNumber, "error");
					return;
				}
				OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.CompareRole) { Role = lookUp });
			}
		}
		/// <summary>
		/// Raised with busy set, which holds CaptureHelper busy until Free is called.
		/// </summary>
		private static void CaptureHelper_CaptureEvent(object sender, EventArgs e)
		{
			OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.Capture));
		}
		/// <summary>
		/// Compare events raise CompareRole with busy set. MoldStatus and Message only relay data
		/// and leave busy unchanged. Each type has its own if, so only the matching branch fires.
		/// </summary>
		private static void MoldOverGPIOHelper_DataReceived(object sender, Events.MoldOverGPIOEventArgs e)
		{
			if (e.Type == MoldOverGPIOEventType.Compare)
			{
				var lookUp = Session.Content.ComparisonRoles.FirstOrDefault(x => x.Number == e.RoleNumber);
				if (lookUp == null)
				{
					MoldOverGPIOHelper.SendData(e.RoleNumber, "error");
					return;
				}
				OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.CompareRole) { Role = lookUp });
			}
			if (e.Type == MoldOverGPIOEventType.MoldStatus)
			{
				OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.MoldStatus) 
				{ 
					GPIOState = e.GPIOState,
					RejectCount = e.RejectCount,
					PassCount = e.PassCount,
					MoldStep = e.MoldStep,
					RobotMode = e.RobotMode,
					Standby = e.Standby,
					MaintenanceMode = e.MaintenanceMode,
					Alarm = e.Alarm,
					Reject = e.Reject
				}, false);
			}
			if (e.Type == MoldOverGPIOEventType.Message)
			{
				OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.Message) { Message = e.Message }, false);
			}
		}
		/// <summary>
		/// The program byte selects a file through ProgramFilesNamesLookUp, and the program is
		/// echoed back whether or not a file is found.
		/// </summary>
		private static void ProfinetOverSerialPortHelper_DataReceived(object sender, Events.ProfiNetOverSerialEventArgs e)
		{
			if (IsBusy)
			{
				ProfinetOverSerialPortHelper.SetError(ProfinetOverSerialPortHelper.ERROR_BUSY, true);
				return;
			}
			var programTrigger = e.ProfiNetData.GetValue(ProfiNetInputBytes.Program);
			var fileName = Settings.ProfinetOverSerialPortSettings.ProgramFilesNamesLookUp?.FirstOrDefault(x => x.Key == programTrigger)?.Value;
			if (string.IsNullOrEmpty(fileName))
			{
				ProfinetOverSerialPortHelper.SetProgram(programTrigger, false);
				ProfinetOverSerialPortHelper.SetError(ProfinetOverSerialPortHelper.ERROR_INVALID_PROGRAM, true);
				return;
			}
			ProfinetOverSerialPortHelper.SetProgram(programTrigger, false);
			ProfinetOverSerialPortHelper.SetError(ProfinetOverSerialPortHelper.ERROR_NON, false);
			var path = WorkingFileHelper.FilePath;
			// If the selected file is not the open one, the file is requested and the role trigger
			// in this same frame is ignored. File names are compared case-insensitively.
			if (path.IsEmpty() || System.IO.Path.GetFileName(path).ToLower() != fileName.ToLower())
			{
				ProfinetOverSerialPortHelper.FileChanged = true;
				OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.OpenFile) { FileName = fileName });
				return;
			}
			// Control holds a role code, and RolesNumbersLookUp is searched by value to find the
			// role number, e.g. an entry {Key 2, Value 5} maps Control 5 to role 2. With no match,
			// GetValueOrDefault yields 0 and role number 0 is searched.
			var roleTrigger = e.ProfiNetData.GetValue(ProfiNetInputBytes.Control);
			if (roleTrigger > 0)
			{
				var lookUpRoleNumber = Settings.ProfinetOverSerialPortSettings.RolesNumbersLookUp?.FirstOrDefault(x => x.Value == roleTrigger)?.Key;
				var lookUp = Session.Content.ComparisonRoles.FirstOrDefault(x => x.Number == lookUpRoleNumber.GetValueOrDefault());
				if (lookUp == null)
				{
					ProfinetOverSerialPortHelper.SetError(ProfinetOverSerialPortHelper.ERROR_INVALID_ROLE, true);
					return;
				}
				OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.CompareRole) { Role = lookUp });
				return;
			}
			// With Control 0, no comparison is raised and SendData is called instead.
			ProfinetOverSerialPortHelper.SendData();
		}
		/// <summary>
		/// Messages are matched case-insensitively, and a message that matches nothing gets no
		/// reply.
		/// </summary>
		private static void SerialPortHelper_DataReceived(object sender, SerialPortEventArgs e)
		{
			var message = e.Message;
			if (IsBusy)
			{
				SerialPortHelper.SendData(Settings.SerialPortSettings.BusyCommand.IsEmpty() ? "Busy" : Settings.SerialPortSettings.BusyCommand);
				return;
			}
			var openCommand = Settings.SerialPortSettings.OpenCommand.IsEmpty() ? "Open" : Settings.SerialPortSettings.OpenCommand;
			// With no configured role commands, roles 1 to MaxRolesCount answer to T1, T2 and so
			// on.
			var rolesDefaultList = Settings.SerialPortSettings.CreateRolsList(GeneralSettingsHelper.MaxRolesCount);
			var rolesCommands = Settings.SerialPortSettings.RolesCommands;
			if (rolesCommands == null || rolesCommands.Count == 0)
			{
				rolesCommands = rolesDefaultList;
			}
			if (!message.IsEmpty())
			{
				if (message.ToLower().StartsWith(openCommand.ToLower() + ":"))
				{
					// Example: with OpenCommand "Open", "OPEN: Part.xml" gives "part.xml", since
					// the name is lowercased before it is raised. If that is already the open
					// file, nothing is raised or sent.
					var fileName = message.ToLower()?.Remove(0, (openCommand + ":").Length)?.Trim();
					
					var path = WorkingFileHelper.FilePath;
					if (path.IsEmpty() || System.IO.Path.GetFileName(path).ToLower() != fileName.ToLower())
					{
						SerialPortHelper.FileChanged = true;
						OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.OpenFile) { FileName = fileName });
					}
					return;
				}
				// A command that matches a role absent from the session does not stop the loop, so
				// a later entry with the same command can still match.
				foreach (var item in rolesCommands)
				{
					if (message.ToLower().Equals(item.Value?.ToLower()))
					{
						var lookUp = Session.Content.ComparisonRoles.FirstOrDefault(x => x.Number == item.Key);
						if (lookUp != null)
						{
							OnCommunicationHandler(new CommunicationEventArgs(CommunicationEventType.CompareRole) { Role = lookUp });
							return;
						}
					}
				}
			}
		}
		/// <summary>
		/// Free runs first so the busy output is cleared while the helpers still run. All handlers
		/// are removed and every helper is stopped, whatever the current settings. An exception is
		/// logged and leaves the remaining steps undone.
		/// </summary>
		public static void Stop()
		{
			Free();
			try
			{
				CaptureHelper.CaptureEvent -= CaptureHelper_CaptureEvent;
				SerialPortHelper.DataReceived -= SerialPortHelper_DataReceived;
				ProfinetOverSerialPortHelper.DataReceived -= ProfinetOverSerialPortHelper_DataReceived;
				MoldOverGPIOHelper.DataAction -= MoldOverGPIOHelper_DataReceived;
				CompareOverGPIOHelper.DataReceived -= CompareOverGPIOHelper_DataReceived;
				CaptureHelper.Stop();
				SerialPortHelper.Stop();
				ProfinetOverSerialPortHelper.Stop();
				MoldOverGPIOHelper.Stop();
				CompareOverGPIOHelper.Stop();
			}
			catch (Exception e)
			{
				e.LogException();
			}
		}
		/// <summary>
		/// Clears busy and drives the selected link to ready. Start, Stop and a subscriber
		/// exception in OnCommunicationHandler call it here.
		/// </summary>
		public static void Free()
		{
			IsBusy = false;
		}
		/// <summary>
		/// Dispatches on the runtime type of sendData, and a type not listed does nothing. Sending
		/// never changes busy.
		/// </summary>
		public static void Send(ICommunicationSendData sendData)
		{
			if (sendData is ComparisonSendData comparisonResult)
			{
				if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.SerialPort)
				{
					var okCommand = Settings.SerialPortSettings.PassingCommand.IsEmpty() ? "Ok" : Settings.SerialPortSettings.PassingCommand;
					var errorCommand = Settings.SerialPortSettings.ErrorCommand.IsEmpty() ? "Error" : Settings.SerialPortSettings.ErrorCommand;
					var message = comparisonResult.IsError ? errorCommand : okCommand;
					// Example: an error result with shapes 3 "Hole" and 5 "Edge" appends
					// "3-Hole&5-Edge" straight after the role text, while a passing result ends at
					// the role text.
					message += "," + comparisonResult.Role.ToString() ;
					if (comparisonResult.IsError)
					{
						var errorShapes = string.Join("&", comparisonResult.ErrorShapes.Select(x => $"{x.ShapeNumber}-{x.ShapeName}"));
						message += errorShapes;
					}
					SerialPortHelper.SendData(message);
				}
				if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.ProfinetOverSerialPort)
				{
					ProfinetOverSerialPortHelper.SetError(ProfinetOverSerialPortHelper.ERROR_NON, false);
					if (comparisonResult.IsError)
					{
						ProfinetOverSerialPortHelper.SetErrorComparison(false);
					}
					else
					{
						ProfinetOverSerialPortHelper.SetOkComparison(false);
					}
					// All ShapesBytesCount*8 shape bits (16 for 2 bytes) are first set as passing,
					// then each error shape's bit is cleared. A negative ShapeBitOffset has no bit
					// and is skipped, and a null ErrorShapes leaves all bits passing.
					for (int i = 0; i < Settings.ProfinetOverSerialPortSettings.ShapesBytesCount * 8; i++)
					{
						ProfinetOverSerialPortHelper.SetShapeState(i, true);
					}
					foreach (var item in comparisonResult.ErrorShapes ?? new System.Collections.Generic.List<ShapeBELNERENResult>())
					{
						var bit = item.ShapeBitOffset;
						if (bit >= 0)
						{
							ProfinetOverSerialPortHelper.SetShapeState(bit, false);
						}
					}
				}
				if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.MoldOverGPIO)
				{
					MoldOverGPIOHelper.SendData(comparisonResult.Role.Number, comparisonResult.IsError ? "error" : "ok");
				}
				if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.CompareOverGPIO)
				{
					CompareOverGPIOHelper.SendData(comparisonResult.Role.Number, comparisonResult.IsError ? "error" : "ok");
				}
			}
			// These data types are sent only over MoldOverGPIO, except CaptureData, which goes to
			// CaptureHelper whatever method or version is set.
			if(sendData is ToggleBitSendData toggleBit)
			{
				if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.MoldOverGPIO)
				{
					MoldOverGPIOHelper.SendToggleStatusData(toggleBit.BitIndex, toggleBit.IsCurrentStateOn);
				}
			}
			if(sendData is StandbySendData standby)
			{
				if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.MoldOverGPIO)
				{
					MoldOverGPIOHelper.SendStandbyModeData(standby.StandbyMode);
				}
			}
			if (sendData is MaintenanceModeSendData maintenance)
			{
				if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.MoldOverGPIO)
				{
					MoldOverGPIOHelper.SendMaintenanceModeData(maintenance.MaintenanceMode);
				}
			}
			if (sendData is IRLedSendData irLed)
			{
				if (Settings.CommunicationMethod == Enums.BELNERENCommunicationMethod.MoldOverGPIO)
				{
					MoldOverGPIOHelper.SendIRLedData(irLed.Enable);
				}
			}
			if (sendData is CaptureData capture)
			{
				CaptureHelper.SetLights(capture.LightsOn);
			}
		}

		/// <summary>
		/// Marks busy from outside without raising an event, so incoming triggers get busy replies
		/// until Free is called.
		/// </summary>
		public static void ExternalBusy()
		{
			IsBusy = true;
		}
	}
}
