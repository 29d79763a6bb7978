using System.Globalization;
using System.Text;

namespace NorraTia
{
    /// <summary>
    /// Takes the samples of one data format, such as a DataControl tab.
    /// </summary>
    public interface ISensorDataReciver
    {
        void SetData(SensorData data);
    }

    /// <summary>
    /// Describes one kind of sample a board gives: its name and its columns.
    /// </summary>
    public class SensorDataFormat
    {
        public string Name { get; set; }
        public string[] ColNames { get; set; }
        /// <summary>
        /// Samples are only logged to a file, never shown in a table.
        /// </summary>
        public bool NoDisplayLogOnly { get; set; }
        /// <summary>
        /// Where Core hands this format's samples; null drops them.
        /// </summary>
        public ISensorDataReciver Reciver { get; set; }
    }

    /// <summary>
    /// One sample: a timestamp and one value per column of its format. F0, F1 and F2 give the
    /// values by column for table binding, and null past the last column.
    /// </summary>
    public class SensorData
    {
        public SensorData(SensorDataFormat format, long timestamp, double[] values)
        {
            Format = format;
            Timestamp = timestamp;
            Values = values;
        }

        public SensorDataFormat Format { get; private set; }
        public long Timestamp { get; private set; }
        public double[] Values { get; private set; }

        public double? F0 { get { return F(0); } }
        public double? F1 { get { return F(1); } }
        public double? F2 { get { return F(2); } }

        private double? F(int i)
        {
            return i < Values.Length ? Values[i] : (double?)null;
        }

        /// <summary>
        /// One CSV line: the timestamp, then the values.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Timestamp.ToString(CultureInfo.InvariantCulture));
            foreach (var v in Values)
            {
                sb.Append(',');
                sb.Append(v.ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
