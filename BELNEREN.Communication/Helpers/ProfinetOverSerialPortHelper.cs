/*
 * Runs a Profinet exchange over one serial port using static shared state. Start opens the port
 * and creates the ProfiNetData frame. Port_DataReceived copies each incoming frame into the input
 * fields and raises DataReceived. The Set* methods write output fields and by default send the
 * whole output block back. Start must run first: every setter returns silently while ProfiNetData
 * is null, and sending needs an open port.
 */
using BELNEREN.Communication.Enums;
using BELNEREN.Communication.Events;
using BELNEREN.Communication.Models;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using System;
using System.IO.Ports;
using System.Linq;

namespace BELNEREN.Communication.Helpers
{
    public static class ProfinetOverSerialPortHelper
    {
        /// <summary>
        /// Codes for the Error output byte; inside this class only ERROR_DATA_EXCEED_INPUTS is set,
        /// on a wrong-length frame.
        /// </summary>
        public const byte ERROR_NON = 0;
        public const byte ERROR_BUSY = 1;
        public const byte ERROR_DATA_EXCEED_INPUTS = 3;
        public const byte ERROR_INVALID_PROGRAM = 7;
        public const byte ERROR_INVALID_ROLE = 15;


        /// <summary>
        /// Raised for each valid received frame on the thread SerialPort uses for its DataReceived
        /// event, and from SetReady on the caller's thread.
        /// </summary>
        public static event EventHandler<ProfiNetOverSerialEventArgs> DataReceived;
        public static bool FileChanged { get; internal set; } = false;

        private static SerialPort port;

        /// <summary>
        /// One frame shared by receive and send: each valid frame overwrites the inputs, and
        /// outputs keep every setter's changes until sent.
        /// </summary>
        private static ProfinetOverSerialData ProfiNetData;
        public static bool Start( int shapesBytesCount)
        {
            try
            {
                // Unhooks and disposes any earlier port, so a restart leaves neither two handlers
                // nor a held port.
                if (port != null)
                {
                    port.DataReceived -= Port_DataReceived;
                    port.Dispose();
                    port = null;
                }
                
                // If the parsed settings come back null, a default SerialPortSettings is used.
                var serialPortSettings = AppSettingsHelper.Get(SettingOption.SerialPortSettings, new SerialPortSettings().ToJson()).FromJson<SerialPortSettings>() ?? new SerialPortSettings();
                port = new SerialPort(serialPortSettings.PortName,
                    serialPortSettings.BaudRate,
                    serialPortSettings.Parity,
                    serialPortSettings.DataBits,
                    serialPortSettings.StopBits
                    );
                if (port != null)
                {
                    port.DataReceived += Port_DataReceived;
                }

                // Created before Open, so setters still work if opening fails; their sends then
                // throw on the closed port, are logged and return false.
                ProfiNetData = new(shapesBytesCount);
                try
                {
                    port.Open();
                    DebugLogHelper.LogInfo("Profinet Started");
                }
                catch (Exception e)
                {
                    DebugLogHelper.LogException(e);
                    return false;
                }
                return true;
            }
            catch (Exception er)
            {
                DebugLogHelper.LogException(er);
            }
            return false;
        }
        public static void Stop()
        {
            try
            {
                if (port != null && port.IsOpen)
                {
                    port.Close();
                }
            }
            catch (Exception e)
            {
                DebugLogHelper.LogException(e);
            }
        }

        /// <summary>
        /// Treats every byte waiting on the port as one frame. An empty or all-zero frame is
        /// ignored, and a wrong-length frame is answered with ERROR_DATA_EXCEED_INPUTS. Any other
        /// frame fills the input fields and raises DataReceived.
        /// </summary>
        private static void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (sender is SerialPort serialPort)
                {
                    var buffer = new byte[serialPort.BytesToRead];
                    serialPort.Read(buffer, 0, buffer.Length);
                    // The returned string is ignored, so anything that arrived after BytesToRead
                    // was taken is dropped instead of starting the next frame.
                    serialPort.ReadExisting();
                    int sum = buffer.Sum(x => x);
                    DebugLogHelper.LogInfo($"Data Received: {string.Join(" ", buffer.Select(y => y.ToString("x2")))}");
                    // Bytes are non-negative, so a zero sum means the buffer is empty or all zero;
                    // nothing is replied.
                    if (sum == 0)
                    {
                        return;
                    }
                    // Example: if Inputs.Count is 2, a three-byte frame sends error 3 and the
                    // inputs keep their old values.
                    if (buffer.Length != ProfiNetData.Inputs.Count)
                    {
                        SetError(ERROR_DATA_EXCEED_INPUTS);
                        return;
                    }

                    // With values 0 and 1, Control receives buffer[0] and Program buffer[1].
                    var indexes = typeof(ProfiNetInputBytes).GetEnumValues().Cast<int>().OrderBy(x => x).ToArray();
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        ProfiNetData.SetValue((ProfiNetInputBytes)indexes[i], buffer[i]);
                    }

