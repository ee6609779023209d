/*
 * Holds one static camera device manager. Start creates and connects it, stopping any earlier one
 * first, and Stop closes it and unhooks logging. The library's debug, info and error log messages
 * are forwarded to DebugLogHelper, and each camera connect or disconnect raises CamerasChanged
 * with a null sender and null arguments. GetCameras and GetCamera call Start themselves when no
 * manager exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CameraControl.Devices;
using CameraControl.Devices.Classes;
using BELNEREN.Core.Helpers;

namespace BELNEREN.Core.Managers
{
    public static class CanonDevicesManager
    {
        public static event EventHandler CamerasChanged;

        /// <summary>
        /// Null before the first Start and after Stop.
        /// </summary>
        private static CameraDeviceManager instance = null;
        /// <summary>
        /// Pauses briefly after CloseAll, and removes the log handlers and clears the instance even
        /// when closing throws.
        /// </summary>
        public static void Stop()
        {
            if (instance == null)
                return;
            try
            {
                instance.CloseAll();
                System.Threading.Thread.Sleep(10);
            }
            catch (Exception ex)
            {
                DebugLogHelper.LogException(ex);
            }
            finally
            {
                Log.LogDebug -= Log_LogDebug;
                Log.LogError -= Log_LogError;
                Log.LogInfo -= Log_LogInfo;
                instance = null;
            }
        }
        public static void Start()
        {
            if (instance != null)
            {
                Stop();
            }

            // WIA devices and webcams are left out; native drivers stay enabled and the
            // experimental drivers are used.
            instance = new CameraDeviceManager(null)
            {
                LoadWiaDevices = false,
                DetectWebcams = false,
                DisableNativeDrivers = false,
                UseExperimentalDrivers = true
            };
            instance.ConnectToCamera();

            // The log handlers are static and removed again by Stop; the connection handlers go
            // with the instance.
            Log.LogDebug += Log_LogDebug;
            Log.LogError += Log_LogError;
            Log.LogInfo += Log_LogInfo;
            instance.CameraConnected += Instance_CameraConnected;
            instance.CameraDisconnected += Instance_CameraDisconnected;
        }

        /// <summary>
        /// Both connection events are reported the same way, so listeners re-read GetCameras to
        /// find out what changed.
        /// </summary>
        private static void Instance_CameraDisconnected(ICameraDevice cameraDevice)
        {
            CamerasChanged?.Invoke(null, null);
        }

        private static void Instance_CameraConnected(ICameraDevice cameraDevice)
        {
            CamerasChanged?.Invoke(null, null);
        }

        private static void Log_LogInfo(LogEventArgs e)
        {
            // Null event arguments are passed on as null message and exception fields.
            DebugLogHelper.LogInfo((string)e?.Message, e?.Exception?.Message, e?.Exception?.StackTrace);
        }

        private static void Log_LogError(LogEventArgs e)
        {
            DebugLogHelper.LogError((string)e?.Message, e?.Exception?.Message, e?.Exception?.StackTrace);
        }

        private static void Log_LogDebug(LogEventArgs e)
        {
            DebugLogHelper.LogDebug((string)e?.Message, e?.Exception?.Message, e?.Exception?.StackTrace);
        }

        public static List<ICameraDevice> GetCameras()
        {
            if (instance == null)
            {
                Start();
            }

            // Returns a new list, so devices that connect later do not change it; null when the
            // manager has no device collection.
            return instance.ConnectedDevices?.ToList();
        }

        public static ICameraDevice GetCamera(int index, string model, string serialNumber)
        {
            if (instance == null)
            {
                Start();
            }

            // Picks the first connected camera whose serial number matches ignoring case, or null
            // when none does.
            foreach (var cam in GetCameras())
            {
                if (cam.SerialNumber.ToLower() == serialNumber.ToLower())
                {
                    return cam;
                }
            }

            return null;
        }
    }
}
