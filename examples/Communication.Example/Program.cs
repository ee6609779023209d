using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BELNEREN.Communication;
using BELNEREN.Communication.Enums;
using BELNEREN.Communication.Events;
using BELNEREN.Communication.Models;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Models.Comparison;
using GPIOWrapper;

namespace Communication.Example
{
    /// <summary>
    /// Runs the mould and compare links of CommunicationManager on the Fintek stand-in. This program plays both
    /// sides: the machine, by writing the input pins of GPIO port 8, and the vision side, by answering every
    /// CompareRole with Send(ComparisonSendData) and Free(); role 1 passes, role 2 fails. It prints the events
    /// and the port's outputs. Settings go through AppSettingsHelper (Settings.set in the working directory).
    /// Then it starts the serial text link and the Profinet-over-serial link and shows what Send writes.
    /// Usage: mono Communication.Example.exe                        (serial links on a port that does not exist)
    ///        LD_PRELOAD=$PWD/libptyshim.so mono Communication.Example.exe STATION-PTY PEER-PTY
    ///        (a socat pty pair; the example reads the peer end and prints what arrives)
    /// </summary>
    static class Program
    {
        static string lastStatus;

        static int Main(string[] args)
        {
            BELNEREN.Core.Session.Session.Content.ComparisonRoles.Add(new BELNERENRole { Number = 1, Name = "Mold" });
            BELNEREN.Core.Session.Session.Content.ComparisonRoles.Add(new BELNERENRole { Number = 2, Name = "Part" });
            AppSettingsHelper.Set(SettingOption.Standby, 0);
            CommunicationManager.CommunicationHandler += VisionSide;

            Console.WriteLine("== Mould over GPIO (Model1, robot mode; inputs b0-b3 and outputs b4-b7 are active-low)");
            var mould = new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.MoldOverGPIO };
            AppSettingsHelper.Set(SettingOption.BELNERENCommunicationMethods, mould.ToJson());
            Machine("at rest: ejectors forward, mould closed, robot mode", 0b0101);
            Console.WriteLine($"Start: {CommunicationManager.Start()}");
            Outputs();
            Machine("mould opens", 0b0001);
            Machine("ejectors go backward", 0b0010);
            Outputs();
            Machine("mould closes", 0b0110);
            Machine("mould opens", 0b0010);
            Outputs();
            Machine("ejectors leave backward", 0b0011);
            Machine("mould closes", 0b0111);
            Machine("ejectors forward", 0b0101);
            Console.WriteLine("Stop");
            CommunicationManager.Stop();
            Outputs();

            Console.WriteLine("== Compare over GPIO (bit 0 -> role 1, bit 1 -> role 2, falling edge; Ok b5, Error b6, Busy b7)");
            var compare = new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.CompareOverGPIO };
            compare.CompareOverGPIOSettings.BitRoleList = compare.CompareOverGPIOSettings.DefaultBitRoleList();
            compare.CompareOverGPIOSettings.BitRoleList[0].Value = 1;
            compare.CompareOverGPIOSettings.BitRoleList[1].Value = 2;
            compare.CompareOverGPIOSettings.OkBit = 5;
            compare.CompareOverGPIOSettings.ErrorBit = 6;
            compare.CompareOverGPIOSettings.BusyBit = 7;
            AppSettingsHelper.Set(SettingOption.BELNERENCommunicationMethods, compare.ToJson());
            NativMethods.WriteGPIO(GPIO.OutputAddress(GPIOPort.GPIO_8), 0);
            Machine("at rest: both triggers high", 0b0011);
            Console.WriteLine($"Start: {CommunicationManager.Start()}");
            Outputs();
            Machine("trigger role 1", 0b0010);
            Outputs();
            Machine("release", 0b0011);
            Machine("trigger role 2", 0b0001);
            Outputs();
            CommunicationManager.Stop();

