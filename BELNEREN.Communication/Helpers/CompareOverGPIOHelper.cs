/*
 * Runs a compare handshake over GPIO port 8, with every bit role and polarity read from
 * CommunicationManager.Settings.CompareOverGPIOSettings. Start makes each of bits 0–7 an input or
 * output as configured, drives the OK, error and busy outputs inactive, and subscribes to both
 * edge events. ActiveInputBit picks which edge counts: BitUp when true, BitDown when false. An
 * accepted edge clears the result outputs and raises DataReceived with the role number mapped from
 * the changed bit. Callers answer through SetBusy, SetReady and SendData(int, string). Each output
 * writer honours its own polarity flag and skips unconfigured bits.
 */
using BELNEREN.Communication.Enums;
using BELNEREN.Communication.Events;
using BELNEREN.Core.Helpers;
using GPIOWrapper;
using System;

namespace BELNEREN.Communication.Helpers
{
    public static class CompareOverGPIOHelper
    {
        static GPIO GPIO;

        public static event EventHandler<CompareOverGPIOEventArgs> DataReceived;

        public static bool FileChanged { get; internal set; }

        /// <summary>
        /// The result comes from GPIO.IsOpen, checked after configuration and subscription.
        /// </summary>
        public static bool Start() {
            GPIO = new GPIO();
            // Casting i to GPIOBit treats the enum's numeric values as bit positions 0–7.
            for (int i = 0; i < 8; i++) {
                if (CommunicationManager.Settings.CompareOverGPIOSettings.IsBitInput(i)) {
                    GPIO.WriteBitState(GPIOPort.GPIO_8, (GPIOBit)i, GPIOBitState.Input);
                } else {
                    GPIO.WriteBitState(GPIOPort.GPIO_8, (GPIOBit)i, GPIOBitState.Output);
                }
            }
            SetOkBit(false);
            SetErrorBit(false);
            SetBusyBit(false);
            GPIO.BitDown += GPIO_BitDown;
            GPIO.BitUp += GPIO_BitUp;
            if (GPIO is null || !GPIO.IsOpen) {
                return false;
            }

            DebugLogHelper.LogDebug("GPIO started.");
            return true;
        }

        private static void GPIO_BitUp(object sender, GPIOEventArgs e) {
            if (CommunicationManager.Settings.CompareOverGPIOSettings.ActiveInputBit) {
                OnDataReceived(e);
            }
        }

        private static void GPIO_BitDown(object sender, GPIOEventArgs e) {
            if (!CommunicationManager.Settings.CompareOverGPIOSettings.ActiveInputBit) {
                OnDataReceived(e);
            }
        }

        /// <summary>
        /// OK and error are cleared before the event, so the previous result is not shown during a
        /// new compare. Busy is left unchanged. The role number is looked up from the index of the
        /// bit that changed. The event is raised synchronously inside the GPIO callback, with a
        /// null sender.
        /// </summary>
        private static void OnDataReceived(GPIOEventArgs e) {
            SetOkBit(false);
            SetErrorBit(false);
            var roleNumber = CommunicationManager.Settings.CompareOverGPIOSettings.GetRoleNumber((int)e.Bit);
            DataReceived?.Invoke(null, new CompareOverGPIOEventArgs(CompareOverGPIOEventType.Compare) {
                RoleNumber = roleNumber
            });
        }

        /// <summary>
        /// Outputs are driven inactive before unsubscribing and disposing. Once GPIO is null,
        /// further calls do nothing.
        /// </summary>
        public static void Stop() {
            if (GPIO != null) {
                SetOkBit(false);
                SetErrorBit(false);
                SetBusyBit(false);
                GPIO.BitDown -= GPIO_BitDown;
                GPIO.BitUp -= GPIO_BitUp;
                GPIO.Dispose();
                GPIO = null;
            }
        }

        public static void SetBusy(bool send = true) {
            SetBusyBit(true);
        }
        public static void SetReady(bool send = true) {
            SetBusyBit(false);
        }

        /// <summary>
        /// The match is case-insensitive through ToLower, so "OK" and "Error" also count. Any other
        /// text leaves both outputs as they were cleared when the request arrived.
        /// </summary>
        public static void SendData(int roleNumber, string result) {
            if (result.ToLower() == "ok") {
                SetOkBit(true);
            }

            if (result.ToLower() == "error") {
                SetErrorBit(true);
            }
        }

        /// <summary>
        /// Inactive polarity inverts the level: with ActiveOkBit false, v true writes LOW and v
        /// false writes HIGH. When IsOkBitSet is false, or the port is null, nothing is written.
        /// </summary>
        private static void SetOkBit(bool v) {
            if (CommunicationManager.Settings.CompareOverGPIOSettings.IsOkBitSet) {
                if (CommunicationManager.Settings.CompareOverGPIOSettings.ActiveOkBit) {
                    GPIO?.WriteBitValue(GPIOPort.GPIO_8, (GPIOBit)CommunicationManager.Settings.CompareOverGPIOSettings.OkBit, v ? GPIOBitValue.HIGH : GPIOBitValue.LOW);
                } else {
                    GPIO?.WriteBitValue(GPIOPort.GPIO_8, (GPIOBit)CommunicationManager.Settings.CompareOverGPIOSettings.OkBit, v ? GPIOBitValue.LOW : GPIOBitValue.HIGH);
                }
            }
        }

        /// <summary>
        /// Same polarity rule as SetOkBit, using the error bit and ActiveErrorBit.
        /// </summary>
        private static void SetErrorBit(bool v) {
            if (CommunicationManager.Settings.CompareOverGPIOSettings.IsErrorBitSet) {
                if (CommunicationManager.Settings.CompareOverGPIOSettings.ActiveErrorBit) {
                    GPIO?.WriteBitValue(GPIOPort.GPIO_8, (GPIOBit)CommunicationManager.Settings.CompareOverGPIOSettings.ErrorBit, v ? GPIOBitValue.HIGH : GPIOBitValue.LOW);
                } else {
                    GPIO?.WriteBitValue(GPIOPort.GPIO_8, (GPIOBit)CommunicationManager.Settings.CompareOverGPIOSettings.ErrorBit, v ? GPIOBitValue.LOW : GPIOBitValue.HIGH);
                }
            }
        }

        /// <summary>
        /// Same polarity rule, using the busy bit and ActiveBusyBit. SetBusy and SetReady reach the
        /// pin only through this method.
        /// </summary>
        private static void SetBusyBit(bool v) {
            if (CommunicationManager.Settings.CompareOverGPIOSettings.IsBusyBitSet) {
                if (CommunicationManager.Settings.CompareOverGPIOSettings.ActiveBusyBit) {
                    GPIO?.WriteBitValue(GPIOPort.GPIO_8, (GPIOBit)CommunicationManager.Settings.CompareOverGPIOSettings.BusyBit, v ? GPIOBitValue.HIGH : GPIOBitValue.LOW);
                } else {
                    GPIO?.WriteBitValue(GPIOPort.GPIO_8, (GPIOBit)CommunicationManager.Settings.CompareOverGPIOSettings.BusyBit, v ? GPIOBitValue.LOW : GPIOBitValue.HIGH);
                }
            }
        }

        public static void SendData(string v)
        {
            
        }
    }
}
