using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorraTia
{
    /// <summary>
    /// A board as its description file in the Boards folder tells it.
    /// </summary>
    public class BoardInfo
    {
        /// <summary>
        /// The name the board is listed and saved by.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The driver class, with its namespace.
        /// </summary>
        public string ClassName { get; set; }
        /// <summary>
        /// The board's folder.
        /// </summary>
        public string BaseDir { get; set; }
        /// <summary>
        /// The full paths of the driver's source files.
        /// </summary>
        public string[] FullClassFiles { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class BoardInfoCollection : IEnumerable<BoardInfo>
    {
        private List<BoardInfo> _boards = new List<BoardInfo>();

        public void Add(BoardInfo b)
        {
            _boards.Add(b);
        }

        /// <summary>
        /// The board listed by name, or null.
        /// </summary>
        public BoardInfo Find(string name)
        {
            return _boards.FirstOrDefault(b => b.Name == name);
        }

        public IEnumerator<BoardInfo> GetEnumerator()
        {
            return _boards.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A configuration of a board: its id, board and settings, and its driver while it is open.
    /// </summary>
    public class BoardCfg
    {
        public string Id { get; set; }
        public BoardInfo Info { get; set; }
        public BoardBase.SettingsBase Settings { get; set; }
        public BoardBase Drv { get; set; }
        /// <summary>
        /// The data formats of the open driver, else null.
        /// </summary>
        public SensorDataFormat[] Formats { get; set; }
        public bool IsRunning { get; set; }
        public bool IsAutoRun { get; set; }
        public string ScriptVersion { get; set; }
    }

    /// <summary>
    /// The configurations, saved to one file as a [id] line followed by Board=name and one
    /// name=value line per setting.
    /// </summary>
    public class BoardCfgCollection : IEnumerable<BoardCfg>
    {
        public const string BOARDKEY = "Board";

        private List<BoardCfg> _cfgs = new List<BoardCfg>();
        private string _filename;

        public BoardCfgCollection(string filename)
        {
            _filename = filename;
        }

        public void Add(BoardCfg cfg)
        {
            _cfgs.Add(cfg);
        }

        public void Remove(BoardCfg cfg)
        {
            _cfgs.Remove(cfg);
        }

        /// <summary>
        /// id itself when no configuration has it, else id followed by the first free number.
        /// </summary>
        public string CreateUniqueId(string id)
        {
            string unique = id;
            for (int n = 1; _cfgs.Any(c => c.Id == unique); n++)
                unique = id + n.ToString();
            return unique;
        }

        public IEnumerator<BoardCfg> GetEnumerator()
        {
            return _cfgs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Save()
        {
            using (var w = new StreamWriter(_filename))
            {
                foreach (var c in _cfgs)
                {
                    w.WriteLine("[" + c.Id + "]");
                    w.WriteLine(BOARDKEY + "=" + c.Info.Name);
                    foreach (var pn in c.Settings.GetProperties())
                    {
                        object v;
                        c.Settings.Get(pn, out v);
                        w.WriteLine(pn + "=" + System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        /// <summary>
        /// The saved configurations, each id with its name=value lines; none when nothing is saved.
        /// </summary>
        public List<KeyValuePair<string, Dictionary<string, string>>> ReadSaved()
        {
            return File.Exists(_filename) ? ReadSections(_filename) : new List<KeyValuePair<string, Dictionary<string, string>>>();
        }

        /// <summary>
        /// Reads name=value lines, grouped under [section] lines; lines before the first section
        /// go under the empty name.
        /// </summary>
        public static List<KeyValuePair<string, Dictionary<string, string>>> ReadSections(string filename)
        {
            var sections = new List<KeyValuePair<string, Dictionary<string, string>>>();
            var current = new Dictionary<string, string>();
            sections.Add(new KeyValuePair<string, Dictionary<string, string>>(string.Empty, current));
            foreach (var line in File.ReadAllLines(filename).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Dictionary<string, string>();
                    sections.Add(new KeyValuePair<string, Dictionary<string, string>>(line.Substring(1, line.Length - 2), current));
                }
                else if (line.Contains("="))
                {
                    int i = line.IndexOf('=');
                    current[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            if (sections[0].Value.Count == 0)
                sections.RemoveAt(0);
            return sections;
        }
    }
}
