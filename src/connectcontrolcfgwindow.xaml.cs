/*
 * Dialog for creating a new sensor-board configuration or editing an existing one. One of the two
 * Set overloads must be called before the dialog is shown: the list overload fills the board list
 * and preselects a board, which loads that board's driver through BoardPlugin and uses the
 * driver's default settings; the configuration overload shows only that configuration's board,
 * locked, and uses its stored settings. UpdateBoard rebuilds the settings panel from the settings
 * object's property list and binds each generated control two-way to that object, so edits in the
 * dialog change the object directly. After OK, CreateCfg packs the id text, the selected board and
 * those settings into a new BoardCfg.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace NorraTia
{
    /// <summary>
    /// Interaction logic for ConnectControlCfgWindow.xaml
    /// </summary>
    public partial class ConnectControlCfgWindow : Window
    {
        /// <summary>
        /// Driver loaded for the selected board in new mode; it stays null in edit mode, where the
        /// stored configuration supplies the settings instead.
        /// </summary>
        private BoardBase _currentdrv;
        private BoardCfgCollection _cfgs;
        /// <summary>
        /// A null value here means the dialog is creating a new configuration, and most branches
        /// below choose their behaviour on that.
        /// </summary>
        private BoardCfg _cfg;
        private ILogger _log;

        /// <summary>
        /// References to generated controls, kept so that the interface handler can adjust them;
        /// UpdateBoard replaces them when it rebuilds the panel.
        /// </summary>
        private ComboBox interface_cb;
        private ComboBox odr_cb;
        private ComboBox acc_fsr_cb;
        private ComboBox gyr_fsr_cb;

        //IMU-SPECIFIC SETTINGS
        private ComboBox filter_mode_cb;
        private ComboBox sensor_loc_cb;
        private CheckBox is_press_cb;
        private CheckBox is_compass_cb;

        /// <summary>
        /// Set when the settings expose IsGyroscope or IsAccelerometer, and reset to false at the
        /// start of each UpdateBoard.
        /// </summary>
        private bool is_accel;
        private bool is_gyro;

        private RadioButton lsb_rb;
        private RadioButton dps_rb;

        //GRYO-SPECIFIC SETTINGS
        private ComboBox cb_sec;
        private Label cb_sec_label;

        /// <summary>
        /// Settings object currently shown in the panel; every generated binding uses it as its
        /// source.
        /// </summary>
        BoardBase.SettingsBase s;

        public ConnectControlCfgWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prefers the edited configuration's own settings, then the loaded driver's GetSettings
        /// result, and returns null when neither is available.
        /// </summary>
        private BoardBase.SettingsBase GetSettings()
        {
            if (_cfg != null && _cfg.Settings != null)
            {
                return _cfg.Settings;
            }
            if (_currentdrv != null)
            {
                return _currentdrv.GetSettings();
            }
            return null;
        }

        /// <summary>
        /// Prefers the loaded driver's version over the one stored in the configuration, and
        /// returns an empty string when neither is present.
        /// </summary>
        private string GetScriptVersion()
        {
            if (_currentdrv != null)
            {
                return _currentdrv.Version;
            }
            if (_cfg != null)
            {
                return _cfg.ScriptVersion;
            }
            return string.Empty;
        }

        /// <summary>
        /// Drv is left null, so the new configuration starts without a loaded driver, and the id
        /// typed by the user is made unique against the existing configurations.
        /// </summary>
        public BoardCfg CreateCfg()
        {

            return new BoardCfg
            {
                Id = _cfgs.CreateUniqueId(cTextCfgId.Text),
                Drv = null,
                Info = SelectedBoardInfo,
                IsAutoRun = false,
                Settings = GetSettings()
            };

        }

        /// <summary>
        /// New mode: the board list is filled and left enabled so that the user can pick a board.
        /// </summary>
        public void Set(BoardInfoCollection boards, BoardCfgCollection cfgs, ILogger log)
        {
            cComboBoxBoards.IsEnabled = true;
            _currentdrv = null;
            _cfgs = cfgs;
            _log = log;
            this.Title = "New Sensor Board Settings";

            foreach (var b in boards)
            {
                cComboBoxBoards.Items.Add(b);
            }
            if (cComboBoxBoards.Items.Count != 0)
            {
                // Tries the board remembered from the last OK. Either selection change raises
                // SelectionChanged, and that event runs UpdateBoard.
                var lastboard = boards.Find(Properties.Settings.Default.LastSelectedBoard);
                if (lastboard != null)
                {
                    cComboBoxBoards.SelectedItem = lastboard;
                }
                else
                {
                    cComboBoxBoards.SelectedIndex = 0; // update handled by event
                }
            }
        }

        /// <summary>
        /// Edit mode: the list holds only this configuration's board and is disabled, so the board
        /// cannot be changed.
        /// </summary>
        public void Set(BoardCfg cfg, BoardCfgCollection cfgs, ILogger log)
        {
            _currentdrv = null;
            _cfgs = cfgs;
            _log = log;
            _cfg = cfg;
            this.Title = "Edit Sensor Board Settings";
            cComboBoxBoards.Items.Add(_cfg.Info);
            cComboBoxBoards.SelectedIndex = 0;
            cComboBoxBoards.IsEnabled = false;

            UpdateBoard(); // initial update handled here
        }

        private void filter_mode_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // we change firmware not in settings
        }

        private void sensor_loc_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // we change firmware not in settings
        }

        /// <summary>
        /// Choosing SPI unchecks and disables the pressure and compass boxes and disables the
        /// secondary combobox; choosing any other interface checks and enables compass again. The
        /// null checks are needed because these controls exist only when the settings expose the
        /// matching properties.
        /// </summary>
        private void interface_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BoardBase.SettingsBase s;
            if (_cfg != null)
            {
                s = _cfg.Settings;
            }
            else
            {
                s = _currentdrv.GetSettings();
            }

            //handle interface-dependent settings
            if (is_press_cb != null && interface_cb.SelectedItem.ToString() == "SPI")
            {
                is_press_cb.IsChecked = false;
                is_press_cb.IsEnabled = false;

                // With SPI, the ODR list is rebuilt from the full s.ODR list and its first entry
                // is selected; through the two-way binding, that value is written back to
                // ODRSelected.
                if (odr_cb != null)
                {
                    odr_cb.Items.Clear();
                    foreach (var v in s.ODR)
                    {
                        odr_cb.Items.Add(v);
                    }
                    odr_cb.SelectedIndex = 0;
                }
            }
            if (is_compass_cb != null)
            {
                if (interface_cb.SelectedItem.ToString() == "SPI")
                {
                    is_compass_cb.IsChecked = false;
                    is_compass_cb.IsEnabled = false;
                    if (cb_sec != null)
                    {
                        cb_sec.IsEnabled = false;
                        cb_sec_label.IsEnabled = false;
                    }
                }
                else
                {
                    is_compass_cb.IsChecked = true;
                    is_compass_cb.IsEnabled = true;
                    if (cb_sec != null)
                    {
                        cb_sec.IsEnabled = true;
                        cb_sec_label.IsEnabled = true;
                    }
                }
            }
        }

        private void cComboBoxBoards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateBoard();
        }

        /// <summary>
        /// Only new mode stores the chosen board's name as LastSelectedBoard, which is used by the
        /// next new-mode Set to preselect that board.
        /// </summary>
        private void cButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (_cfg == null && SelectedBoardInfo != null)
                Properties.Settings.Default.LastSelectedBoard = SelectedBoardInfo.Name;
            // For a window opened with ShowDialog, setting DialogResult closes it and returns this
            // value to the caller.
            this.DialogResult = true;
            this.Close();
        }

        private void cButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void cShowFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the board's base folder through the shell, using the configuration's board
                // in edit mode. Any failure, including a missing board, is silently ignored.
                System.Diagnostics.Process.Start((_cfg == null ? SelectedBoardInfo : _cfg.Info).BaseDir);
            }
            catch
            {
            }
        }

        private void cEditScriptButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each class file is opened with its associated program; because the catch sits
                // outside the loop, the first failure skips the remaining files.
                foreach (string file in (_cfg == null ? SelectedBoardInfo : _cfg.Info).FullClassFiles)
                    System.Diagnostics.Process.Start(file);
            }
            catch
            {
            }
        }

        private void SetScriptVersion(string versiontext)
        {
            // no script
        }

        public BoardInfo SelectedBoardInfo
        {
            get
            {
                // Null when the list is empty or when the selected item is not a BoardInfo.
                return (cComboBoxBoards.Items.Count != 0) ? (cComboBoxBoards.SelectedItem as BoardInfo) : null;
            }
        }

        /// <summary>
        /// Rebuilds the settings panel for the selected board and does nothing when no board is
        /// selected.
        /// </summary>
        private void UpdateBoard()
        {
            var b = SelectedBoardInfo;
            if (b == null)
            {
                return;
            }

            // Cleared so that the interface handler cannot touch the previous board's pressure or
            // ODR controls.
            is_press_cb = null;
            odr_cb = null;
            is_gyro = false;
            is_accel = false;

            cInfoText.Text = b.Description;

            cSettingsBox.Children.Clear();



            // Any exception here, such as a plugin compile error or a missing class from
            // BoardPlugin, is logged, and the panel then shows "Error" instead of settings.
            try
            {
                if (_cfg == null)
                {
                    // New mode loads, and possibly compiles, the plugin again on every board
                    // change; the proposed id comes from the driver settings' Id, made unique.
                    _currentdrv = BoardPlugin.Create(b.FullClassFiles, b.ClassName, _log);
                    s = _currentdrv.GetSettings();
                    cTextCfgId.Text = _cfgs.CreateUniqueId(s.Id);
                    SetScriptVersion(_currentdrv.Version);
                }				
                else
                {
                    // Edit mode reuses the stored settings object, so controls bound to it change
                    // the existing configuration directly.
                    s = _cfg.Settings;
                    cTextCfgId.Text = _cfgs.CreateUniqueId(_cfg.Id);
                    SetScriptVersion(_cfg.ScriptVersion);
                }

                // Creates one control per property, chosen by its type: a bool gets a checkbox, an
                // enum gets the interface combobox, and the three known int names get list
                // comboboxes. Any other int property is skipped, and every other type gets a "not
                // supported" label.
                foreach (var pn in s.GetProperties())
                {
                    if (s.GetPropertyType(pn) == typeof(bool))
                    {
                        CheckBox cb = new CheckBox() { Content = s.GetPropertyDescription(pn) };
                        // Matching on property names keeps the pressure and compass boxes
                        // available to the interface handler.
                        if (pn == "IsPressure")
                        {
                            is_press_cb = cb;
                        }
                        if (pn == "IsCompass")
                        {
                            is_compass_cb = cb;
                        }
                        if(pn == "IsGyroscope")
                        {
                            is_gyro = true;
                        }
                        if (pn == "IsAccelerometer")
                        {
                            is_accel = true;
                        }
                        // A two-way binding with the PropertyChanged trigger writes each toggle to
                        // the settings object immediately.
                        Binding bs = new Binding();
                        bs.Source = s;
                        bs.Path = new PropertyPath(pn);
                        bs.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                        bs.Mode = BindingMode.TwoWay;
                        BindingOperations.SetBinding(cb, ToggleButton.IsCheckedProperty, bs);

                        cSettingsBox.Children.Add(cb);
                    }
                    else if (s.GetPropertyType(pn).IsEnum)
                    {
                        // Every enum property is treated as the interface choice and replaces
                        // interface_cb. Only the names I2C, SPI and UART are listed, and only when
                        // the settings mark them as valid.
                        interface_cb = new ComboBox();
                        foreach (var t in Enum.GetNames(s.GetPropertyType(pn)))
                        {
                            if (t == "I2C" && s.isI2Cvalid )
                            { 
                                interface_cb.Items.Add(t);
                            }
                            if (t == "SPI" && s.isSPIvalid )
                            { 
                                interface_cb.Items.Add(t);
                            }
                            if (t == "UART" && s.isUARTvalid )
                            {
                                interface_cb.Items.Add(t);
                            }
                        }
                        // The handler is attached before the selection is set, so the first
                        // selection already applies the SPI rules. Because of that, only the
                        // pressure checkbox of a property listed before this one is affected at
                        // that moment.
                        interface_cb.SelectionChanged += new SelectionChangedEventHandler(interface_cb_SelectionChanged);

                        object ev;
                        // The current enum value is selected by its name. If that name was
                        // filtered out of the list, nothing is selected.
                        s.Get(pn, out ev);
                        interface_cb.SelectedValue = ev.ToString();
                        interface_cb.Width = 150;
                        Binding bs = new Binding();
                        bs.Source = s;
                        bs.Path = new PropertyPath(pn);

                        bs.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                        bs.Mode = BindingMode.TwoWay;
                        BindingOperations.SetBinding(interface_cb, Selector.SelectedItemProperty, bs);

                        StackPanel sp = new StackPanel();
                        sp.Orientation = Orientation.Horizontal;
                        sp.Margin = new Thickness(0);
                        Label l = new Label() { Content = "Interface: " };
                        l.Width = 100;
                        sp.Children.Add(l);
                        sp.Children.Add(interface_cb);

                        cSettingsBox.Children.Add(sp);
                    }
                    else if (s.GetPropertyType(pn) == typeof(int))
                    {
                        // Each list combobox is built only when its value list is not null. The
                        // first entry is selected before the binding exists, and the binding then
                        // applies the property's current value.
                        if (pn == "ODRSelected")
                        {
                            if (s.ODR != null)
                            {
                                odr_cb = new ComboBox();
                                foreach (var v in s.ODR)
                                {
                                    odr_cb.Items.Add(v);
                                }
                                odr_cb.SelectedIndex = 0;
                                odr_cb.Width = 150;
                                {
                                    Binding bs = new Binding();
                                    bs.Source = s;
                                    bs.Path = new PropertyPath(pn);
                                    bs.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                    bs.Mode = BindingMode.TwoWay;
                                    BindingOperations.SetBinding(odr_cb, Selector.SelectedItemProperty, bs);

                                    StackPanel sp = new StackPanel();
                                    sp.Orientation = Orientation.Horizontal;
                                    sp.Margin = new Thickness(0);
                                    Label l = new Label() { Content = "ODR (Hz): " };
                                    l.Width = 100;
                                    sp.Children.Add(l);
                                    sp.Children.Add(odr_cb);

                                    cSettingsBox.Children.Add(sp);
                                }
                            }
                        }
                        else if (pn == "AccelFSRSelected")
                        {
                            if (s.AccelFSR != null)
                            {
                                acc_fsr_cb = new ComboBox();
                                foreach (var v in s.AccelFSR)
                                {
                                    acc_fsr_cb.Items.Add(v);
                                }
                                acc_fsr_cb.SelectedIndex = 0;
                                acc_fsr_cb.Width = 150;
                                {
                                    Binding bs = new Binding();
                                    bs.Source = s;
                                    bs.Path = new PropertyPath(pn);
                                    bs.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                    bs.Mode = BindingMode.TwoWay;
                                    BindingOperations.SetBinding(acc_fsr_cb, Selector.SelectedItemProperty, bs);

                                    StackPanel sp = new StackPanel();
                                    sp.Orientation = Orientation.Horizontal;
                                    sp.Margin = new Thickness(0);
                                    Label l = new Label() { Content = "Accel FSR: " };
                                    l.Width = 100;
                                    sp.Children.Add(l);
                                    sp.Children.Add(acc_fsr_cb);

                                    cSettingsBox.Children.Add(sp);
                                }
                            }
                        }
                        else if (pn == "GyroFSRSelected")
                        {
                            if (s.GyroFSR != null)
                            {
                                gyr_fsr_cb = new ComboBox();
                                foreach (var v in s.GyroFSR)
                                {
                                    gyr_fsr_cb.Items.Add(v);
                                }
                                gyr_fsr_cb.SelectedIndex = 0;
                                gyr_fsr_cb.Width = 150;
                                {
                                    Binding bs = new Binding();
                                    bs.Source = s;
                                    bs.Path = new PropertyPath(pn);
                                    bs.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                    bs.Mode = BindingMode.TwoWay;
                                    BindingOperations.SetBinding(gyr_fsr_cb, Selector.SelectedItemProperty, bs);

                                    StackPanel sp = new StackPanel();
                                    sp.Orientation = Orientation.Horizontal;
                                    sp.Margin = new Thickness(0);
                                    Label l = new Label() { Content = "Gyro FSR: " };
                                    l.Width = 100;
                                    sp.Children.Add(l);
                                    sp.Children.Add(gyr_fsr_cb);

                                    cSettingsBox.Children.Add(sp);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Shows the description followed by the full type name, e.g.
                        // "Gain(System.Double) not supported".
                        cSettingsBox.Children.Add(new Label() { Content = s.GetPropertyDescription(pn) + "(" + s.GetPropertyType(pn).ToString() + ") not supported"  });
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here; a compile error has already been logged in full
                // by BoardPlugin.Create.
                _log.WriteLine(string.Empty);
                _log.WriteLine(ex.Message);
                _log.WriteLine(string.Empty);
                cSettingsBox.Children.Add(new Label() { Content = "Error" });
            }
        }
    }
}
