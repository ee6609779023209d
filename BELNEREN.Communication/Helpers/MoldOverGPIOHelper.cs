/*
 * Runs an inspection cycle for a moulding machine over one GPIO port. Start configures the port,
 * reads the four input lines, sets default outputs and subscribes to edge events. Each edge
 * updates an input flag and calls CheckMoldState, which publishes a status snapshot and, outside
 * standby and maintenance, advances a step machine chosen by the configured mould model. Steps
 * that wait for a vision verdict raise a Compare event through DataAction, and the verdict comes
 * back through SendData, which stores it and re-enters CheckMoldState. All state is static and
 * shared, so Start must run before the rest, and Stop releases the port.
 */
using BELNEREN.Communication.Enums;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using GPIOWrapper;
using System;
using System.Threading.Tasks;
using BELNEREN.Communication.Events;



namespace BELNEREN.Communication.Helpers
{
    /// <summary>
    /// Bridges the moulding machine and vision checks over port GPIO_8. Bits 0 to 3 are inputs
    /// (ejectors backward, ejectors forward, mould open, robot mode) and bits 4 to 7 are outputs
    /// (ejectors forward, mould closing, reject, alarm). Every line is active-low: LOW means active
    /// or enabled.
    /// </summary>
    internal static class MoldOverGPIOHelper
    {
        /// <summary>
        /// Raised with a null sender. Compare carries the role number whose result the step machine
        /// then waits for through SendData, and Message carries translated text; both fire
        /// synchronously on the thread that advanced the step. MoldStatus fires from a thread-pool
        /// task instead.
        /// </summary>
        public static event EventHandler<MoldOverGPIOEventArgs> DataAction;

        private static void DoAction(MoldOverGPIOEventArgs e) =>
            DataAction?.Invoke(null, e);

        #region Variables
        public static bool FileChanged { get; internal set; } = false;
        /// <summary>
        /// Loaded from the Standby app setting in Start and persisted by SendStandbyModeData; while
        /// true, CheckMoldState publishes status but runs no step machine.
        /// </summary>
        public static bool IsStandby { get; private set; } = false;
        public static bool IsMaintenanceMode { get; private set; } = false;
        /// <summary>
        /// Shadow of the alarm request. When the alarm bit (7) carries the IR LED, the pin holds
        /// the LED state, so the alarm getter returns this field instead.
        /// </summary>
        private static bool eAlarm = false;
        /// <summary>
        /// Created by Start and set back to null by Stop. Every pin helper below checks it, so pin
        /// access before Start writes nothing and reads HIGH.
        /// </summary>
        public static GPIO GPIO { get; private set; } = null;
        /// <summary>
        /// Input mirrors, true when the pin reads LOW. Start reads them once, then GPIO_BitDown and
        /// GPIO_BitUp keep them current.
        /// </summary>
        public static bool IsEjectorsForward { get; private set; } = false;
        public static bool IsEjectorsBackward { get; private set; } = false;
        public static bool IsMoldOpen { get; private set; } = false;
        public static bool IsRobotMode { get; private set; } = false;

        /// <summary>
        /// Writing true drives the pin LOW (active-low). Reading gives false when no GPIO is open,
        /// because ReadOutput then returns HIGH.
        /// </summary>
        public static bool EnableEjectorsForward
        {
            get => ReadOutput(GPIOBit.Bit_4) == GPIOBitValue.LOW;
            set => WriteOutput(GPIOBit.Bit_4, value ? GPIOBitValue.LOW : GPIOBitValue.HIGH);
        }

        public static bool EnableMoldClosing
        {
            get => ReadOutput(GPIOBit.Bit_5) == GPIOBitValue.LOW;
            set => WriteOutput(GPIOBit.Bit_5, value ? GPIOBitValue.LOW : GPIOBitValue.HIGH);
        }

