/*
 * Lists the serial ports that WMI reports as USB devices and that are also active, remembers each
 * port's default baud and the last selected port in the application settings, and shows one
 * BoardCfgControl per board configuration. Connect must run before Init or UpdateInterface,
 * because both read _core. Board controls report their actions through UpdateBoardCfgControlProc,
 * which edits and saves _core.Cfgs or forwards the action to the BoardStartPressed,
 * BoardConnectPressed and BoardPowerPressed delegates set by the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.IO.Ports;

namespace NorraTia
{
    /// <summary>
    /// Interaction logic for ConnectControl.xaml
    /// </summary>
    public partial class ConnectControl : UserControl
    {
        /// <summary>
        /// One known serial port with its baud list and default baud; ToString gives the bare port
        /// name.
        /// </summary>
        class DevString
        {
            public string Name;
            public int[] Baud;
            public int DefBaud;

            public override string ToString()
            {
                return Name;
            }
        };

        /// <summary>
        /// Map from port name to DevString, serialized as "name,defbaud;" per entry, for example
        /// COM3 at 115200 plus COM5 at 0 give "COM3,115200;COM5,0;".
        /// </summary>
        class DevStringSet
        {
            private const string SPLITDEV = ";";
            private const string SPLITBAUD = ",";
            /// <summary>
            /// Shared placeholder returned by Get for unknown names, so callers can read Name
            /// without a null check.
            /// </summary>
            private static DevString EMPTY = new DevString() { Name = "", Baud = new int[] { } };

            public string SaveToString()
            {
                StringBuilder ss = new StringBuilder();
                foreach (var k in _data.Values)
                {
                    ss.Append(k.Name);
                    ss.Append(SPLITBAUD);
                    ss.Append(k.DefBaud.ToString());
                    ss.Append(SPLITDEV);
                }
                return ss.ToString();
            }

            public void RestoreFromString(string s)
            {
                // Trimming the outer separators keeps the trailing ';' written by SaveToString
                // from producing an empty final entry.
                foreach (var ns in s.Trim(SPLITDEV.ToCharArray()).Split(SPLITDEV.ToCharArray()))
                {
                    var ss = ns.Trim(SPLITBAUD.ToCharArray()).Split(SPLITBAUD.ToCharArray());
                    // Entries without exactly one comma, such as "COM3" or "COM3,1,2", are
                    // skipped, and so are empty entries left by ";;".
                    if (ss.Length != 2)
                        continue;
                    int baud;
                    // A failed parse leaves baud at 0, which is stored as the default.
                    int.TryParse(ss[1], out baud);
                    // A port already detected keeps its Baud array and only gets the new default,
                    // while a name found only in the settings is added with an empty baud list.
                    if (_data.Keys.Contains(ss[0]))
                        _data[ss[0]].DefBaud = baud;
                    else
                        _data[ss[0]] = new DevString() { Name = ss[0], DefBaud = baud, Baud = new int[0] };
                }
            }

            public void Add(DevString d)
            {
                 // A second entry with the same name replaces the first.
                 _data[d.Name] = d; 
            }

            public DevString Get(string name)
            {
                if (!_data.Keys.Contains(name))
                    return EMPTY;
                return _data[name];
            }

            private Dictionary<string, DevString> _data = new Dictionary<string, DevString>();
        };

        private Core _core;
        private DevStringSet _devstr = new DevStringSet();

        public ConnectControl()
        {
            InitializeComponent();
            // The XAML header text is captured once so that UpdateInterface appends the firmware
            // version to it rather than to an earlier version string.
            _fwverprefix = cFWBox.Header.ToString() + " ";
        }

        public void Connect(Core core)
        {
            _core = core;
            UpdateInterface();
        }

        private void cButtonConnectFW_Click(object sender, RoutedEventArgs e)
        {
            FWConnectPressed();
        }

        private void cComboBoxSerialPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also fires when Init sets the initial selection; the port choice and the baud table
            // are written to the settings on every change.
            NorraTia.Properties.Settings.Default.LastSelectedCom = SerialPortName;
            NorraTia.Properties.Settings.Default.DefStringBaud = _devstr.SaveToString();
            UpdateInterface();
        }
        public string SerialPortName
        {
            get
            {
                // Null only when no ports were found.
                if (cComboBoxSerialPorts.Items.Count == 0)
                    return null;
                return cComboBoxSerialPorts.SelectedItem.ToString();
            }
        }

        public Action FWConnectPressed;
        public Action<BoardCfg> BoardStartPressed, BoardConnectPressed, BoardPowerPressed;

        public void Init()
        {
            // When boards cannot be loaded, new configurations cannot be added, but existing ones
            // are still listed.
            if(!_core.LoadBoards())
            {
                cButtonAddConfiguration.IsEnabled = false;
            }
            UpdateCfgs(false);
            using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"")) //get the USB ports, not the wireless ones or the fake ones
            {
                string[] validports = System.IO.Ports.SerialPort.GetPortNames(); //get active serial ports
                foreach (ManagementObject obj in searcher.Get())
                {
                    // Only devices whose caption starts with "USB" count.
                    if (!obj["Caption"].ToString().StartsWith("USB"))
                        continue;
                    foreach (var port in validports)
                    {
                        // Matching the port name followed by ')' keeps "COM1" from matching a
                        // caption ending in "(COM10)"; for example, "USB Serial Device (COM4)"
                        // matches COM4, and the break adds at most one port per device.
                        if (obj["Caption"].ToString().Contains(port + ")"))
                        {
                            cComboBoxSerialPorts.Items.Add(port);
                            _devstr.Add(new DevString() { Name = port });
                            break;
                        }
                    }
                }
            }
            // Restoring after detection attaches the saved default baud to ports that are present
            // now.
            _devstr.RestoreFromString(NorraTia.Properties.Settings.Default.DefStringBaud);
            if (cComboBoxSerialPorts.Items.Count > 0)
            {
                // Get returns EMPTY for a port that was saved but is now absent, and its name is
                // not in the list, so the first port is chosen instead.
                if (cComboBoxSerialPorts.Items.Contains(_devstr.Get(NorraTia.Properties.Settings.Default.LastSelectedCom).Name))
                    cComboBoxSerialPorts.SelectedItem = _devstr.Get(NorraTia.Properties.Settings.Default.LastSelectedCom).Name;
                else
                    cComboBoxSerialPorts.SelectedIndex = 0;
                _core.FW.CanBeOpened = true;
            }
            else
                _core.FW.CanBeOpened = false;
            UpdateInterface();
        }

        public void UpdateInterface()
        {
            // The flash button is disabled while the firmware link is open, and the port can only
            // be changed when a port exists and the link is closed.
            cButtonConnectFW.Content = _core.FW.IsOpened ? "Disconnect" : "Connect";
            cButtonConnectFW.IsEnabled = _core.FW.CanBeOpened;
            cFWBox.Header = _fwverprefix + _core.FW.VersionStr;
            cButtonFlash.IsEnabled = !_core.FW.IsOpened;
            cComboBoxSerialPorts.IsEnabled = _core.FW.CanBeOpened && !_core.FW.IsOpened;
        }

        private string _fwverprefix;

        /// <summary>
        /// Rebuilds every board control in Id order; issave also writes the configuration list to
        /// storage.
        /// </summary>
        public void UpdateCfgs(bool issave)
        {
            cBoardsBox.Children.Clear();
            foreach (var c in _core.Cfgs.OrderBy(c => c.Id))
            {
                BoardCfgControl bcfg = new BoardCfgControl(_core.FW, c, this.UpdateBoardCfgControlProc);
                cBoardsBox.Children.Add(bcfg);
            }

            if (issave)
                _core.Cfgs.Save();
        }

        public void BoardAction(BoardCfgControl.UpdateBoardCfgControlAction a, BoardCfg cfg)
        {
            BoardCfgControl cfgcontrol = null;
            // Compares by reference to find the control that shows this exact configuration
            // object.
            foreach (BoardCfgControl cc in cBoardsBox.Children)
            {
                if (cc.Cfg == cfg)
                {
                    cfgcontrol = cc;
                    break;
                }
            }
            if (cfgcontrol == null)
            {
                _core.Log.WriteLine("Board '" + cfg.Id + "' not found in the list");
                return;
            }
            UpdateBoardCfgControlProc(cfgcontrol, a, cfg);
        }

        private void UpdateBoardCfgControlProc(BoardCfgControl sender, BoardCfgControl.UpdateBoardCfgControlAction a, BoardCfg cfg)
        {
            switch (a)
            {
                // A board with a driver attached goes through the start and connect handlers
                // before its configuration is removed and the list is saved.
                case BoardCfgControl.UpdateBoardCfgControlAction.Delete:
                    if (cfg.Drv != null)
                    {
                        BoardStartPressed(cfg);
                        BoardConnectPressed(cfg);
                        sender.UpdateControls();
                    }
                    _core.Cfgs.Remove(cfg);                    
                    UpdateCfgs(true);
                    break;
                case BoardCfgControl.UpdateBoardCfgControlAction.Settings:
                    _core.Cfgs.Remove(cfg);  //remove while editing so do not need to compare it with the just edited settings
                    ConnectControlCfgWindow cfgwind = new ConnectControlCfgWindow();
                    cfgwind.Set(cfg, _core.Cfgs, _core.Log);
                    // On OK the edited configuration is added and saved; on cancel the original is
                    // put back and the list is rebuilt without saving.
                    if (cfgwind.ShowDialog() == true)
                    {
                        _core.Cfgs.Add(cfgwind.CreateCfg());
                        UpdateCfgs(true);
                    }
                    else
                    {
                        _core.Cfgs.Add(cfg);
                        UpdateCfgs(false);
                    }
                    break;
                case BoardCfgControl.UpdateBoardCfgControlAction.OpenClose:
                    BoardConnectPressed(cfg);
                    sender.UpdateControls();
                    break;
                case BoardCfgControl.UpdateBoardCfgControlAction.Start:
                    BoardStartPressed(cfg);
                    sender.UpdateControls();
                    break;
                // Stop goes through the same handler as Start.
                case BoardCfgControl.UpdateBoardCfgControlAction.Stop:
                    BoardStartPressed(cfg);
                    sender.UpdateControls();
                    break;
                case BoardCfgControl.UpdateBoardCfgControlAction.Power:
                    BoardPowerPressed(cfg);
                    sender.UpdateControls();
                    break;
            }

        }

        private void cButtonAddConfiguration_Click(object sender, RoutedEventArgs e)
        {
            ConnectControlCfgWindow wind = new ConnectControlCfgWindow();
            wind.Set(_core.Boards, _core.Cfgs, _core.Log);
            // Cancelling leaves the configuration list untouched.
            if (wind.ShowDialog() != true)
                return;
            _core.Cfgs.Add(wind.CreateCfg());
            UpdateCfgs(true);
        }

        private void cButtonFlash_Click(object sender, RoutedEventArgs e)
        {
            _core.Flash();
        }

        private void cButtonReset_Click(object sender, RoutedEventArgs e)
        {
            _core.Reset();
        }
    }
}