            Serial(args);
            return 0;
        }

        static void Serial(string[] args)
        {
            var role1 = BELNEREN.Core.Session.Session.Content.ComparisonRoles[0];
            var role2 = BELNEREN.Core.Session.Session.Content.ComparisonRoles[1];
            AppSettingsHelper.Set(SettingOption.SerialPortSettings, new SerialPortSettings { PortName = args.Length >= 2 ? args[0] : "/dev/ttyBELNEREN-none" }.ToJson());
            DebugLogHelper.LogHandler += (s, e) => { if (e.Type == LogType.Error) { Console.WriteLine($"  log: {e.Message.Split('\n')[0].Trim()}"); } };
            if (args.Length >= 2)
            {
                // The peer end of the pty pair: everything the station writes arrives here.
                var peer = new FileStream(args[1], FileMode.Open, FileAccess.ReadWrite);
                new Thread(() =>
                {
                    var buffer = new byte[256];
                    int n;
                    while ((n = peer.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var text = Encoding.UTF8.GetString(buffer, 0, n);
                        Console.WriteLine($"  peer receives: {BitConverter.ToString(buffer, 0, n).Replace('-', ' ')}" + (text.All(c => c >= ' ' && c < 127) ? $"  \"{text}\"" : ""));
                    }
                }) { IsBackground = true }.Start();
            }
            // Mono never raises SerialPort.DataReceived, so requests from the peer (T1, Open:..., [Control, Program]) are not received here.

            Console.WriteLine("== Serial text link");
            AppSettingsHelper.Set(SettingOption.BELNERENCommunicationMethods, new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.SerialPort }.ToJson());
            if (Started())
            {
                CommunicationManager.Send(new ComparisonSendData { Role = role1, IsError = false });
                Thread.Sleep(300);
                CommunicationManager.Send(new ComparisonSendData { Role = role2, IsError = true, ErrorShapes = new List<ShapeBELNERENResult>() });
                Thread.Sleep(300);
            }
            CommunicationManager.Stop();

            Console.WriteLine("== Profinet over serial, 2 shape bytes");
            var profinet = new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.ProfinetOverSerialPort };
            profinet.ProfinetOverSerialPortSettings.ShapesBytesCount = 2;
            AppSettingsHelper.Set(SettingOption.BELNERENCommunicationMethods, profinet.ToJson());
            if (Started())
            {
                Thread.Sleep(300);
                // As during a compare: busy (status B), the result, then Free (status R).
                CommunicationManager.ExternalBusy();
                CommunicationManager.Send(new ComparisonSendData { Role = role1, IsError = false });
                CommunicationManager.Free();
                Thread.Sleep(500);
                CommunicationManager.Stop();
                Thread.Sleep(300);
            }
        }

        static bool Started()
        {
            bool started = CommunicationManager.Start();
            Console.WriteLine($"Start: {started}");
            return started;
        }

        /// <summary>The vision side: a verdict for each requested role, then the link is freed.</summary>
        static void VisionSide(object sender, CommunicationEventArgs e)
        {
            switch (e.Type)
            {
                case CommunicationEventType.CompareRole:
                    bool error = e.Role.Number == 2;
                    // A real compare (capture and compare the scenes) takes a moment.
                    Thread.Sleep(50);
                    Console.WriteLine($"  event CompareRole {e.Role} -> answered {(error ? "error" : "ok")}");
                    CommunicationManager.Send(new ComparisonSendData { Role = e.Role, IsError = error });
                    CommunicationManager.Free();
                    break;
                case CommunicationEventType.MoldStatus:
                    var status = $"step {e.MoldStep}, pass {e.PassCount}, reject {e.RejectCount}, robot {e.RobotMode}";
                    if (status != lastStatus)
                    {
                        lastStatus = status;
                        Console.WriteLine($"  event MoldStatus {status}");
                    }
                    break;
                default:
                    Console.WriteLine($"  event {e.Type} {e.Message}");
                    break;
            }
        }

        static void Machine(string what, int pins)
        {
            Console.WriteLine($"Machine: {what} (pins {Convert.ToString(pins, 2).PadLeft(4, '0')})");
            NativMethods.WriteGPIO(GPIO.PinStatusAddress(GPIOPort.GPIO_8), pins);
            Thread.Sleep(300);
        }

        static void Outputs()
        {
            NativMethods.ReadGPIO(GPIO.OutputAddress(GPIOPort.GPIO_8), out int value);
            Console.WriteLine($"  outputs b7..b0 {Convert.ToString(value, 2).PadLeft(8, '0')}");
        }
    }
}
