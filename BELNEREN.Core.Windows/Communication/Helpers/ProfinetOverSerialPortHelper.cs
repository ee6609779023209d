/*
 * Runs a byte-frame exchange with a PLC over one shared serial port, with one shared
 * ProfinetOverSerialData holding both inputs and outputs. Start builds the port from stored
 * settings and creates that data object. Port_DataReceived copies each accepted incoming frame
 * into the inputs and raises DataReceived. The Set* methods change one output field and, unless
 * send is false, write the whole output array. Start must run first: until ProfiNetData exists,
 * every Set* call returns without effect.
 */
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Windows.Communication.Enums;
using BELNEREN.Core.Windows.Communication.Events;
using BELNEREN.Core.Windows.Communication.Models;
using BELNEREN.Core.Windows.Enums;
using BELNEREN.Core.Windows.Extensions;
using BELNEREN.Core.Windows.Helpers;
using System;
using System.IO.Ports;
using System.Linq;

namespace BELNEREN.Core.Windows.Communication.Helpers
{
    /// <summary>
    /// Profinet Over Serial Port Communication Protocol
    /// 
    /// <para>Input bytes from PLC</para>
    /// 
    /// 1 Control
    ///
    /// 2 Program number
    ///
    /// <para>Output bytes to PLC</para>
    /// 
    /// 1 Status
    /// B : Busy
    /// R : Ready
    ///
    /// 2 Error
    /// 0 : No error
    ///
    /// 3 Program number
    ///
    /// 4 Comparison result
    /// N : NG
    /// O : OK
    ///
    /// 5 : Shapes States
    /// </summary>
    public static class ProfinetOverSerialPortHelper
    {
        /// <summary>
        /// Codes written to the Error output byte through SetError.
        /// </summary>
        public const byte ERROR_NON = 0;
        public const byte ERROR_BUSY = 1;
        public const byte ERROR_DATA_EXCEED_INPUTS = 3;
        public const byte ERROR_INVALID_PROGRAM = 7;
        public const byte ERROR_INVALID_ROLE = 15;

        /// <summary>
        /// Both fields are replaced on each Start; Set* and SendData always act on the current
        /// instances.
        /// </summary>
        private static SerialPort port;
        private static ProfinetOverSerialData ProfiNetData;

        public static event EventHandler<ProfiNetOverSerialEventArgs> DataReceived;

        /// <summary>
        /// When new file loaded, we need to send Ready comamnd
        /// </summary>
        public static bool FileChanged { get; internal set; }

