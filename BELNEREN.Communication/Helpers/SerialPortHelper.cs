/*
 * Sends and receives UTF-8 text over one serial port held in static state. Start opens the port
 * from stored settings, and Port_DataReceived decodes each batch of incoming bytes and raises
 * DataReceived. SendData encodes a string and writes it. Failures are swallowed and show only as a
 * false return.
 */
using BELNEREN.Communication.Enums;
using BELNEREN.Communication.Events;
using BELNEREN.Communication.Models;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using System;
using System.IO.Ports;
using System.Text;

namespace BELNEREN.Communication.Helpers
{
    public static class SerialPortHelper
    {
        public static event EventHandler<SerialPortEventArgs> DataReceived;
        public static bool FileChanged { get; internal set; } = false;

        private static SerialPort port;
        public static bool Start()
        {
            try
            {
                // Closes, unhooks and disposes any earlier port before a restart, so no old
                // handler keeps firing.
                if (port != null)
                {
                    port.Close();
                    port.DataReceived -= Port_DataReceived;
                    port.Dispose();
                    port = null;
                }
                var serialPortSettings = AppSettingsHelper.Get(SettingOption.SerialPortSettings, new SerialPortSettings().ToJson())?.FromJson<SerialPortSettings>() ?? new SerialPortSettings();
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
                try
                {
                    port.Open();
                }
                catch (Exception e)
                {
                    DebugLogHelper.LogException(e);
                    return false;
                }
                DebugLogHelper.LogDebug("Serial port started.");
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Only closes the port; the object stays until the next Start disposes it.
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
            catch { }
        }

        public static void SetReady() { }
        public static void SetBusy() { }
        /// <summary>
        /// Each event decodes only the bytes waiting at that moment, so one sent message can arrive
        /// split across several events.
        /// </summary>
        private static void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (sender is SerialPort serialPort)
                {
                    var buffer = new byte[serialPort.BytesToRead];
                    serialPort.Read(buffer, 0, buffer.Length);
                    SerialPortEventArgs data = new(Encoding.UTF8.GetString(buffer));
                    DataReceived?.Invoke(sender, data);
                }
            }
            catch { }
        }
        public static bool SendData(string msg)
        {
            try
            {
                // A closed port returns false; with no port at all, the null access is caught and
                // also returns false.
                if (port.IsOpen)
                {
                    byte[] sendByteArr = Encoding.UTF8.GetBytes(msg);
                    port.Write(sendByteArr, 0, sendByteArr.Length);
                    return true;
                }
            }
            catch { }
            return false;
        }
    }
}
