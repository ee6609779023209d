/*
 * Turns a falling input on GPIO port 8 into a capture request. Start opens the port once, makes
 * bits 1–4 outputs and bit 0 an input, and subscribes to the port's BitDown event. A BitDown on
 * bit 0 marks the helper busy and raises CaptureEvent on a thread-pool task. Later edges are
 * ignored until a caller invokes SetReady, which clears the flag and drives bits 1–4 low. Stop
 * resets that state and releases the port.
 */
using BELNEREN.Core.Helpers;
using System;
using System.Threading.Tasks;
using GPIOWrapper;

namespace BELNEREN.Communication.Helpers
{
    public static class CaptureHelper
    {
        static bool bsy;
        public static bool IsBusy {
            get => bsy;
            private set => bsy = value;
        }
        public static event EventHandler CaptureEvent;
        /// <summary>
        /// IsBusy is set before the task is queued, so a second BitDown that arrives before
        /// subscribers run is dropped by Gpio_BitDown. The caller returns at the await without
        /// waiting for the handlers.
        /// </summary>
        static async void OnCapture() {
            IsBusy = true;
            await Task.Run(() => {
                CaptureEvent?.Invoke(null, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Re-arms triggering for the next bit-0 edge. Before Start, or after Stop, only the flag
        /// changes, because SetLights skips a null port.
        /// </summary>
        public static void SetReady() {
            IsBusy = false;
            SetLights(false);
        }
        public static void SetBusy() {
            IsBusy = true;
        }

        static GPIO gpio;
        /// <summary>
        /// Repeated calls skip configuration and only call SetReady. On any exception the partly
        /// configured port is disposed and cleared, so the next Start builds it from scratch, and
        /// false is returned.
        /// </summary>
        public static bool Start() {
            try {
                if (gpio is null) {
                    gpio = new GPIO();

                    gpio.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_1, GPIOBitState.Output);
                    gpio.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_2, GPIOBitState.Output);
                    gpio.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_3, GPIOBitState.Output);
                    gpio.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_4, GPIOBitState.Output);
                    gpio.WriteBitState(GPIOPort.GPIO_8, GPIOBit.Bit_0, GPIOBitState.Input);

                    gpio.WriteBitValue(GPIOPort.GPIO_8, GPIOBit.Bit_0, GPIOBitValue.HIGH);
                    gpio.BitDown += Gpio_BitDown;
                }

                SetReady();
            } catch (Exception ex) {
                DebugLogHelper.LogException(ex);
                gpio?.Dispose();
                gpio = null;
                return false;
            }

            DebugLogHelper.LogDebug("Communication started.");
            return true;
        }

        /// <summary>
        /// The busy check comes first, so edges on any bit are ignored until SetReady. Only port 8
        /// bit 0 starts a capture.
        /// </summary>
        private static void Gpio_BitDown(object sender, GPIOEventArgs e) {
            if (IsBusy) {
                return;
            }

            if (e.Port == GPIOPort.GPIO_8 && e.Bit == GPIOBit.Bit_0) {
                OnCapture();
            }
        }

        /// <summary>
        /// SetReady runs while the port is still open, so bits 1–4 are driven low before disposal.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        public static void Stop() {
            try {
                SetReady();

                if (gpio != null) {
                    gpio.BitDown -= Gpio_BitDown;
                    gpio.Dispose();
                    gpio = null;
                }
            } catch (Exception ex) {
                DebugLogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// All four output bits get the same value, HIGH for true and LOW for false. The method
        /// does nothing when no port is open.
        /// </summary>
        public static void SetLights(bool isOn = false) {
            try {
                if (gpio != null) {
                    var gpioBitValue = isOn ? GPIOBitValue.HIGH : GPIOBitValue.LOW;
                    gpio.WriteBitValue(GPIOPort.GPIO_8, GPIOBit.Bit_1, gpioBitValue);
                    gpio.WriteBitValue(GPIOPort.GPIO_8, GPIOBit.Bit_2, gpioBitValue);
                    gpio.WriteBitValue(GPIOPort.GPIO_8, GPIOBit.Bit_3, gpioBitValue);
                    gpio.WriteBitValue(GPIOPort.GPIO_8, GPIOBit.Bit_4, gpioBitValue);
                }
            } catch (Exception ex) {
                DebugLogHelper.LogException(ex);
            }
        }
    }
}