        /// <summary>
        /// Returns true only once Open succeeds. Failures while reading settings, building the port
        /// or opening it are logged and return false. shapesBytesCount goes to the new
        /// ProfinetOverSerialData, whose Inputs.Count later decides which frames are accepted.
        /// </summary>
        public static bool Start(int shapesBytesCount)
        {
            try
            {
                // The handler is unhooked before Dispose so the replaced port can no longer call
                // Port_DataReceived.
                if (port != null)
                {
                    port.DataReceived -= Port_DataReceived;
                    port.Dispose();
                    port = null;
                }

                // Defaults serialized to JSON are passed as the fallback, and a null
                // deserialization result is also replaced by defaults.
                var settingsString = AppSettingsHelper.Get(SettingOption.SerialPortSettings, new SerialPortSettings().ToJson());
                var settings = settingsString.FromJson<SerialPortSettings>() ?? new SerialPortSettings();

                port = new SerialPort(
                    settings.PortName,
                    settings.BaudRate,
                    settings.Parity,
                    settings.DataBits,
                    settings.StopBits);

                if (port != null)
                    port.DataReceived += Port_DataReceived;

                // Created before Open, so ProfiNetData exists even when opening fails; Set* then
                // still update fields, while SendData's write throws and returns false.
                ProfiNetData = new ProfinetOverSerialData(shapesBytesCount);

                try
                {
                    // This inner catch covers open failures such as a busy or absent port; both
                    // catch blocks return false.
                    port.Open();
                    DebugLogHelper.LogInfo("Profinet Started");
                }
                catch (Exception ex)
                {
                    DebugLogHelper.LogException(ex);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                DebugLogHelper.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Only closes the port; the instance, its handler and ProfiNetData stay, so Set* calls
        /// still update fields after Stop.
        /// </summary>
        public static void Stop()
        {
            try
            {
                if (port != null && port.IsOpen)
                {
                    port.Close();
                }
            }
            catch (Exception ex)
            {
                DebugLogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Raised on a SerialPort worker thread. All pending bytes are treated as one frame. An
        /// empty or all-zero frame is ignored. A frame of the wrong length sends
        /// ERROR_DATA_EXCEED_INPUTS. Any other frame fills the inputs and is raised to subscribers.
        /// </summary>
        private static void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // This local shadows the static field, so bytes come from whichever port raised
                // the event.
                var port = (SerialPort)sender;
                if (port != null)
                {
                    byte[] data = new byte[port.BytesToRead];
                    port.Read(data, 0, data.Length);
                    // The returned string is dropped, so bytes that arrived after BytesToRead was
                    // sampled are discarded.
                    port.ReadExisting();

                    // The byte sum is an int, zero only when every byte is 0: 00 00 returns here,
                    // 00 01 continues.
                    var total = data.Sum(x => x);
                    DebugLogHelper.LogInfo("Data Received: " + string.Join(" ", data.Select(y => y.ToString("x2"))));

                    if (total == 0)
                        return;

                    // Example: if Inputs holds two bytes, frame 01 02 03 sets the error and sends
                    // the outputs; nothing is raised.
                    if (data.Length != ProfiNetData.Inputs.Count)
                        SetError(ERROR_DATA_EXCEED_INPUTS);
                    else
                    {
                        // The values are sorted ascending, so with frame 05 0A, data[0]=05 goes to
                        // Control and data[1]=0A to Program.
                        var enums = ((ProfiNetInputBytes[])Enum.GetValues(typeof(ProfiNetInputBytes))).OrderBy(x => x).ToArray();
                        for (int i = 0; i < enums.Length; i++)
                        {
                            ProfiNetData.SetValue(enums[i], data[i]);
                        }

                        // Subscribers receive Clone()'s result instead of the shared ProfiNetData
                        // object.
                        DataReceived?.Invoke(sender, new ProfiNetOverSerialEventArgs(ProfiNetData.Clone()));
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Writes the whole Outputs collection in one write and logs it as hex. Returns false for
        /// null data or when the write throws, for example on an unopened or closed port.
        /// </summary>
        private static bool SendData(ProfinetOverSerialData data)
        {
            if (data == null)
                return false;

            try
            {
                byte[] msg = data.Outputs.ToArray();

                port.Write(msg, 0, msg.Length);
                DebugLogHelper.LogInfo("Data Sent: " + string.Join(" ", msg.Select(y => y.ToString("x2"))));

                return true;
            }
            catch (Exception ex)
            {
                DebugLogHelper.LogException(ex);
            }

            return false;
        }

        public static bool SendData()
        {
            return SendData(ProfiNetData);
        }

        /// <summary>
        /// Status becomes ASCII 'B' (0x42). Passing send=false lets several field changes go out in
        /// one later SendData.
        /// </summary>
        public static void SetBusy(bool send = true)
        {
            if (ProfiNetData == null)
                return;

            ProfiNetData.SetValue(ProfiNetOutputBytes.Status, Convert.ToByte('B'));

            if (send)
                SendData();
        }

        /// <summary>
        /// When FileChanged is set, it clears the flag and re-raises the shared data to subscribers
        /// with a null sender, then returns. Status stays unchanged and nothing is written, so a
        /// further SetReady call is needed to report 'R' (0x52).
        /// </summary>
        public static void SetReady(bool send = true)
        {
            if (ProfiNetData == null)
                return;

            if (FileChanged)
            {
                FileChanged = false;
                DataReceived?.Invoke(null, new ProfiNetOverSerialEventArgs(ProfiNetData));
                return;
            }

            ProfiNetData.SetValue(ProfiNetOutputBytes.Status, Convert.ToByte('R'));

            if (send)
                SendData();
        }

        /// <summary>
        /// The comparison byte becomes 'N' (0x4E).
        /// </summary>
        public static void SetErrorComparison(bool send = true)
        {
            if (ProfiNetData == null)
                return;

            ProfiNetData.SetValue(ProfiNetOutputBytes.ComparisonResult, Convert.ToByte('N'));

            if (send)
                SendData();
        }

        /// <summary>
        /// The comparison byte becomes 'O' (0x4F).
        /// </summary>
        public static void SetOkComparison(bool send = true)
        {
            if (ProfiNetData == null)
                return;

            ProfiNetData.SetValue(ProfiNetOutputBytes.ComparisonResult, Convert.ToByte('O'));

            if (send)
                SendData();
        }

        /// <summary>
        /// Writes value unchanged; the ERROR_* constants above are the codes defined here.
        /// </summary>
        public static void SetError(byte value, bool send = true)
        {
            if (ProfiNetData == null)
                return;

            ProfiNetData.SetValue(ProfiNetOutputBytes.Error, value);

            if (send)
                SendData();
        }

        public static void SetProgram(byte value, bool send = true)
        {
            if (ProfiNetData == null)
                return;

            ProfiNetData.SetValue(ProfiNetOutputBytes.Program, value);

            if (send)
                SendData();
        }

        /// <summary>
        /// Unlike the byte setters, it passes a bit offset and a bool, so one call changes one
        /// shape's state.
        /// </summary>
        public static void SetShapeState(int shapeBitOffset, bool value, bool send = true)
        {
            if (ProfiNetData == null)
                return;

            ProfiNetData.SetValue(ProfiNetOutputBytes.ShapesStartByte, shapeBitOffset, value);

            if (send)
                SendData();
        }
    }
}
