using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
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
using Xunit;
using CoreSession = BELNEREN.Core.Session.Session;

namespace BELNEREN.Tests
{
    /// <summary>
    /// The serial, Profinet-over-serial, mould, compare and capture links through CommunicationManager. The GPIO links run on the Fintek stand-in: the test plays the machine
    /// through port 8's pin-status register and the vision side by answering CompareRole with Send and Free.
    /// Every test stores the settings it uses first (Settings.set is shared by the whole test run).
    /// </summary>
    public class CommunicationTests : IDisposable
    {
        readonly ConcurrentQueue<CommunicationEventArgs> events = new ConcurrentQueue<CommunicationEventArgs>();
        // Verdict per role number given by the vision side; a role missing here is not answered.
        readonly ConcurrentDictionary<int, bool> verdicts = new ConcurrentDictionary<int, bool>();

        public CommunicationTests()
        {
            CoreSession.Content.ComparisonRoles.Clear();
            CoreSession.Content.ComparisonRoles.Add(new BELNERENRole { Number = 1, Name = "Mold" });
            CoreSession.Content.ComparisonRoles.Add(new BELNERENRole { Number = 2, Name = "Part" });
            AppSettingsHelper.Set(SettingOption.Standby, 0);
            NativMethods.WriteGPIO(GPIO.OutputAddress(GPIOPort.GPIO_8), 0);
            CommunicationManager.CommunicationHandler += VisionSide;
        }

        public void Dispose()
        {
            CommunicationManager.Stop();
            CommunicationManager.CommunicationHandler -= VisionSide;
            VersionHelper.Version = VersionType.ComparisonProgram;
        }

        void VisionSide(object sender, CommunicationEventArgs e)
        {
            events.Enqueue(e);
            if (e.Type == CommunicationEventType.CompareRole && verdicts.TryGetValue(e.Role.Number, out bool ok))
            {
                // A real compare takes a moment. The mould link checks its step again right after raising the
                // request, without a lock, so an answer in that same instant would be counted twice (see the README).
                Thread.Sleep(50);
                CommunicationManager.Send(new ComparisonSendData { Role = e.Role, IsError = !ok });
                CommunicationManager.Free();
            }
        }

        static void Store(BELNERENCommunicationMethodsSettings settings) =>
            AppSettingsHelper.Set(SettingOption.BELNERENCommunicationMethods, settings.ToJson());

        static BELNERENCommunicationMethodsSettings CompareSettings()
        {
            var settings = new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.CompareOverGPIO };
            var gpio = settings.CompareOverGPIOSettings;
            gpio.BitRoleList = gpio.DefaultBitRoleList();
            gpio.BitRoleList[0].Value = 1;
            gpio.BitRoleList[1].Value = 2;
            gpio.BitRoleList[2].Value = 3;
            gpio.OkBit = 5;
            gpio.ErrorBit = 6;
            gpio.BusyBit = 7;
            return settings;
        }

        /// <summary>Sets port 8's input pins and waits for the poller to see them.</summary>
        static void Pins(int pins)
        {
            NativMethods.WriteGPIO(GPIO.PinStatusAddress(GPIOPort.GPIO_8), pins);
            Thread.Sleep(150);
        }

