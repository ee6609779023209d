/*
 * Exchanges text over one shared serial port, built from the same stored SerialPortSettings as the
 * Profinet helper. Start replaces any earlier port and opens a new one. Incoming bytes are decoded
 * as UTF-8 and raised through DataReceived, and SendData writes UTF-8 text only while the port is
 * open. Start and SendData report failures as false; Stop and the receive handler swallow them
 * silently.
 */
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Windows.Communication.Events;
using BELNEREN.Core.Windows.Communication.Models;
using BELNEREN.Core.Windows.Enums;
using BELNEREN.Core.Windows.Extensions;
using BELNEREN.Core.Windows.Helpers;
using System;
using System.IO.Ports;
using System.Text;

namespace BELNEREN.Core.Windows.Communication.Helpers
{
    public static class SerialPortHelper
    {
        private static SerialPort port;

        public static event EventHandler<SerialPortEventArgs> DataReceived;

        /// <summary>
        /// When new file loaded, we need to send Ready comamnd
        /// </summary>
        public static bool FileChanged { get; internal set; }

        /// <summary>
        /// Returns true only after Open succeeds. An open failure is logged; any other exception is
        /// swallowed without logging.
        /// </summary>
        public static bool Start()
        {
            try
            {
                if (port != null)
                {
                    port.Close();
                    port.DataReceived -= Port_DataReceived;
                    port.Dispose();
                    port = null;
                }

                var settingsString = AppSettingsHelper.Get(SettingOption.SerialPortSettings, new SerialPortSettings().ToJson());
                // The ?. covers a null stored string; a null deserialization result also falls
                // back to defaults.
                var settings = settingsString?.FromJson<SerialPortSettings>() ?? new SerialPortSettings();

                port = new SerialPort(
                    settings.PortName,
                    settings.BaudRate,
                    settings.Parity,
                    settings.DataBits,
                    settings.StopBits);

                if (port != null)
                    port.DataReceived += Port_DataReceived;

                try
                {
                    port.Open();
                }
                catch (Exception ex)
                {
                    DebugLogHelper.LogException(ex);
                    return false;
                }
                DebugLogHelper.LogDebug("Serial port started.");

                return true;
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Closes the port but keeps the instance and handler; the next Start disposes it.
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
            catch
            {

            }
        }

        public static void SetReady()
        {
        }

        public static void SetBusy()
        {
        }

        /// <summary>
        /// Raised on a SerialPort worker thread. Each event's bytes are decoded and raised
        /// separately, so one sent message may reach subscribers in several pieces.
        /// </summary>
        private static void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var port = (SerialPort)sender;
                if (port != null)
                {
                    byte[] data = new byte[port.BytesToRead];
                    port.Read(data, 0, data.Length);

                    var args = new SerialPortEventArgs(Encoding.UTF8.GetString(data));
                    DataReceived?.Invoke(sender, args);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// A null port or null msg throws inside the try and returns false; a closed port returns
        /// false without writing.
        /// </summary>
        public static bool SendData(string msg)
        {
            try
            {
                if (port.IsOpen)
                {
                    byte[] data = Encoding.UTF8.GetBytes(msg);

                    port.Write(data, 0, data.Length);
                    return true;
                }
            }
            catch
            {

            }

            return false;
        }
    }
}
