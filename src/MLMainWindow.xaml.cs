/*
 * A window that wires the connection control's buttons to Core and shows each open board's data as
 * tabs. Opening a board creates one DataControl tab per format that the board returns and records
 * those tabs under the board's configuration. Closing a board, closing the firmware link and
 * closing the window all go through CloseBoard, which shuts the board in Core before it removes
 * its tabs. The buttons are toggles that use IsOpened, Drv and IsRunning to decide which action to
 * take.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace NorraTia
{
    /// <summary>
    /// Connects the firmware board, drives the board configurations through Core and shows each
    /// open board's data formats in tabs.
    /// </summary>
    public partial class MLMainWindow : Window
    {
        private ILogger _log;
        private Core _core;
        /// <summary>
        /// An entry exists only while its board is open with tabs; CloseBoard removes it.
        /// </summary>
        private Dictionary<BoardCfg, List<TabItem>> _tabs = new Dictionary<BoardCfg, List<TabItem>>();

        public MLMainWindow()
        {
            InitializeComponent();
            _log = new MainWindow.ConsoleLogger(mlConsole);
            // Core works from the folder that holds the running executable.
            _core = new Core(_log, System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            cConnectControl.Connect(_core);
            // The callbacks are assigned after Connect and before Init.
            cConnectControl.FWConnectPressed = FWConnectPressed;
            cConnectControl.BoardConnectPressed = BoardConnectPressed;
            cConnectControl.BoardStartPressed = BoardStartPressed;
            cConnectControl.BoardPowerPressed = BoardPowerPressed;
            cConnectControl.Init();
        }

        private void FWConnectPressed()
        {
            if (_core.FW.IsOpened)
            {
                // Boards are closed first, while the link is still open, and only then is the link
                // closed.
                CloseBoards();
                _core.FW.Close();
                _log.WriteLine("Firmware link closed");
            }
            else
            {
                // A failed open is only logged, and the control is still refreshed below.
                try
                {
                    _core.FW.Open(cConnectControl.SerialPortName);
                    _log.WriteLine("Firmware " + _core.FW.VersionStr + " connected on " + cConnectControl.SerialPortName);
                }
                catch (System.Exception ex)
                {
                    _log.WriteLine("ERROR: Firmware link: " + ex.Message);
                }
            }
            cConnectControl.UpdateInterface();
            cConnectControl.UpdateCfgs(false);
        }

        /// <summary>
        /// Opens the board with one tab per data format, or closes it and its tabs.
        /// </summary>
        private void BoardConnectPressed(BoardCfg cfg)
        {
            // A non-null Drv marks the board as open, so the button closes it instead.
            if (cfg.Drv != null)
            {
                CloseBoard(cfg);
                return;
            }
            // When Core cannot open the board, no tabs are created and nothing is recorded.
            if (!_core.OpenBoard(cfg))
                return;
            List<TabItem> tabs = new List<TabItem>();
            foreach (var f in cfg.Formats)
            {
                DataControl dc = new DataControl();
                dc.SetDataDescription(f, _log);
                // Samples of this format then go to this tab's DataControl.
                f.Reciver = dc;
                TabItem t = new TabItem() { Header = dc.Title, Content = dc };
                cTabs.Items.Add(t);
                tabs.Add(t);
            }
            _tabs[cfg] = tabs;
        }

        private void BoardStartPressed(BoardCfg cfg)
        {
            if (cfg.IsRunning)
                _core.StopBoard(cfg);
            else
                _core.StartBoard(cfg);
        }

        private void BoardPowerPressed(BoardCfg cfg)
        {
            _core.PowerBoard(cfg);
        }

        private void CloseBoard(BoardCfg cfg)
        {
            // Core closes the board even when no tabs are recorded for it.
            _core.CloseBoard(cfg);
            List<TabItem> tabs;
            if (!_tabs.TryGetValue(cfg, out tabs))
                return;
            foreach (var t in tabs)
            {
                ((DataControl)t.Content).OnClosingControl();
                cTabs.Items.Remove(t);
            }
            _tabs.Remove(cfg);
        }

        private void CloseBoards()
        {
            // ToList takes the set of open boards before any of them is closed.
            foreach (var c in _core.Cfgs.Where(c => c.Drv != null).ToList())
                CloseBoard(c);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The order is boards, then the link, then the saved application settings.
            CloseBoards();
            _core.FW.Close();
            Properties.Settings.Default.Save();
        }
    }
}
