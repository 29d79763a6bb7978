// The driver of the IMU6 board, a 6-axis motion sensor behind the firmware board. BoardPlugin
// compiles it at run time against system.dll and the program, so it is C# 5 and uses nothing else.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NorraTia.Boards
{
    /// <summary>
    /// BoardPlugin-created instances report this as their Version; the tests expect "1.0.0".
    /// </summary>
    [Version("1.0.0")]
    public class Imu6 : BoardBase
    {
        // The register map.
        const byte WHO_AM_I = 0x75;
        const byte WHO_AM_I_VALUE = 0x6A;
        // Bit 0 switches the accelerometer on, bit 1 the gyroscope.
        const byte CTRL = 0x10;
        // Each holds the index of the chosen value in Settings' ODR, AccelFSR and GyroFSR.
        const byte ODR_CFG = 0x11;
        const byte ACCEL_CFG = 0x12;
        const byte GYRO_CFG = 0x13;
        // Accelerometer X, Y, Z, then gyroscope X, Y, Z: 16-bit signed, high byte first, where
        // the full-scale range reads 32768.
        const byte DATA = 0x20;
        /// <summary>
        /// Six values of two bytes each: accelerometer at offsets 0 to 5, gyroscope at 6 to 11.
        /// </summary>
        const int DATASIZE = 12;
        /// <summary>
        /// A raw value maps to raw * range / 32768, so raw 4096 at the 8 g range gives 1.0 g.
        /// </summary>
        const double FULLSCALE = 32768.0;

        /// <summary>
        /// The constructor selects the first entry of each list; a selected value that is not in
        /// its list makes Configure throw.
        /// </summary>
        public class Settings : SettingsBase
        {
            public Settings()
            {
                Id = "IMU";
                // Only the position of a value is written to the device, so the order of these
                // lists is part of the register encoding.
                ODR = new int[] { 25, 50, 100, 200 };
                AccelFSR = new int[] { 2, 4, 8, 16 };
                GyroFSR = new int[] { 250, 500, 1000, 2000 };
                isI2Cvalid = true;
                isSPIvalid = true;
                Interface = BoardInterface.I2C;
                ODRSelected = 25;
                AccelFSRSelected = 2;
                GyroFSRSelected = 250;
                IsAccelerometer = true;
                IsGyroscope = true;
            }

            [Description("Interface")]
            public BoardInterface Interface { get; set; }
            [Description("ODR (Hz)")]
            public int ODRSelected { get; set; }
            [Description("Accelerometer full scale (g)")]
            public int AccelFSRSelected { get; set; }
            [Description("Gyroscope full scale (dps)")]
            public int GyroFSRSelected { get; set; }
            [Description("Accelerometer")]
            public bool IsAccelerometer { get; set; }
            [Description("Gyroscope")]
            public bool IsGyroscope { get; set; }
        }

        /// <summary>
        /// One instance for the driver's lifetime: GetSettings hands out this same object, so
        /// values set on it are what Configure and Read use.
        /// </summary>
        private Settings _settings = new Settings();
        /// <summary>
        /// Null while that sensor is switched off; Read builds samples only for the non-null
        /// formats.
        /// </summary>
        private SensorDataFormat _accel;
        private SensorDataFormat _gyro;
        /// <summary>
        /// Sample counter shared by both formats: each Read raises it once, so the accelerometer
        /// and gyroscope samples of one read carry the same index, starting at 1 after Configure.
        /// </summary>
        private long _index;

        public override SettingsBase GetSettings()
        {
            return _settings;
        }

        public override SensorDataFormat[] Configure(FirmwareInfo fw)
        {
            BoardInterface bus = _settings.Interface;
            // A missing or different chip fails here, before any register is written.
            byte id = fw.ReadRegister(bus, WHO_AM_I, 1)[0];
            if (id != WHO_AM_I_VALUE)
                throw new Exception("IMU6 not found: WHO_AM_I reads " + id.ToString("X2"));
            // The three IndexOf lookups run before any write, so an unoffered value throws with
            // the device untouched; ODR 100 is written as 2.
            fw.WriteRegister(bus, ODR_CFG, IndexOf(_settings.ODR, _settings.ODRSelected));
            fw.WriteRegister(bus, ACCEL_CFG, IndexOf(_settings.AccelFSR, _settings.AccelFSRSelected));
            fw.WriteRegister(bus, GYRO_CFG, IndexOf(_settings.GyroFSR, _settings.GyroFSRSelected));
            // Both sensors on writes 3, accelerometer only writes 1; both off writes 0, and
            // Configure then returns no formats.
            fw.WriteRegister(bus, CTRL, (byte)((_settings.IsAccelerometer ? 1 : 0) | (_settings.IsGyroscope ? 2 : 0)));
            // Integer division: 100 Hz gives 10, 200 Hz gives 5. ODR zero cannot reach this line,
            // because IndexOf has already thrown for it.
            ReadInterval = 1000 / _settings.ODRSelected;
            _index = 0;

            List<SensorDataFormat> formats = new List<SensorDataFormat>();
            _accel = _settings.IsAccelerometer ? new SensorDataFormat { Name = "IMU6 Accelerometer", ColNames = new string[] { "X (g)", "Y (g)", "Z (g)" } } : null;
            _gyro = _settings.IsGyroscope ? new SensorDataFormat { Name = "IMU6 Gyroscope", ColNames = new string[] { "X (dps)", "Y (dps)", "Z (dps)" } } : null;
            if (_accel != null)
                formats.Add(_accel);
            if (_gyro != null)
                formats.Add(_gyro);
            return formats.ToArray();
        }

        public override SensorData[] Read(FirmwareInfo fw)
        {
            // All 12 bytes are read even when only one sensor is on, so both offsets always stay
            // valid.
            byte[] data = fw.ReadRegister(_settings.Interface, DATA, DATASIZE);
            _index++;
            List<SensorData> samples = new List<SensorData>();
            if (_accel != null)
                samples.Add(new SensorData(_accel, _index, Scale(data, 0, _settings.AccelFSRSelected)));
            if (_gyro != null)
                samples.Add(new SensorData(_gyro, _index, Scale(data, 6, _settings.GyroFSRSelected)));
            return samples.ToArray();
        }

        public override void Close(FirmwareInfo fw)
        {
            // Clearing CTRL turns both sensors off, whichever ones Configure turned on.
            fw.WriteRegister(_settings.Interface, CTRL, 0);
        }

        /// <summary>
        /// Reads three 2-byte big-endian values from start and scales each to the range. The double
        /// cast comes before the multiplication, so the arithmetic is done in double.
        /// </summary>
        private static double[] Scale(byte[] data, int start, int fsr)
        {
            double[] v = new double[3];
            for (int i = 0; i < 3; i++)
                v[i] = (double)ConverterBE.ToInt(data, start + 2 * i, 2).Value * fsr / FULLSCALE;
            return v;
        }

        /// <summary>
        /// Returns the position of v in values as a byte. Duplicates resolve to the first match.
        /// </summary>
        private static byte IndexOf(int[] values, int v)
        {
            int i = Array.IndexOf(values, v);
            if (i < 0)
                throw new Exception("The value " + v + " is not offered");
            return (byte)i;
        }
    }
}
