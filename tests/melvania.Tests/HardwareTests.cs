/*
 * Starts the scanner library under emulation and checks what it builds and how its function blocks
 * behave. Each library test calls Start, exercises blocks taken from the static
 * ScannerEnv.Modules, and calls DeviceClose in a finally block, so the library is closed again
 * even when an assertion fails. The HWDebugging flags and ScannerEnv are static state shared by
 * all these tests. The class is therefore in a named xUnit collection, which keeps its tests from
 * running in parallel with each other. The synthesizer-code and frequency-state tests never start
 * the library and check computed values only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.Deflection;
using melvania.sc.HWCameras;
using melvania.sc.RalvivikBridge;
using melvania.sc.ScanLib;
using melvania.sc.video;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// The scanner library in the code's own emulation mode (HWDebugging.EmulationMode, the
    /// SDK.EmulationMode key), started the way the SDK's ScannerSpherical starts it, on
    /// zendenix/hardware.zendenix: a BY76A digital board, a BA88 ADC board, DSP-driven mirror and
    /// azimuth (the controller simulator), power/fan/battery, laser safety, laser with shutter,
    /// RF synthesizers and a DMM camera set. The camera power-up wait (Camera.Delay) is set to 0.
    /// </summary>
    [Collection("Scanner hardware")]
    public class HardwareTests
    {
        /// <summary>
        /// The steps run in a fixed order: emulation flags, parameter file content, library init,
        /// error handler, parameters with the deflection builder, then device init. The results of
        /// SetPrvContent, InitParameters and DeviceInit are asserted, so a failed step stops the
        /// test.
        /// </summary>
        static void Start()
        {
            HWDebugging.EmulationMode = true;
            HWDebugging.CameraDelay = 0;
            // The file is looked up under the test assembly's base directory, so it has to be
            // present in the output folder.
            string prv = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix", "hardware.zendenix");
            Assert.True(ScannerEnv.SetPrvContent(File.ReadAllBytes(prv)));
            ScannerLibBase.InitScannerLib();
            ScannerLibBase.InitErrorHandler = new ErrorHandler();
            Assert.True(new ScannerLibBase().InitParameters(new DeflectionModuleManagerBuilder()));
            Assert.True(ScannerLibBase.DeviceInit());
        }

        [Fact]
        public void LibraryStartBuildsTheModulesOfTheParameterFile()
        {
            Start();
            try
            {
                ModuleManager mm = ScannerEnv.Modules;
                Assert.IsType<DeflectionModuleManager>(mm);
                Assert.IsType<BA87_C7_ChainBuilder>(mm.Fblocks[FBRole.ADC]);
                // Compared for exact equality as a double.
                Assert.Equal(40.0, mm.GetMainFrequency());
                Assert.IsType<FBSphericalDeflection>(mm.Fblocks[FBRole.DeflectionSystem]);
                Assert.IsType<FBDspMirrorSIGNUM>(mm.GetMirrorAxis());
                Assert.IsType<FBDspAzimuthFull>(mm.GetPanAxis());
                Assert.IsType<FBPowerDsp>(mm.Fblocks[FBRole.Power]);
                Assert.IsType<FBLaserSafety>(mm.Fblocks[FBRole.LaserSafety]);
                Assert.IsType<FBLaser_2>(mm.Fblocks[FBRole.Laser]);
                Assert.IsType<FsSi4133>(mm.Fblocks[FBRole.Heterodyne]);
                Assert.IsType<FBFreqBASiLabs>(mm.Fblocks[FBRole.Freq]);
                Assert.IsType<FBCameraHelper>(mm.Fblocks[FBRole.FBCameraHelper]);
            }
            finally
            {
                ScannerLibBase.DeviceClose();
            }
            // Checked only after the try block succeeds: once closed, the library holds no
            // modules.
            Assert.Null(ScannerEnv.Modules);
        }

        [Fact]
        public void DeflectionHomesRunsMovesParksAndPowersDownOnTheSimulator()
        {
            Start();
            try
            {
                IDeflectionModuleManager dm = (IDeflectionModuleManager)ScannerEnv.Modules;
                IMirrorAxis mirror = dm.GetMirrorAxis();
                IAzimuthAxis pan = dm.GetPanAxis();
                FBSphericalDeflection deflection = (FBSphericalDeflection)ScannerEnv.Modules.DeflectionSystemEx();

                // Power comes first, then each axis finds its index before any speed or move is
                // requested.
                deflection.PowerUp();
                Assert.True(mirror.FindAxisIndex(true));
                Assert.True(pan.FindAxisIndex(true));
                Assert.True(pan.GetZeroPanIndexFound());

                // Speeds are in revolutions per second and are accepted within ±0.1.
                Assert.True(mirror.SpeedUp(10));
                Assert.InRange(mirror.GetActualSpeedRps(), 9.9, 10.1);
                Assert.True(mirror.SpeedUp(15));                // a new speed while turning
                Assert.InRange(mirror.GetActualSpeedRps(), 14.9, 15.1);

                // The moves are relative, so +30 then -20 leaves the pan at 10. The speed of 0
                // afterwards shows each move has finished when MoveRelative returns.
                pan.MoveRelative(30, 0.1, 0.5);
                Assert.InRange(pan.GetPosition(), 29.9, 30.1);
                pan.MoveRelative(-20, 0.1, 0.5);                // and back
                Assert.InRange(pan.GetPosition(), 9.9, 10.1);
                Assert.Equal(0, pan.GetActualSpeedRps());

                Assert.True(mirror.MirrorDown());
                Assert.Equal(0, mirror.GetActualSpeedRps());
                // parked as MirrorDown parks it: a free stop that ends within its tolerance of the
                // parking position stays there, any other is moved onto it
                Assert.InRange(Math.Abs(Math.IEEERemainder(mirror.GetPosition(), 360)), 0, ((FBDspMirrorBase)mirror).MirrorDownTolerance);

                deflection.PowerDown();
                // After PowerDown both axes still report MotorState.On.
                Assert.Equal(MotorState.On, mirror.GetState());
                Assert.Equal(MotorState.On, pan.GetState());
            }
            finally
            {
                ScannerLibBase.DeviceClose();
            }
        }

        [Fact]
        public void PeripheralBlocksReportAndChangeTheirStates()
        {
            Start();
            try
            {
                ModuleManager mm = ScannerEnv.Modules;
                ILaser laser = mm.GetLaser();
                laser.On();
                Assert.True(laser.IsOn);
                laser.Off();
                Assert.False(laser.IsOn);

                // The shutter reports both states, so opening and closing are each checked through
                // their own property.
                FB_Shutter shutter = (FB_Shutter)mm.Fblocks[FBRole.LaserShutter];
                shutter.Open();
                Assert.True(shutter.IsOpen);
                shutter.Close();
                Assert.True(shutter.IsClosed);

                FBFan fan = (FBFan)mm.Fblocks[FBRole.MotorFan];
                fan.State = true;
                Assert.True(fan.State);
                fan.State = false;
                Assert.False(fan.State);

                FBBatteryCBUS battery = (FBBatteryCBUS)mm.Fblocks[FBRole.FBBattery];
                Assert.True(battery.b.Available);

                // Under emulation the power sensor's result is Unknown.
                FBTSensor sensor = mm.m_TSManager.GetSensorByRole(TSensor.Power);
                Assert.Equal(ThermoSensor.Unknown, sensor.Result());

                FsSi4133 signal = (FsSi4133)mm.Fblocks[FBRole.Signal];
                Assert.Equal(FSynthType.Si4133, signal.GetFSynthType());
                Assert.Single(signal.m_DOsc);
                // One oscillator is enabled (divider 8, multiplier 100) and the second is left
                // default. There is no assertion, so the call only has to complete without an
                // exception.
                FOscState osc = new FOscState { m_Divider = 8, m_Multiplier = 100, m_Enabled = true };
                signal.SetFSynthState(new FSynthStateSi4133(osc, new FOscState()));
            }
            finally
            {
                ScannerLibBase.DeviceClose();
            }
        }

        [Fact]
        public void AFieldChangedBeforeARegisterReadIsWrittenAtTheNextSync()
        {
            Start();
            try
            {
                var dat = ScannerEnv.Modules.GetCommunicationModule().m_digital.Registers.DATCSR;
                // The field is forced to 0 and then set to 1. The Refresh (a register read)
                // between the change and Sync must not lose the set value, so 1 is read back from
                // the hardware.
                dat.BW63_Enable.ForcedValue = 0;
                dat.BW63_Enable.SValue = 1;
                dat.Refresh();
                dat.Sync();
                Assert.Equal(1, dat.BW63_Enable.HResult);
            }
            finally
            {
                ScannerLibBase.DeviceClose();
            }
        }

        [Fact]
        public void EmbRegistersAreReadThroughTheScannersCommunicationModule()
        {
            Start();
            try
            {
                melvania.sc.HWCore.HWSupport.Initialize(ScannerEnv.Modules.GetCommunicationModule());
                // a head that is not attached: the read fails and gives 0
                HWDebugging.EmulationMode = false;
                // The flag is switched off after HWSupport is initialized, so only this read
                // leaves emulation.
                Assert.Equal(0u, melvania.sc.HWCore.HWSupport.EmbRead(melvania.sc.HWCore.EMB.isoBLN));
            }
            finally
            {
                // Restored before DeviceClose, so the close and the tests that follow run emulated
                // again.
                HWDebugging.EmulationMode = true;
                ScannerLibBase.DeviceClose();
            }
        }

        [Fact]
        public void SynthesizerCodeKeepsReferenceDividersAbove4095()
        {
            // the code words FsSi4133.SetFSynthState writes to the chip: the value above a 4-bit
            // address; dividers up to 8189 pass the range check and must reach the chip whole
            Si4133Calc calc = new Si4133Calc { m_R0 = 5000, m_N0 = 100, m_D0 = 0, m_R1 = 8189, m_N1 = 100 };
            Assert.True(calc.Compute());
            Assert.Equal(5000, calc.m_C[3] >> 4);
            Assert.Equal(8189, calc.m_C[5] >> 4);
        }

        [Fact]
        public void TheThreeArgumentSynthesizerSetterLeavesChannel0Undivided()
        {
            // main 40, RDA 8, MS 100, MH 97, MR 1: HF0 500, DF 15, 24 periods in a window of 64;
            // LF main/8, 8 periods
            FreqStateLHH fs = new FreqStateLHH(40);
            fs.SetSynthDivider(8);
            fs.SetHFConvParams(1, 64, 24, 0, 1);
            fs.SetLFConvParams(0, 64, 8, 2);
            fs.SetLowFreqParams(8, true);
            ((IFreqStateSetterH)fs).SetSynthParams(100, 97, 1);
            Assert.True(fs.TestConsistencyForScan());
            Assert.True(fs.TestConsistency(true));
            // The expected values match 40·100/8 = 500 and 500 − 40·97/8 = 500 − 485 = 15.
            Assert.Equal(500.0, fs.GetHFreq());
            Assert.Equal(15.0, fs.GetDF());

            // The _Ex state gets the same main frequency, divider and synthesizer values through a
            // single SetConvParams call and must give the same 500 and 15.
            FreqStateLHH_Ex ex = new FreqStateLHH_Ex(40);
            ex.SetSynthDivider(8);
            ex.SetConvParams(1, 64, 24, 0, 1);
            ((IFreqStateSetterH_Ex)ex).SetSynthParams(100, 97, 1);
            Assert.Equal(500.0, ex.GetHFreq());
            Assert.Equal(15.0, ex.GetDF());
        }

        [Fact]
        public void CamerasTakeTheNoCameraPath()
        {
            Start();
            try
            {
                // Under emulation neither the video device list nor the IDS camera list finds
                // anything.
                Assert.Empty(new VideoDeviceInfo().GetNames());
                Assert.Empty(IDSVideoDevice.CameraDeviceIDList());

                FBCameraHelper helper = (FBCameraHelper)ScannerEnv.Modules.Fblocks[FBRole.FBCameraHelper];
                Assert.IsType<FBDMMCameraSet>(helper.GetCamera());
                helper.SetCameraScanParams(new CameraParams());
                string folder = Path.Combine(Path.GetTempPath(), "melvania-camera-" + Guid.NewGuid().ToString("N"));
                // NewScan may or may not create the folder, so it is deleted only if it exists.
                helper.NewScan(folder);
                List<string> files;
                List<string> shots = helper.MakeSingleShot(out files);
                Assert.Empty(shots);
                Assert.Empty(files);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            finally
            {
                ScannerLibBase.DeviceClose();
            }
        }

        /// <summary>
        /// With no camera found, the scanner's camera set is not present, a stream shot before any
        /// scan fails, and a set made by CreateAndCheck still gives its direction angle.
        /// </summary>
        [Fact]
        public void CameraSetWithNoCameraFoundIsNotPresent()
        {
            Start();
            try
            {
                FBDMMCameraSet cams = (FBDMMCameraSet)((FBCameraHelper)ScannerEnv.Modules.Fblocks[FBRole.FBCameraHelper]).GetCamera();
                // With no camera present, the hardware check fails and the status is NOCAMERA.
                Assert.False(cams.CheckHardwarePresence());
                Assert.Equal(CameraStatus.NOCAMERA, cams.GetCameraStatus());
                Assert.False(cams.MakeStreamShot(0.0, new LinuxVideoDevice()));
                // CreateAndCheck builds a separate set whose direction angle is 0.0.
                Assert.Equal(0.0, ((FBDMMCameraSet)FBDMMCameraSet.CreateAndCheck(true, new DMMCameraVidPid())).DirAngle);
            }
            finally
            {
                ScannerLibBase.DeviceClose();
            }
        }
    }
}
