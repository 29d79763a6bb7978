/*
 * Displays one board configuration as a row: its id, its buttons, and a background colour that
 * shows its state. Each button click is passed, with an action code and the configuration, to the
 * callback given to the constructor, and that callback does the actual work. The row never
 * refreshes itself after a click; UpdateControls must be called again before button states and
 * colours reflect a change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorraTia
{
    /// <summary>
    /// Interaction logic for BoardCfgControl.xaml
    /// </summary>
    public partial class BoardCfgControl : UserControl
    {
        /// <summary>
        /// One code per button, passed to the callback so that a single handler can serve every row
        /// and every action.
        /// </summary>
        public enum UpdateBoardCfgControlAction { Settings, OpenClose, Start, Stop, Delete, Power }
        public delegate void UpdateBoardCfgControlProc(BoardCfgControl sender, UpdateBoardCfgControlAction a, BoardCfg cfg);

        /// <summary>
        /// The configuration and firmware objects are read on every UpdateControls call, so changes
        /// made to them elsewhere show up on the next refresh.
        /// </summary>
        BoardCfg _cfg;
        FirmwareInfo _fw;
        UpdateBoardCfgControlProc _proc;

        /// <summary>
        /// State colours for the id box: pale red when the firmware is closed, pale green when a
        /// driver is loaded, pale blue while running, and white otherwise.
        /// </summary>
        Brush _off;
        Brush _on;
        Brush _started;
        Brush _default;

        public BoardCfgControl(FirmwareInfo fw, BoardCfg cfg, UpdateBoardCfgControlProc proc)
        {
            InitializeComponent();

            _cfg = cfg;
            _proc = proc;
            _fw = fw;

            _off = new SolidColorBrush(Color.FromRgb(252, 239, 239));
            _on = new SolidColorBrush(Color.FromRgb(241, 252, 239));
            _default = Brushes.White;
            _started = new SolidColorBrush(Color.FromRgb(239, 243, 252));
            UpdateControls();
        }

        /// <summary>
        /// Settings is enabled only while no driver is loaded, Start only with a driver that is not
        /// running, and Stop only with a running driver; OpenClose follows the firmware's IsOpened.
        /// </summary>
        public void UpdateControls()
        {
            cTextId.Text = _cfg.Id;
            cButtonOpenClose.IsEnabled = _fw.IsOpened;
            cButtonSettings.IsEnabled = _cfg.Drv == null;
            cButtonStart.IsEnabled = _cfg.Drv != null && !_cfg.IsRunning;
            cButtonStop.IsEnabled = _cfg.Drv != null && _cfg.IsRunning;
            // A closed firmware overrides every other state. When it is open, no driver gives
            // white, a running driver gives blue, and an idle driver gives green.
            if (_fw.IsOpened)
            {
                if (_cfg.Drv == null)
                    cTextId.Background = _default;
                else
                    cTextId.Background = _cfg.IsRunning ? _started : _on;
            }
            else
            {
                cTextId.Background = _off;
            }
        }

        public BoardCfg Cfg
        {
            get { return _cfg; }
        }
        public void ClickStart()
        {
        }

        /// <summary>
        /// Stop is sent only when its button is enabled, meaning a driver is loaded and running, so
        /// the callback never gets a Stop in any other state.
        /// </summary>
        public void ClickStop()
        {
            if (cButtonStop.IsEnabled) cButtonStop_Click(null, null);
        }

        private void cButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            // Passing this row along with its configuration lets the callback find and refresh the
            // exact row that was clicked.
            _proc(this, UpdateBoardCfgControlAction.Settings, _cfg);
        }

        private void cButtonOpenClose_Click(object sender, RoutedEventArgs e)
        {
            _proc(this, UpdateBoardCfgControlAction.OpenClose, _cfg);
        }

        private void cButtonStart_Click(object sender, RoutedEventArgs e)
        {
            _proc(this, UpdateBoardCfgControlAction.Start, _cfg);
        }

        private void cButtonStop_Click(object sender, RoutedEventArgs e)
        {
            _proc(this, UpdateBoardCfgControlAction.Stop, _cfg);
        }

        private void cButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            _proc(this, UpdateBoardCfgControlAction.Delete, _cfg);
        }

        private void cButtonPower_Click(object sender, RoutedEventArgs e)
        {
            _proc(this, UpdateBoardCfgControlAction.Power, _cfg);
        }
    }
}