        /// <summary>
        /// When IRLedGPIOBit is 6 the pin belongs to the IR LED, so reject writes are dropped; the
        /// getter still reads the pin and then reports the LED state.
        /// </summary>
        public static bool EnableReject
        {
            get => ReadOutput(GPIOBit.Bit_6) == GPIOBitValue.LOW;
            set { if (IRLedGPIOBit != 6) { WriteOutput(GPIOBit.Bit_6, value ? GPIOBitValue.LOW : GPIOBitValue.HIGH); } }
        }

        /// <summary>
        /// With IRLedGPIOBit 7 the alarm is kept only in eAlarm and never reaches the pin;
        /// otherwise the pin is written and read back. eAlarm is updated in both cases.
        /// </summary>
        public static bool EnableAlarm
        {
            get => IRLedGPIOBit == 7 ? eAlarm : ReadOutput(GPIOBit.Bit_7) == GPIOBitValue.LOW;
            set { eAlarm = value; if (IRLedGPIOBit != 7) { WriteOutput(GPIOBit.Bit_7, value ? GPIOBitValue.LOW : GPIOBitValue.HIGH); } }
        }

        /// <summary>
        /// Drives whichever of bits 6 or 7 IRLedGPIOBit names; a negative value, or any value other
        /// than 6 or 7, writes nothing. The getter returns true without reading the pin.
        /// </summary>
        private static bool EnableIRLed
        {
            get => true;
            set
            {
                if (IRLedGPIOBit < 0)
                {
                    return;
                }
                if (IRLedGPIOBit == 6)
                {
                    WriteOutput(GPIOBit.Bit_6, value ? GPIOBitValue.LOW : GPIOBitValue.HIGH);
                }
                if (IRLedGPIOBit == 7)
                {
                    WriteOutput(GPIOBit.Bit_7, value ? GPIOBitValue.LOW : GPIOBitValue.HIGH);
                }
            }
        }

        /// <summary>
        /// These read the settings on every access, so a changed model or role number applies at
        /// the next call; changing the model mid-cycle keeps the current MoldStep, which the new
        /// step machine then interprets.
        /// </summary>
        public static MoldModel SelectedMoldModel => CommunicationManager.Settings.MoldOverGPIOSettings.Model;
        public static int IRLedGPIOBit => CommunicationManager.Settings.MoldOverGPIOSettings.IRLedGPIOBit;
        public static int MoldRoleNumber => CommunicationManager.Settings.MoldOverGPIOSettings.MoldRoleNumber;
        public static int PartRoleNumber => CommunicationManager.Settings.MoldOverGPIOSettings.PartRoleNumber;

        /// <summary>
        /// Position in the step machine: 0 to 8 for Model1 and Model2, 0 to 7 for Model3. Reset to
        /// 0 by Start, by entering robot mode and by InitState outside standby.
        /// </summary>
        public static int MoldStep { get; private set; } = 0;
        /// <summary>
        /// Counted in step 6 of every model; only Start resets them.
        /// </summary>
        public static int RejectCount { get; private set; } = 0;
        public static int PassCount { get; private set; } = 0;