                    // Handlers get the result of Clone, not the shared frame that SetReady passes.
                    DataReceived?.Invoke(sender, new ProfiNetOverSerialEventArgs(ProfiNetData.Clone()));
                }
            }
            catch (Exception er)
            {
                DebugLogHelper.LogException(er);
            }
        }
        /// <summary>
        /// Writes the whole output block in one call. A null frame returns false; a missing or
        /// closed port throws inside the try, which is logged and also returns false.
        /// </summary>
        static bool SendData(ProfinetOverSerialData? data)
        {
            if (data == null)
            {
                return false;
            }
            try
            {
                byte[] sendByteArr = data.Outputs.ToArray();
                port.Write(sendByteArr, 0, sendByteArr.Length);
                DebugLogHelper.LogInfo($"Data Sent: {string.Join(" ", sendByteArr.Select(y => y.ToString("x2")))}");
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.LogException(e);
            }
            return false;
        }
        public static bool SendData()
        {
            return SendData(ProfiNetData);
        }
        /// <summary>
        /// Writes ASCII 'B' (66) to the status byte; pass send false to batch several changes, then
        /// call SendData once.
        /// </summary>
        public static void SetBusy(bool send = true)
        {
            if (ProfiNetData == null)
            {
                return;
            }
            ProfiNetData.SetValue(ProfiNetOutputBytes.Status, Convert.ToByte('B'));
            if (send)
            {
                SendData();
            }
        }
        public static void SetReady(bool send = true)
        {
            if (ProfiNetData == null)
            {
                return;
            }
            // A pending FileChanged is cleared and reported with a null sender and the shared
            // frame; the status is left unchanged and nothing is sent.
            if (FileChanged)
            {
                FileChanged = false;
                DataReceived?.Invoke(null, new ProfiNetOverSerialEventArgs(ProfiNetData));
                return;
            }
            ProfiNetData.SetValue(ProfiNetOutputBytes.Status, Convert.ToByte('R'));
            if (send)
            {
                SendData();
            }
        }
        public static void SetErrorComparison(bool send = true)
        {
            if (ProfiNetData == null)
            {
                return;
            }
            // Writes 'N' (78) to the comparison result; SetOkComparison writes 'O' (79) to the
            // same byte.
            ProfiNetData.SetValue(ProfiNetOutputBytes.ComparisonResult, Convert.ToByte('N'));
            if (send)
            {
                SendData();
            }
        }
        public static void SetOkComparison(bool send = true)
        {
            if (ProfiNetData == null)
            {
                return;
            }
            ProfiNetData.SetValue(ProfiNetOutputBytes.ComparisonResult, Convert.ToByte('O'));
            if (send)
            {
                SendData();
            }
        }
        public static void SetError(byte value, bool send = true)
        {
            if (ProfiNetData == null)
            {
                return;
            }
            ProfiNetData.SetValue(ProfiNetOutputBytes.Error, value);
            if (send)
            {
                SendData();
            }
        }
        public static void SetProgram(byte value, bool send = true)
        {
            if (ProfiNetData == null)
            {
                return;
            }
            ProfiNetData.SetValue(ProfiNetOutputBytes.Program, value);
            if (send)
            {
                SendData();
            }
        }
        public static void SetShapeState(int shapeBitOffset, bool value, bool send = true)
        {
            if (ProfiNetData == null)
            {
                return;
            }
            // Hands shapeBitOffset and value to the bit-level SetValue overload, counted from the
            // ShapesStartByte field.
            ProfiNetData.SetValue(ProfiNetOutputBytes.ShapesStartByte, shapeBitOffset, value);
            if (send)
            {
                SendData();
            }
        }
    }
}
