/*
 * Tests for Core's firmware link, reset, flash and the IMU6 driver against the FirmwareStandIn
 * process, which the class fixture shares between tests. Each test gets its own Core over a
 * freshly copied Boards folder, and Dispose closes the link so the next test can open the port
 * again. Samples arrive asynchronously, so the tests poll with Wait.Until and read collected data
 * under a lock.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace NorraTia.Tests
{
    /// <summary>
    /// Core and the shipped board against the firmware board's stand-in.
    /// </summary>
    public class CoreTests : IClassFixture<FirmwareStandIn>, System.IDisposable
    {
        /// <summary>
        /// Collects every sample it receives; adding and the test's reads both lock Data.
        /// </summary>
        class Reciver : ISensorDataReciver
        {
            public List<SensorData> Data = new List<SensorData>();

            public void SetData(SensorData data)
            {
                lock (Data)
                    Data.Add(data);
            }
        }

        private FirmwareStandIn _fw;
        private ListLogger _log = new ListLogger();
        private Core _core;

        public CoreTests(FirmwareStandIn fw)
        {
            _fw = fw;
            _core = new Core(_log, ProgramDir.Copy());
            Assert.True(_core.LoadBoards());
        }

        public void Dispose()
        {
            _core.FW.Close();
        }

        /// <summary>
        /// Opens the link and the IMU6 at 8 g, 2000 dps and 100 Hz, requiring OpenBoard to succeed.
        /// </summary>
        private BoardCfg OpenImu6()
        {
            _core.FW.Open(_fw.Port);
            BoardInfo b = _core.Boards.Find("IMU6");
            BoardBase.SettingsBase s = BoardPlugin.Create(b.FullClassFiles, b.ClassName, null).GetSettings();
            s.Set("AccelFSRSelected", 8);
            s.Set("GyroFSRSelected", 2000);
            s.Set("ODRSelected", 100);
            var cfg = new BoardCfg { Id = "IMU", Info = b, Settings = s };
            Assert.True(_core.OpenBoard(cfg));
            return cfg;
        }

        [Fact]
        public void TheLinkReadsTheFirmwareVersion()
        {
            Assert.False(_core.FW.IsOpened);
            _core.FW.Open(_fw.Port);
            Assert.True(_core.FW.IsOpened);
            Assert.Equal("IDL-FW 1.0.0 (stand-in)", _core.FW.VersionStr);
            _core.FW.Close();
            // A closed link reports an empty version and refuses Reset.
            Assert.Equal(string.Empty, _core.FW.VersionStr);
            Assert.Throws<System.InvalidOperationException>(() => _core.FW.Reset());
        }

        [Fact]
        public void ABoardGivesSamplesInItsFullScaleRange()
        {
            BoardCfg cfg = OpenImu6();
            // The accelerometer format comes first and the gyroscope second, matching the indexes
            // used below.
            Assert.Equal(new[] { "IMU6 Accelerometer", "IMU6 Gyroscope" }, cfg.Formats.Select(f => f.Name));
            var accel = new Reciver();
            var gyro = new Reciver();
            cfg.Formats[0].Reciver = accel;
            cfg.Formats[1].Reciver = gyro;

            _core.StartBoard(cfg);
            Assert.True(cfg.IsRunning);
            // Waits up to about five seconds for three gyroscope samples.
            Assert.True(Wait.Until(() => { lock (gyro.Data) return gyro.Data.Count >= 3; }));
            _core.StopBoard(cfg);
            Assert.False(cfg.IsRunning);
            _core.CloseBoard(cfg);
            // CloseBoard clears Drv.
            Assert.Null(cfg.Drv);

            lock (accel.Data)
            {
                SensorData a = accel.Data.Last();
                // At 8 g, Z reads 1.0 to three decimals, and X stays within ±1.001.
                Assert.Equal(1.0, a.Values[2], 3);
                Assert.InRange(a.Values[0], -1.001, 1.001);
                Assert.StartsWith(a.Timestamp + ",", a.ToString());
            }
            lock (gyro.Data)
                Assert.InRange(gyro.Data.Last().Values[2], 99.9, 100.1);
        }

        [Fact]
        public void AReadAfterPowerOffStopsTheBoardAndIsLogged()
        {
            BoardCfg cfg = OpenImu6();
            // Power is on after the link opens, so PowerBoard turns it off here.
            _core.PowerBoard(cfg);
            Assert.False(_core.FW.IsPowered);
            _core.StartBoard(cfg);
            // The failed read stops the board and logs the firmware error text.
            Assert.True(Wait.Until(() => _log.Has("Board 'IMU' stopped: Firmware error on 'RD I2C 20 12': board power is off")));
            Assert.False(cfg.IsRunning);
        }

        [Fact]
        public void ResetPowersTheBoardAgain()
        {
            // Without a link, Reset only logs.
            _core.Reset();
            Assert.True(_log.Has("Reset needs the firmware link open"));
            _core.FW.Open(_fw.Port);
            _core.FW.Power(false);
            _core.Reset();
            Assert.True(_log.Has("Firmware reset"));
            Assert.True(_core.FW.IsPowered);
            // After the reset the WHO_AM_I register answers again.
            Assert.Equal(new byte[] { 0x6A }, _core.FW.ReadRegister(BoardInterface.I2C, 0x75, 1));
        }

        [Fact]
        public void FlashWithNoBoardDriveIsLogged()
        {
            // Without the board's drive, Flash only logs.
            _core.Flash();
            Assert.True(_log.Has("No firmware board drive 'NODE_F411' found"));
        }
    }
}