        /// <summary>
        /// Latest verdicts from SendData for the mould role and the part role. The step machine
        /// clears each one before raising its Compare, so an older verdict can't satisfy the wait.
        /// </summary>
        public static string MoldRoleResult { get; private set; } = "";
        public static string PartRoleResult { get; private set; } = "";
        #endregion
        #region Start/Stop
        /// <summary>
        /// Counters and the cycle step are reset and the port is reconfigured on every start.
        /// Returns false if the port did not open. Handlers are still attached then, so Stop is
        /// needed to detach them.
        /// </summary>
        public static bool Start()
        {
			RejectCount = 0;
			PassCount = 0;
			MoldStep = 0;

			// A stored value above 0 means standby.
			IsStandby = AppSettingsHelper.Get<int>(SettingOption.Standby, 0) > 0;
			// Maintenance mode starts off on every Start; unlike standby, it is not stored in
			// settings.
			IsMaintenanceMode = false;
            GPIO = new GPIO();


            // Bits 0 to 3 become inputs before they are read below, so the first flag values come
            // from configured input pins.
            GPIO.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_0, GPIOBitState.Input);
            GPIO.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_1, GPIOBitState.Input);
            GPIO.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_2, GPIOBitState.Input);
            GPIO.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_3, GPIOBitState.Input);

            GPIO.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_4, GPIOBitState.Output);
            GPIO.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_5, GPIOBitState.Output);
            GPIO.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_6, GPIOBitState.Output);
            GPIO.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_7, GPIOBitState.Output);


            // LOW is active. For example, a LOW on bit 2 at start gives IsMoldOpen true, and the
            // Model1 machine can then move past step 1 in the CheckMoldState call below.
            IsEjectorsBackward = ReadInput(GPIOBit.Bit_0) == GPIOBitValue.LOW;
            IsEjectorsForward = ReadInput(GPIOBit.Bit_1) == GPIOBitValue.LOW;
            IsMoldOpen = ReadInput(GPIOBit.Bit_2) == GPIOBitValue.LOW;
            IsRobotMode = ReadInput(GPIOBit.Bit_3) == GPIOBitValue.LOW;


            // Standby overrides the model defaults and leaves ejectors forward and mould closing
            // enabled. Outside standby, Model1 and Model3 enable both, Model2 disables both, and
            // any other model leaves the pins as they are.
            if (IsStandby)
            {
                EnableEjectorsForward = true;
                EnableMoldClosing = true;
            }
            else
            {
                switch (SelectedMoldModel)
                {
                    case MoldModel.Model1:
                        EnableEjectorsForward = true;
                        EnableMoldClosing = true;
                        break;
                    case MoldModel.Model2:
                        EnableEjectorsForward = false;
                        EnableMoldClosing = false;
                        break;
                    case MoldModel.Model3:
                        EnableEjectorsForward = true;
                        EnableMoldClosing = true;
                        break;
                    default:
                        break;
                }
            }


            // Reject, alarm and IR LED start inactive. With IRLedGPIOBit 6 or 7, the reject or
            // alarm pin write is skipped, and the IR LED write turns that pin HIGH instead.
            EnableReject = false;
            EnableAlarm = false;
            EnableIRLed = false;


            // BitDown means an input went active (LOW), so it sets the matching flag to true.
            // BitUp clears it.
            GPIO.BitDown += GPIO_BitDown;
            GPIO.BitUp += GPIO_BitUp;


            // Runs the step machine once with the initial flags, so outside standby MoldStep moves
            // from 0 to at least 1 before any edge arrives.
            CheckMoldState();


            // GPIO was just assigned, so success depends only on IsOpen; the writes above are made
            // whether or not the port opened.
            if (GPIO != null && GPIO.IsOpen)
            {
                DebugLogHelper.LogDebug("GPIO started.");
                return true;
            }
            return false;
        }
        #endregion
        #region State Events
        /// <summary>
        /// Each matching bit clears its flag. Events from other ports, or from bits 4 to 7, change
        /// no flag but still run CheckMoldState.
        /// </summary>
        private static void GPIO_BitUp(object sender, GPIOEventArgs e)
        {
            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_0)
            {
                IsEjectorsBackward = false;
            }
            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_1)
            {
                IsEjectorsForward = false;
            }
            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_2)
            {
                IsMoldOpen = false;
            }
            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_3)
            {
                IsRobotMode = false;
                // Leaving robot mode outside standby returns the outputs to a rest state: ejectors
                // forward and mould closing enabled, with reject, alarm and IR LED off. MoldStep
                // is left as it is, and the step machines drive no pins while robot mode is off.
                if (!IsStandby)
                {
                    EnableEjectorsForward = true;
                    EnableMoldClosing = true;
                    EnableReject = false;
                    EnableAlarm = false;
                    EnableIRLed = false;
                }
            }
            CheckMoldState();
        }

        private static void GPIO_BitDown(object sender, GPIOEventArgs e)
        {
            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_0)
            {
                IsEjectorsBackward = true;
            }
            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_1)
            {
                IsEjectorsForward = true;
            }
            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_2)
            {
                IsMoldOpen = true;
            }
            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_3)
            {
                IsRobotMode = true;
                // Entering robot mode outside standby applies the same model defaults as Start,
                // clears reject and alarm, and sets MoldStep to 0. The CheckMoldState below
                // therefore begins a fresh cycle from the current inputs, as InitState's
                // non-standby branch does.
                if (!IsStandby)
                {
                    switch (SelectedMoldModel)
                    {
                        case MoldModel.Model1:
                            EnableEjectorsForward = true;
                            EnableMoldClosing = true;
                            break;
                        case MoldModel.Model2:
                            EnableEjectorsForward = false;
                            EnableMoldClosing = false;
                            break;
                        case MoldModel.Model3:
                            EnableEjectorsForward = true;
                            EnableMoldClosing = true;
                            break;
                        default:
                            break;
                    }
                    EnableReject = false;
                    EnableAlarm = false;
                    MoldStep = 0;
                }
            }
            CheckMoldState();
        }
        #endregion
        #region GPIO
        /// <summary>
        /// Packs the port into one byte for the status event: the low nibble comes from the input
        /// register (bits 0 to 3) and the high nibble from the output register (bits 4 to 7). For
        /// example, input 0b10100110 and output 0b01011001 give 0b01010110. Returns 0 without a
        /// GPIO.
        /// </summary>
        private static byte ReadGPIOState()
        {
            if (GPIO == null)
            {
                return 0;
            }
            byte inputData = GPIO.ReadPortInputValue(GPIOPort.GPIO_8);
            byte outputData = GPIO.ReadPortOutputValue(GPIOPort.GPIO_8);
            return (byte)((inputData & 0b00001111) | (outputData & 0b11110000));
        }
        /// <summary>
        /// With no GPIO, reads return HIGH, which counts as inactive for inputs and disabled for
        /// outputs.
        /// </summary>
        private static GPIOBitValue ReadInput(GPIOBit gPIOBit) => GPIO?.ReadBitInputValue(GPIOPort.GPIO_8, gPIOBit) ?? GPIOBitValue.HIGH;
        private static GPIOBitValue ReadOutput(GPIOBit gPIOBit) => GPIO?.ReadBitOutputValue(GPIOPort.GPIO_8, gPIOBit) ?? GPIOBitValue.HIGH;
        /// <summary>
        /// Writes are dropped when GPIO is null, which lets Stop and the Enable setters run before
        /// Start or after Stop without touching a port.
        /// </summary>
        private static void WriteOutput(GPIOBit gPIOBit, GPIOBitValue gPIOBitValue) => GPIO?.WriteBitValue(GPIOPort.GPIO_8, gPIOBit, gPIOBitValue);
        /// <summary>
        /// Without a GPIO the null-conditional comparison is false, so no bit counts as an output
        /// and SendToggleStatusData writes nothing.
        /// </summary>
        private static bool IsOutput(GPIOBit gPIOBit) => GPIO?.ReadBitState(GPIOPort.GPIO_8, gPIOBit) == GPIOBitState.Output;
        #endregion
        #region Stop
        /// <summary>
        /// Outputs go HIGH (disabled) while the port is still open, then the handlers are detached
        /// before Dispose. A second Stop writes nothing because GPIO is already null. Counters and
        /// MoldStep are kept until the next Start.
        /// </summary>
        public static void Stop()
        {
            EnableEjectorsForward = false;
            EnableMoldClosing = false;
            EnableReject = false;
            EnableAlarm = false;
            EnableIRLed = false;
            if (GPIO != null)
            {
                GPIO.BitDown -= GPIO_BitDown;
                GPIO.BitUp -= GPIO_BitUp;
                GPIO.Dispose();
                GPIO = null;
            }
        }
        #endregion
        #region IO
        /// <summary>
        /// Routes a vision result by role number. If MoldRoleNumber and PartRoleNumber are equal,
        /// the message is stored in both. A role matching neither stores nothing but still runs
        /// CheckMoldState, which publishes status. The step machine only reads the result for its
        /// current wait step (3 or 6).
        /// </summary>
        public static void SendData(int roleNumber, string message)
        {
            if (roleNumber == MoldRoleNumber)
            {
                MoldRoleResult = message;
            }
            if (roleNumber == PartRoleNumber)
            {
                PartRoleResult = message;
            }

            CheckMoldState();
        }

        public static void SetBusy() {  }
        /// <summary>
        /// Because of async void with Task.Run, the caller returns at once and the event fires on a
        /// thread-pool thread. Property values are read when the task runs, not when it is queued,
        /// so a snapshot can already reflect later steps.
        /// </summary>
        async private static void MoldStatusAction()
        {
            await Task.Run(() =>
            {
                DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.MoldStatus)
                {
                    RobotMode = IsRobotMode,
                    Standby = IsStandby,
                    MaintenanceMode = IsMaintenanceMode,
                    Alarm = EnableAlarm,

                    GPIOState = ReadGPIOState(),

                    MoldStep = MoldStep,
                    PassCount = PassCount,
                    RejectCount = RejectCount,

                    Reject = EnableReject
                });
            });
        }
        /// <summary>
        /// Publishes a status snapshot without touching the step machine.
        /// </summary>
        public static void SetReady()
        {
            MoldStatusAction();
        }
        #endregion
        #region Process
        /// <summary>
        /// Publishes status first, then runs the model's step machine. The step machines call back
        /// into this method after each transition, so one event can cascade through several steps
        /// in nested calls, each publishing its own status. Standby and maintenance stop after
        /// publishing, and a model outside the three cases only publishes.
        /// </summary>
        private static void CheckMoldState()
        {
            MoldStatusAction();
            if (IsStandby || IsMaintenanceMode)
            {
                return;
            }
            switch (SelectedMoldModel)
            {
                case MoldModel.Model1:
                    MoldModel1();
                    break;
                case MoldModel.Model2:
                    MoldModel2();
                    break;
                case MoldModel.Model3:
                    MoldModel3();
                    break;
            }
        }
        /// <summary>
        /// Model1 cycle: wait for the mould to open and the ejectors to be back, then in robot mode
        /// disable closing and ejectors and request the mould check. An ok verdict re-enables them,
        /// after which the mould must close and open again before the part check is requested. The
        /// part verdict updates the counters and reject pin and re-enables closing and ejectors.
        /// The ejectors must then leave back and reach forward before the step returns to 0.
        /// Outside robot mode the steps still advance and count but drive no pins.
        /// </summary>
        private static void MoldModel1()
        {
            // Step 0 moves to 1 at once, so after step 8 resets to 0 the nested call immediately
            // re-arms the cycle.
            if (MoldStep == 0)
            {
                MoldStep = 1;
                CheckMoldState();
            }

            if (MoldStep == 1 && IsMoldOpen)
            {
                MoldStep = 2;
                CheckMoldState();
            }

            // Outputs are dropped before the Compare event is raised, so handlers already see
            // mould closing and ejectors forward disabled in robot mode.
            if (MoldStep == 2 && IsEjectorsBackward)
            {
                if (IsRobotMode)
                {
                    EnableReject = false;
                    EnableAlarm = false;
                    EnableMoldClosing = false;
                    EnableEjectorsForward = false;
                }
                // Clearing the result before the request means only a verdict delivered through
                // SendData after this point can pass step 3.
                MoldRoleResult = "";
                MoldStep = 3;
                DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Compare)
                {
                    RoleNumber = MoldRoleNumber
                });
                CheckMoldState();
            }

            // A verdict containing "ok" in any letter case passes. Anything else sets the alarm in
            // robot mode and sends a message, but stays on step 3 and clears the result, so the
            // machine waits for another SendData for the mould role.
            if (MoldStep == 3 && !MoldRoleResult.IsEmpty())
            {
                if (MoldRoleResult.ToLower().Contains("ok"))
                {
                    if (IsRobotMode)
                    {
                        EnableEjectorsForward = true;
                        EnableMoldClosing = true;
                    }
                    MoldStep = 4;
                }
                else
                {
                    if (IsRobotMode)
                    {
                        EnableAlarm = true;
                    }
                    DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Message)
                    {
                        Message = "Check the mold".T()
                    });
                }
                MoldRoleResult = "";
                CheckMoldState();
            }

            // Step 4 waits for the mould-open input to go inactive, that is, for the mould to
            // close after the ok verdict.
            if (MoldStep == 4 && !IsMoldOpen)
            {
                if (IsRobotMode)
                {
                    EnableEjectorsForward = false;
                }
                MoldStep = 5;
                CheckMoldState();
            }

            // The second opening of the mould raises the part check with PartRoleNumber.
            if (MoldStep == 5 && IsMoldOpen)
            {
                if (IsRobotMode)
                {
                    EnableEjectorsForward = false;
                }
                PartRoleResult = "";
                MoldStep = 6;
                DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Compare)
                {
                    RoleNumber = PartRoleNumber
                });
                CheckMoldState();
            }

            // Each part verdict counts once; for example, verdicts ok, NG, ok give PassCount 2 and
            // RejectCount 1. The reject pin follows the latest verdict and stays that way into the
            // next cycle until step 2 or a new verdict changes it.
            if (MoldStep == 6 && !PartRoleResult.IsEmpty())
            {
                if (PartRoleResult.ToLower().Contains("ok"))
                {
                    PassCount++;
                    if (IsRobotMode)
                    {
                        EnableReject = false;
                    }
                }
                else
                {
                    RejectCount++;
                    if (IsRobotMode)
                    {
                        EnableReject = true;
                    }
                    DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Message)
                    {
                        Message = "Part rejected".T()
                    });
                }
                if (IsRobotMode)
                {
                    EnableMoldClosing = true;
                    EnableEjectorsForward = true;
                }
                PartRoleResult = "";
                MoldStep = 7;
                CheckMoldState();
            }

            // Steps 7 and 8 wait for the ejectors to leave the back position and then report
            // forward before the cycle closes.
            if (MoldStep == 7 && !IsEjectorsBackward)
            {
                MoldStep = 8;
                CheckMoldState();
            }

            if (MoldStep == 8 && IsEjectorsForward)
            {
                MoldStep = 0;
                CheckMoldState();
            }
        }

        /// <summary>
        /// Model2 follows the same steps, pins and events as Model1. It differs only in Start,
        /// InitState and robot-mode entry, which leave ejectors forward and mould closing disabled
        /// instead of enabled.
        /// </summary>
        private static void MoldModel2()
        {
            if (MoldStep == 0)
            {
                MoldStep = 1;
                CheckMoldState();
            }

            if (MoldStep == 1 && IsMoldOpen)
            {
                MoldStep = 2;
                CheckMoldState();
            }

            if (MoldStep == 2 && IsEjectorsBackward)
            {
                if (IsRobotMode)
                {
                    EnableReject = false;
                    EnableAlarm = false;
                    EnableMoldClosing = false;
                    EnableEjectorsForward = false;
                }
                MoldRoleResult = "";
                MoldStep = 3;
                DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Compare)
                {
                    RoleNumber = MoldRoleNumber
                });
                CheckMoldState();
            }

            if (MoldStep == 3 && !MoldRoleResult.IsEmpty())
            {
                if (MoldRoleResult.ToLower().Contains("ok"))
                {
                    if (IsRobotMode)
                    {
                        EnableEjectorsForward = true;
                        EnableMoldClosing = true;
                    }
                    MoldStep = 4;
                }
                else
                {
                    if (IsRobotMode)
                    {
                        EnableAlarm = true;
                    }
                    DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Message)
                    {
                        Message = "Check the mold".T()
                    });
                }
                MoldRoleResult = "";
                CheckMoldState();
            }

            if (MoldStep == 4 && !IsMoldOpen)
            {
                if (IsRobotMode)
                {
                    EnableEjectorsForward = false;
                }
                MoldStep = 5;
                CheckMoldState();
            }

            if (MoldStep == 5 && IsMoldOpen)
            {
                if (IsRobotMode)
                {
                    EnableEjectorsForward = false;
                }
                PartRoleResult = "";
                MoldStep = 6;
                DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Compare)
                {
                    RoleNumber = PartRoleNumber
                });
                CheckMoldState();
            }

            // Counting and reject handling are the same as in Model1 step 6.
            if (MoldStep == 6 && !PartRoleResult.IsEmpty())
            {
                if (PartRoleResult.ToLower().Contains("ok"))
                {
                    PassCount++;
                    if (IsRobotMode)
                    {
                        EnableReject = false;
                    }
                }
                else
                {
                    RejectCount++;
                    if (IsRobotMode)
                    {
                        EnableReject = true;
                    }
                    DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Message)
                    {
                        Message = "Part rejected".T()
                    });
                }
                if (IsRobotMode)
                {
                    EnableMoldClosing = true;
                    EnableEjectorsForward = true;
                }
                PartRoleResult = "";
                MoldStep = 7;
                CheckMoldState();
            }

            if (MoldStep == 7 && !IsEjectorsBackward)
            {
                MoldStep = 8;
                CheckMoldState();
            }

            if (MoldStep == 8 && IsEjectorsForward)
            {
                MoldStep = 0;
                CheckMoldState();
            }
        }

        /// <summary>
        /// Model3 tracks only the ejector inputs, not mould open. Steps 1 and 2 both wait for
        /// ejectors back, so one edge passes both and requests the mould check while enabling
        /// closing and ejectors forward in robot mode. Afterwards the ejectors must leave back
        /// (re-enabling both) and return (part check), and leaving back again after the part
        /// verdict ends the cycle.
        /// </summary>
        private static void MoldModel3()
        {
            if (MoldStep == 0)
            {
                MoldStep = 1;
                CheckMoldState();
            }

            if (MoldStep == 1 && IsEjectorsBackward)
            {
                MoldStep = 2;
                CheckMoldState();
            }

            if (MoldStep == 2 && IsEjectorsBackward)
            {
                if (IsRobotMode)
                {
                    EnableReject = false;
                    EnableAlarm = false;
                    EnableMoldClosing = true;
                    EnableEjectorsForward = true;
                }
                MoldRoleResult = "";
                MoldStep = 3;
                DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Compare)
                {
                    RoleNumber = MoldRoleNumber
                });
                CheckMoldState();
            }

            // On a failed verdict the alarm stays on and the step stays 3; a later ok verdict
            // moves on without clearing it. It is cleared by a robot-mode change, InitState,
            // maintenance or Stop.
            if (MoldStep == 3 && !MoldRoleResult.IsEmpty())
            {
                if (MoldRoleResult.ToLower().Contains("ok"))
                {
                    MoldStep = 4;
                }
                else
                {
                    if (IsRobotMode)
                    {
                        EnableEjectorsForward = false;
                        EnableMoldClosing = false;
                        EnableAlarm = true;
                    }
                    DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Message)
                    {
                        Message = "Check the mold".T()
                    });
                }
                MoldRoleResult = "";
                CheckMoldState();
            }

            if (MoldStep == 4 && !IsEjectorsBackward)
            {
                if (IsRobotMode)
                {
                    EnableEjectorsForward = true;
                    EnableMoldClosing = true;
                }
                MoldStep = 5;
                CheckMoldState();
            }

            if (MoldStep == 5 && IsEjectorsBackward)
            {
                PartRoleResult = "";
                MoldStep = 6;
                DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Compare)
                {
                    RoleNumber = PartRoleNumber
                });
                CheckMoldState();
            }

            // A pass leaves the reject pin untouched, so after a reject it stays set until step 2
            // of the next cycle clears it in robot mode.
            if (MoldStep == 6 && !PartRoleResult.IsEmpty())
            {
                if (PartRoleResult.ToLower().Contains("ok"))
                {
                    PassCount++;
                }
                else
                {
                    RejectCount++;
                    if (IsRobotMode)
                    {
                        EnableReject = true;
                    }
                    DoAction(new MoldOverGPIOEventArgs(MoldOverGPIOEventType.Message)
                    {
                        Message = "Part rejected".T()
                    });
                }
                PartRoleResult = "";
                MoldStep = 7;
                CheckMoldState();
            }

            // Unlike Model1 and Model2, there is no wait for ejectors forward; step 7 returns
            // straight to 0, which the nested call turns into 1.
            if (MoldStep == 7 && !IsEjectorsBackward)
            {
                MoldStep = 0;
                CheckMoldState();
            }
        }
        #endregion
        #region Settings
        /// <summary>
        /// Only bits configured as outputs can be toggled. The value written is the opposite of the
        /// current one (HIGH becomes LOW, LOW becomes HIGH), and input bits are ignored. The int index
        /// is cast straight to GPIOBit.
        /// </summary>
        internal static void SendToggleStatusData(int bitIndex, bool isCurrentStatusOn)
        {
            // Only bits that IsOutput reports as outputs are written, which excludes 0 to 3 after
            // Start. isCurrentStatusOn true writes LOW (active) and false writes HIGH, and a
            // status event follows each write.
            GPIOBit bit = (GPIOBit)bitIndex;
            if (IsOutput(bit))
            {
                WriteOutput(bit, isCurrentStatusOn ? GPIOBitValue.LOW : GPIOBitValue.HIGH);
                MoldStatusAction();
            }
        }

        internal static void SendStandbyModeData(bool standbyMode)
        {
            // The flag is persisted as 1 or 0 so the next Start restores it.
            IsStandby = standbyMode;
            AppSettingsHelper.Set(SettingOption.Standby, IsStandby ? 1 : 0);
            // InitState sets the pins for the new mode before CheckMoldState, so leaving standby
            // restarts the cycle at step 0 with the model defaults.
            InitState();
            CheckMoldState();
        }

        /// <summary>
        /// Standby only enables mould closing and ejectors forward and returns, leaving reject,
        /// alarm and MoldStep untouched. Otherwise the model defaults apply as in Start and
        /// robot-mode entry, with reject and alarm cleared and MoldStep back to 0.
        /// </summary>
        internal static void InitState()
        {
            if (IsStandby)
            {
                EnableMoldClosing = true;
                EnableEjectorsForward = true;
                return;
            }
            switch (SelectedMoldModel)
            {
                case MoldModel.Model1:
                    EnableEjectorsForward = true;
                    EnableMoldClosing = true;
                    break;
                case MoldModel.Model2:
                    EnableEjectorsForward = false;
                    EnableMoldClosing = false;
                    break;
                case MoldModel.Model3:
                    EnableEjectorsForward = true;
                    EnableMoldClosing = true;
                    break;
                default:
                    break;
            }
            EnableReject = false;
            EnableAlarm = false;
            MoldStep = 0;
        }

        internal static void SendMaintenanceModeData(bool maintenanceMode)
        {
            // Entering maintenance clears the alarm, lights the IR LED and enables mould closing
            // and ejectors forward; CheckMoldState then only publishes status, because maintenance
            // blocks the step machine. Leaving it turns the LED and alarm off and resumes the step
            // machine from the unchanged MoldStep.
            IsMaintenanceMode = maintenanceMode;
            if (IsMaintenanceMode)
            {
                EnableAlarm = false;
                EnableIRLed = true;

                EnableMoldClosing = true;
                EnableEjectorsForward = true;
            }
            else
            {
                EnableIRLed = false;
                EnableAlarm = false;
            }
            CheckMoldState();
        }

        internal static void SendIRLedData(bool enable)
        {
            // The LED goes to bit 6 or 7 as IRLedGPIOBit names, and any other value writes
            // nothing. CheckMoldState then also runs the step machine when not in standby or
            // maintenance.
            EnableIRLed = enable;
            CheckMoldState();
        }
        #endregion
    }
}