        static int Outputs()
        {
            NativMethods.ReadGPIO(GPIO.OutputAddress(GPIOPort.GPIO_8), out int value);
            return value;
        }

        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(10);
            }
        }

        int[] ComparedRoles() => events.Where(x => x.Type == CommunicationEventType.CompareRole).Select(x => x.Role.Number).ToArray();

        [Fact]
        public void MouldCycleChecksMouldAndPartAndRejectsAFailedPart()
        {
            Store(new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.MoldOverGPIO });
            verdicts[1] = true;
            verdicts[2] = false;
            // Inputs are active-low: b0 ejectors backward, b1 ejectors forward, b2 mould open, b3 robot mode.
            Pins(0b0101);
            Assert.True(CommunicationManager.Start());
            Assert.Equal(0b1100_0000, Outputs());    // ejectors and closing enabled, reject off

            Pins(0b0001);                            // mould opens
            Pins(0b0010);                            // ejectors backward: mould check, press held
            WaitFor(() => ComparedRoles().Length == 1);
            Pins(0b0110);                            // mould closes
            Pins(0b0010);                            // mould opens: part check, which fails
            WaitFor(() => Outputs() == 0b1000_0000);
            Assert.Equal(new[] { 1, 2 }, ComparedRoles());
            Assert.Equal(0b1000_0000, Outputs());    // reject active, press released
            Pins(0b0011);                            // ejectors leave backward
            Pins(0b0111);                            // mould closes
            Pins(0b0101);                            // ejectors forward: the next cycle waits for the mould
            // Step 1 with one reject is only reached once the whole cycle has run.
            WaitFor(() => events.Any(x => x.Type == CommunicationEventType.MoldStatus && x.MoldStep == 1 && x.RejectCount == 1));
            Assert.Contains(events, x => x.Type == CommunicationEventType.MoldStatus && x.MoldStep == 1 && x.PassCount == 0 && x.RejectCount == 1);
            Assert.Equal("Part rejected", events.Single(x => x.Type == CommunicationEventType.Message).Message);
        }

        [Fact]
        public void MouldRoleMissingFromTheProjectGivesTheMouldErrorAndTheLinkGoesOn()
        {
            var settings = new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.MoldOverGPIO };
            settings.MoldOverGPIOSettings.Model = MoldModel.Model3;
            settings.MoldOverGPIOSettings.MoldRoleNumber = 9;
            settings.MoldOverGPIOSettings.IRLedGPIOBit = -1;     // no IR LED: bit 7 is the alarm output
            Store(settings);
            Pins(0b0101);
            Assert.True(CommunicationManager.Start());
            Pins(0b0010);                            // mould open, ejectors backward: role 9 is asked for
            WaitFor(() => events.Any(x => x.Type == CommunicationEventType.Message));
            Assert.Equal("Check the mold", events.Single(x => x.Type == CommunicationEventType.Message).Message);
            Assert.Equal(0b0111_0000, Outputs());    // alarm on, press locked, reject off
            Assert.Empty(ComparedRoles());
        }

        [Fact]
        public void MouldStopAndStartWhileTheMouldCheckWaitsStartsTheCycleAgain()
        {
            Store(new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.MoldOverGPIO });
            Pins(0b0101);
            Assert.True(CommunicationManager.Start());
            Pins(0b0001);                            // mould opens
            Pins(0b0010);                            // ejectors backward: mould check, not answered
            WaitFor(() => ComparedRoles().Length == 1);
            CommunicationManager.Stop();
            Assert.True(CommunicationManager.Start());
            WaitFor(() => ComparedRoles().Length == 2);
            Assert.Equal(new[] { 1, 1 }, ComparedRoles());   // mould still open, ejectors backward: asked again
        }

        [Fact]
        public void MouldStandbyFreezesTheCycleAndMaintenanceLightsTheIRLed()
        {
            Store(new BELNERENCommunicationMethodsSettings { CommunicationMethod = BELNERENCommunicationMethod.MoldOverGPIO });
            Pins(0b0101);
            Assert.True(CommunicationManager.Start());
            CommunicationManager.Send(new StandbySendData { StandbyMode = true });
            Pins(0b0001);
            Pins(0b0010);
            Assert.Empty(ComparedRoles());
            Assert.Equal(1, AppSettingsHelper.Get<int>(SettingOption.Standby));

            CommunicationManager.Send(new MaintenanceModeSendData { MaintenanceMode = true });
            Assert.Equal(0b0100_0000, Outputs());    // IR LED (bit 7) on, reject off, press enabled
            CommunicationManager.Send(new StandbySendData { StandbyMode = false });
            Pins(0b0000);
            Assert.Empty(ComparedRoles());
        }

        [Fact]
        public void CompareTriggerStartsItsRoleAndOkErrorBusyFollowSendAndFree()
        {
            Store(CompareSettings());
            verdicts[1] = true;
            Pins(0b0111);
            Assert.True(CommunicationManager.Start());
            Assert.Equal(0, Outputs());

            Pins(0b0110);                            // falling edge on bit 0 -> role 1
            WaitFor(() => Outputs() == 0b0010_0000);
            Assert.Equal(new[] { 1 }, ComparedRoles());
            Assert.Equal(0b0010_0000, Outputs());    // Ok set, Busy released by Free

            Pins(0b0111);
            Pins(0b0101);                            // role 2, not answered: the link stays busy
            WaitFor(() => Outputs() == 0b1000_0000);
            Assert.Equal(0b1000_0000, Outputs());    // Ok cleared by the new trigger, Busy set
            CommunicationManager.Send(new ComparisonSendData { Role = CoreSession.Content.ComparisonRoles[1], IsError = true });
            CommunicationManager.Free();
            Assert.Equal(0b0100_0000, Outputs());
        }

        [Fact]
        public void CompareWhileBusyATriggerIsDroppedAndAnUnknownRoleIsAnsweredWithError()
        {
            Store(CompareSettings());
            Pins(0b0111);
            Assert.True(CommunicationManager.Start());
            CommunicationManager.ExternalBusy();
            Assert.True(CommunicationManager.IsBusy);
            Pins(0b0110);                            // role 1 while busy
            Assert.Empty(ComparedRoles());
            Assert.Equal(0b1000_0000, Outputs());

            CommunicationManager.Free();
            Pins(0b0011);                            // bit 2 -> role 3, not in the session
            WaitFor(() => (Outputs() & 0b0100_0000) != 0);
            Assert.Empty(ComparedRoles());
            Assert.Equal(0b0100_0000, Outputs());
        }

        [Fact]
        public void CompareSubscriberThatThrowsLeavesTheLinkFree()
        {
            Store(CompareSettings());
            EventHandler<CommunicationEventArgs> fails = (s, e) => throw new InvalidOperationException("subscriber failed");
            CommunicationManager.CommunicationHandler += fails;
            try
            {
                Pins(0b0111);
                Assert.True(CommunicationManager.Start());
                Pins(0b0110);                        // role 1, not answered; the second subscriber throws
                WaitFor(() => ComparedRoles().Length == 1 && !CommunicationManager.IsBusy);
                Assert.False(CommunicationManager.IsBusy);
                Assert.Equal(0, Outputs());          // Busy released
            }
            finally
            {
                CommunicationManager.CommunicationHandler -= fails;
            }
        }

        [Fact]
        public void CaptureEdgeRaisesCaptureAndSendSwitchesTheLights()
        {
            VersionHelper.Version = VersionType.CapturingProgram;
            Pins(0b0001);
            Assert.True(CommunicationManager.Start());
            Pins(0b0000);                            // falling edge on bit 0
            WaitFor(() => events.Any(x => x.Type == CommunicationEventType.Capture));
            Assert.Single(events, x => x.Type == CommunicationEventType.Capture);
            Pins(0b0001);
            Pins(0b0000);                            // busy until Free: dropped
            Assert.Single(events, x => x.Type == CommunicationEventType.Capture);

            CommunicationManager.Send(new CaptureData { LightsOn = true });
            Assert.Equal(0b0001_1110, Outputs() & 0b0001_1110);
            CommunicationManager.Free();
            Assert.Equal(0, Outputs() & 0b0001_1110);
        }

        [Theory]
        [InlineData(BELNERENCommunicationMethod.SerialPort)]
        [InlineData(BELNERENCommunicationMethod.ProfinetOverSerialPort)]
        public void SerialStartOnAMissingPortReturnsFalseAndLogs(BELNERENCommunicationMethod method)
        {
            Store(new BELNERENCommunicationMethodsSettings { CommunicationMethod = method });
            AppSettingsHelper.Set(SettingOption.SerialPortSettings, new SerialPortSettings { PortName = "/dev/ttyBELNEREN-none" }.ToJson());
            var errors = new ConcurrentQueue<string>();
            EventHandler<BELNEREN.Core.Events.LogEventArgs> log = (s, e) => { if (e.Type == LogType.Error) { errors.Enqueue(e.Message); } };
            DebugLogHelper.LogHandler += log;
            try
            {
                Assert.False(CommunicationManager.Start());
                Assert.NotEmpty(errors);
            }
            finally
            {
                DebugLogHelper.LogHandler -= log;
            }
        }

        [Theory]
        [InlineData(0, true, 1)]
        [InlineData(5, false, 4)]                    // mapped to role 4 but used as the Ok output: no input
        [InlineData(3, false, 1)]                    // unmapped: no input, role falls back to 1
        [InlineData(2, true, 3)]
        public void CompareBitLookUpGivesOutputsPriorityAndFallsBackToRole1(int bit, bool input, int role)
        {
            var settings = CompareSettings().CompareOverGPIOSettings;
            settings.BitRoleList[5].Value = 4;
            Assert.Equal(input, settings.IsBitInput(bit));
            Assert.Equal(role, settings.GetRoleNumber(bit));
        }
    }
}
