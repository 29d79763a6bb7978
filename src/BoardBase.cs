using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace NorraTia
{
    /// <summary>
    /// The bus between the firmware board and the sensor.
    /// </summary>
    public enum BoardInterface { I2C, SPI, UART }

    /// <summary>
    /// The base of every board driver. BoardPlugin creates the driver from the program or from
    /// the board's source files, so everything a driver uses is public.
    /// </summary>
    public abstract class BoardBase
    {
        /// <summary>
        /// Converters for register bytes, low byte first or high byte first.
        /// </summary>
        protected static readonly IByteConverter ConverterLE = new ByteConverterLE();
        protected static readonly IByteConverter ConverterBE = new ByteConverterBE();

        /// <summary>
        /// Set by BoardPlugin from the driver's VersionAttribute.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Milliseconds between two reads, set by Configure from the chosen ODR.
        /// </summary>
        public int ReadInterval { get; protected set; }

        /// <summary>
        /// The driver's settings; the same instance on every call.
        /// </summary>
        public abstract SettingsBase GetSettings();

        /// <summary>
        /// Configures the sensor from GetSettings() through the firmware link and returns the data
        /// formats that Read gives samples of.
        /// </summary>
        public abstract SensorDataFormat[] Configure(FirmwareInfo fw);

        /// <summary>
        /// Reads one sample of each format that Configure returned.
        /// </summary>
        public abstract SensorData[] Read(FirmwareInfo fw);

        /// <summary>
        /// Puts the sensor to rest.
        /// </summary>
        public abstract void Close(FirmwareInfo fw);

        /// <summary>
        /// A board's settings. The board's own settings are the public read-write properties of
        /// its subclass, found by name; a DescriptionAttribute gives the text shown for one.
        /// </summary>
        public abstract class SettingsBase
        {
            /// <summary>
            /// The suggested configuration id.
            /// </summary>
            public string Id { get; protected set; }

            /// <summary>
            /// The values offered for ODRSelected, AccelFSRSelected and GyroFSRSelected; null
            /// offers no control.
            /// </summary>
            public int[] ODR { get; protected set; }
            public int[] AccelFSR { get; protected set; }
            public int[] GyroFSR { get; protected set; }

            public bool isI2Cvalid { get; protected set; }
            public bool isSPIvalid { get; protected set; }
            public bool isUARTvalid { get; protected set; }

            /// <summary>
            /// The names of the board's own settings, not the members of this class.
            /// </summary>
            public string[] GetProperties()
            {
                List<string> names = new List<string>();
                foreach (var p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (p.DeclaringType != typeof(SettingsBase) && p.GetSetMethod() != null && p.GetGetMethod() != null)
                        names.Add(p.Name);
                }
                return names.ToArray();
            }

            public Type GetPropertyType(string name)
            {
                return Property(name).PropertyType;
            }

            public string GetPropertyDescription(string name)
            {
                var d = Attribute.GetCustomAttribute(Property(name), typeof(DescriptionAttribute)) as DescriptionAttribute;
                return d != null ? d.Description : name;
            }

            public bool Get(string name, out object value)
            {
                var p = GetType().GetProperty(name);
                value = p != null ? p.GetValue(this, null) : null;
                return p != null;
            }

            /// <summary>
            /// Sets a setting by name from a value of its type, from the same value of another
            /// driver's settings, or from the text that ToString gave.
            /// </summary>
            public void Set(string name, object value)
            {
                var p = Property(name);
                if (p.PropertyType.IsEnum)
                    value = Enum.Parse(p.PropertyType, value.ToString());
                else
                    value = Convert.ChangeType(value, p.PropertyType, CultureInfo.InvariantCulture);
                p.SetValue(this, value, null);
            }

            private PropertyInfo Property(string name)
            {
                var p = GetType().GetProperty(name);
                if (p == null)
                    throw new ArgumentException("No setting '" + name + "'");
                return p;
            }
        }
    }
}
