/*
 * Joins the firmware link, the board list and the saved configurations into the actions the
 * windows call, and logs every failure instead of throwing it. LoadBoards must run first: it fills
 * Boards from each folder's description file, then rebuilds the saved configurations through their
 * drivers. A configuration then goes OpenBoard, StartBoard, StopBoard, CloseBoard. OpenBoard
 * creates and configures a fresh driver. StartBoard runs one reader thread per configuration,
 * tracked in _threads. CloseBoard stops that thread before closing the driver. Flash and
 * FindNucleoDrive work through a mounted drive and need no serial link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace NorraTia
{
    /// <summary>
    /// The program's work behind the windows: the firmware link, the boards and their
    /// configurations, flashing the firmware and the board actions. Errors are logged, not thrown.
    /// </summary>
    public class Core
    {
        public const string BOARDSDIR = "Boards";
        /// <summary>
        /// The description file in each board's folder.
        /// </summary>
        public const string BOARDFILE = "board.txt";
        /// <summary>
        /// The saved configurations, in the Boards folder.
        /// </summary>
        public const string CFGSFILE = "configurations.txt";

        private ILogger _log;
        private string _basedir;
        /// <summary>
        /// Holds the reader thread of each started configuration until StopBoard joins and removes
        /// it, even after the thread has ended on a read error.
        /// </summary>
        private Dictionary<BoardCfg, Thread> _threads = new Dictionary<BoardCfg, Thread>();

        /// <summary>
        /// basedir is the program's folder, which holds the Boards folder and the firmware file.
        /// </summary>
        public Core(ILogger log, string basedir)
        {
            _log = log;
            _basedir = basedir;
            FW = new FirmwareInfo();
            Boards = new BoardInfoCollection();
            Cfgs = new BoardCfgCollection(Path.Combine(basedir, BOARDSDIR, CFGSFILE));
        }

        public ILogger Log
        {
            get { return _log; }
        }

        public FirmwareInfo FW { get; private set; }
        public BoardInfoCollection Boards { get; private set; }
        public BoardCfgCollection Cfgs { get; private set; }

        /// <summary>
        /// Reads the board descriptions, then the saved configurations, each rebuilt through its
        /// board's driver. False when no board is found.
        /// </summary>
        public bool LoadBoards()
        {
            string dir = Path.Combine(_basedir, BOARDSDIR);
            if (Directory.Exists(dir))
            {
                // Folders are sorted by path so that the board list has a fixed order.
                foreach (var d in Directory.GetDirectories(dir).OrderBy(x => x))
                {
                    string file = Path.Combine(d, BOARDFILE);
                    if (!File.Exists(file))
                        continue;
                    try
                    {
                        // Description lines sit before any section, so they land in the first
                        // group. A missing key or an empty file throws here, and that board is
                        // logged and skipped.
                        var v = BoardCfgCollection.ReadSections(file)[0].Value;
                        Boards.Add(new BoardInfo
                        {
                            Name = v["Name"],
                            Description = v["Description"],
                            ClassName = v["ClassName"],
                            BaseDir = d,
                            FullClassFiles = v["ClassFiles"].Split(',').Select(f => Path.Combine(d, f.Trim())).ToArray()
                        });
                    }
                    catch (Exception ex)
                    {
                        _log.WriteLine("ERROR: Board description '" + file + "': " + ex.Message);
                    }
                }
            }
            if (!Boards.Any())
            {
                _log.WriteLine("ERROR: No board found in '" + dir + "'");
                // Returns before the saved configurations are read, since none could find its
                // board.
                return false;
            }

            foreach (var c in Cfgs.ReadSaved())
            {
                try
                {
                    string board;
                    // With no Board key, board stays null and the message below reads "board ''
                    // not found".
                    BoardInfo info = c.Value.TryGetValue(BoardCfgCollection.BOARDKEY, out board) ? Boards.Find(board) : null;
                    if (info == null)
                        throw new Exception("board '" + board + "' not found");
                    // The driver is made only for its settings instance and version. It is not
                    // kept, so a loaded configuration starts closed with Drv null.
                    BoardBase drv = BoardPlugin.Create(info.FullClassFiles, info.ClassName, _log);
                    BoardBase.SettingsBase s = drv.GetSettings();
                    foreach (var kv in c.Value.Where(kv => kv.Key != BoardCfgCollection.BOARDKEY))
                        s.Set(kv.Key, kv.Value);
                    Cfgs.Add(new BoardCfg { Id = c.Key, Info = info, Settings = s, ScriptVersion = drv.Version });
                }
                catch (Exception ex)
                {
                    _log.WriteLine("ERROR: Configuration '" + c.Key + "' left out: " + ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the firmware file from the program's folder onto the firmware board's drive.
        /// </summary>
        public void Flash()
        {
            string drive = FindNucleoDrive();
            if (drive == null)
            {
                _log.WriteLine("ERROR: No firmware board drive '" + NUCLEODRIVENAMEPREFIX + "' found");
                return;
            }
            string fwfile = Path.Combine(_basedir, NUCLEOFWFILENAME);
            try
            {
                File.Copy(fwfile, Path.Combine(drive, NUCLEOFWFILENAME), true);
                _log.WriteLine("Firmware '" + fwfile + "' copied to " + drive);
            }
            catch (Exception ex)
            {
                _log.WriteLine("ERROR: Flash failed: " + ex.Message);
            }
        }

        public void Reset()
        {
            // Checked first so the log names the cause instead of the link's exception text.
            if (!FW.IsOpened)
            {
                _log.WriteLine("ERROR: Reset needs the firmware link open");
                return;
            }
            try
            {
                FW.Reset();
                _log.WriteLine("Firmware reset");
            }
            catch (Exception ex)
            {
                _log.WriteLine("ERROR: Reset failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the board's driver and configures the sensor from the configuration's settings.
        /// </summary>
        public bool OpenBoard(BoardCfg cfg)
        {
            // An open board is not reconfigured, so settings changed after opening take effect
            // only after a close and reopen.
            if (cfg.Drv != null)
                return true;
            try
            {
                BoardBase drv = BoardPlugin.Create(cfg.Info.FullClassFiles, cfg.Info.ClassName, _log);
                BoardBase.SettingsBase s = drv.GetSettings();
                // GetSettings returns the new driver's own instance, which Configure reads. The
                // configuration's values are copied into it by name.
                foreach (var pn in cfg.Settings.GetProperties())
                {
                    object v;
                    cfg.Settings.Get(pn, out v);
                    s.Set(pn, v);
                }
                // Drv is set only after Configure succeeds. A failed open leaves the configuration
                // closed and able to retry.
                cfg.Formats = drv.Configure(FW);
                cfg.ScriptVersion = drv.Version;
                cfg.Drv = drv;
                _log.WriteLine("Board '" + cfg.Id + "' opened");
                return true;
            }
            catch (Exception ex)
            {
                _log.WriteLine("ERROR: Board '" + cfg.Id + "' not opened: " + ex.Message);
                return false;
            }
        }

        public void CloseBoard(BoardCfg cfg)
        {
            if (cfg.Drv == null)
                return;
            // Stopping first joins the reader thread, so no Read runs while the driver closes.
            StopBoard(cfg);
            try
            {
                cfg.Drv.Close(FW);
            }
            catch (Exception ex)
            {
                _log.WriteLine("ERROR: Board '" + cfg.Id + "' close: " + ex.Message);
            }
            // Cleared even when Close failed, so the configuration can be opened again.
            cfg.Drv = null;
            cfg.Formats = null;
            _log.WriteLine("Board '" + cfg.Id + "' closed");
        }

        /// <summary>
        /// Reads samples at the board's rate on a thread of its own and hands each to its format's
        /// Reciver through the SynchronizationContext of the calling thread. A failed read is
        /// logged and stops the board.
        /// </summary>
        public void StartBoard(BoardCfg cfg)
        {
            if (cfg.Drv == null || cfg.IsRunning)
                return;
            // Captured on the calling thread so that samples reach receivers there. Without a
            // current context, the plain one posts to the thread pool.
            SynchronizationContext ctx = SynchronizationContext.Current ?? new SynchronizationContext();
            BoardBase drv = cfg.Drv;
            // Set before the thread starts so the loop enters. StopBoard clears it, and the loop
            // only sees that between passes.
            cfg.IsRunning = true;
            Thread t = new Thread(() =>
            {
                try
                {
                    while (cfg.IsRunning)
                    {
                        foreach (var d in drv.Read(FW))
                        {
                            if (d.Format.Reciver != null)
                                ctx.Post(o => d.Format.Reciver.SetData(d), null);
                        }
                        // The sleep follows the read, so one pass takes the read time plus
                        // ReadInterval ms. For example, a 5 ms read with a 10 ms interval gives
                        // about 15 ms.
                        Thread.Sleep(drv.ReadInterval);
                    }
                }
                catch (Exception ex)
                {
                    // Clearing IsRunning lets StartBoard be called again. The thread entry stays
                    // until StopBoard.
                    cfg.IsRunning = false;
                    ctx.Post(o => _log.WriteLine("ERROR: Board '" + cfg.Id + "' stopped: " + ex.Message), null);
                }
            });
            // A background thread does not keep the process alive at exit.
            t.IsBackground = true;
            _threads[cfg] = t;
            t.Start();
            _log.WriteLine("Board '" + cfg.Id + "' started");
        }

        public void StopBoard(BoardCfg cfg)
        {
            Thread t;
            if (!_threads.TryGetValue(cfg, out t))
                return;
            cfg.IsRunning = false;
            // Blocks the caller until the current pass ends: at most one Read plus one
            // ReadInterval.
            t.Join();
            _threads.Remove(cfg);
            _log.WriteLine("Board '" + cfg.Id + "' stopped");
        }

        /// <summary>
        /// Switches the board's power off when it is on, else on.
        /// </summary>
        public void PowerBoard(BoardCfg cfg)
        {
            try
            {
                // IsPowered is the state last switched, not a measured one, so the toggle follows
                // the program's own record.
                FW.Power(!FW.IsPowered);
                _log.WriteLine("Board power " + (FW.IsPowered ? "on" : "off"));
            }
            catch (Exception ex)
            {
                _log.WriteLine("ERROR: Board power: " + ex.Message);
            }
        }

        #region USBS_FW_FLASH_FUNCTIONS

        private const string NUCLEOFWFILENAME = "idl-fw.bin";
        private const string NUCLEODRIVENAMEPREFIX = "NODE_F411"; //will search drives for this prefix


        /// <summary>
        /// Returns the root of the first drive whose label starts with the prefix and that holds
        /// DETAILS.TXT, after logging that file. Otherwise it returns null.
        /// </summary>
        private string FindNucleoDrive()
        {
            foreach (var s in DriveInfo.GetDrives())
            {
                string name;
                try
                {
                    // Reading the label of a drive that is not ready throws, so such drives are
                    // skipped.
                    name = s.VolumeLabel;
                }  
                catch  
                {
                    name = null;
                }

                if (name == null || !name.StartsWith(NUCLEODRIVENAMEPREFIX))
                    continue;
                // The root text ends with a separator, so "E:\" gives "E:\DETAILS.TXT".
                var detailspath = s.RootDirectory?.ToString() + "DETAILS.TXT";
                if (!File.Exists(detailspath))
                    continue;

                _log.WriteLine("Nucleo found at '" + s.Name + "' (" + s.VolumeLabel + ")");
                _log.WriteLine(File.ReadAllText(detailspath).Trim(new char[] { ' ', '\r', '\n', '\t' }));
                return s.RootDirectory.ToString();
            }
            return null;
        }
        #endregion USBS_FW_FLASH_FUNCTIONS
    }
}
