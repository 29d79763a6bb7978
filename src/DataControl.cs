using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.IO;

namespace NorraTia
{
    public partial class DataControl : UserControl, ISensorDataReciver
    {
        /// <summary>
        /// The oldest row is dropped only when Count already exceeds this before adding, so the
        /// table holds at most 10001 rows.
        /// </summary>
        const int MAXLISTSIZE = 10000;
        /// <summary>
        /// Milliseconds. SetData only flags a refresh, and the timer redraws at most ten times a
        /// second however fast data arrives.
        /// </summary>
        const int UPDATETIME = 100;


        private System.Collections.ObjectModel.ObservableCollection<SensorData> _sensordata = new System.Collections.ObjectModel.ObservableCollection<SensorData>();
        private DispatcherTimer _timer = new DispatcherTimer();
        private EventHandler _timertickevent;
        private bool _refreshrequired = false;
        private StreamWriter _logfile = null;
        private string _title;

        private bool _istabledisabled = false;
        ILogger _log;

        public DataControl()
        {
            InitializeComponent();
            _timertickevent = new EventHandler(Timer_Tick);
            _timer.Tick += _timertickevent;
            _timer.Interval = new TimeSpan(0, 0, 0, 0, UPDATETIME); //tick every UPDATETIME
            _timer.Start();
      
            UpdateInterface();
        }

        /// <summary>
        /// Refreshes, selects the last row and scrolls to it in one batch, then clears the flag.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_refreshrequired)
            {     
                cList.Items.Refresh();
                cList.SelectedIndex = cList.Items.Count - 1; //scroll list to end
                cList.ScrollIntoView(cList.SelectedItem);
                _refreshrequired = false;
            }            
        }

        /// <summary>
        /// GET only for use in setting tab header text. Source is from from sensor format description.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
        }


        public void Clear()
        {
        }
        
        /// <summary>
        /// Get/Set the Log File textbox to/from a string
        /// </summary>
        private string LogFileName
        {
            get
            {
                return cLogFileText.Text;
            }
            set
            {
                cLogFileText.Text = value;
            }
        }

        // This is where the xml description metadata from the embedded system is exposed.  Sets the initial log file name
        // and initializes the datagrid headings for the sensor columns
        // Table display is disabled for NoDisplayLogOnly

        public void SetDataDescription(SensorDataFormat format, ILogger log)
        {
            _log = log;           
            _title = format.Name;
            // Spaces become underscores, so "Accel Gyro" gives "Accel_Gyro_log.csv". A relative
            // name resolves against the current directory.
            LogFileName = format.Name.Replace(" ", "_") + "_log.csv";

            // Log-only formats start logging at once and never build columns or bind the table.
            if(format.NoDisplayLogOnly)
            {
                cList.Visibility = Visibility.Hidden;
                _istabledisabled = true;
                StartLogging();
                UpdateInterface();
                return;
            } 
                
            GridView listview = new GridView();
            cList.View = listview;

            // Both branches bind the Timestamp property; only the header text differs.
            if (_title.Contains("ICM20789"))
            {
                listview.Columns.Add(new GridViewColumn
                {
                    Header = "Timestamp",
                    DisplayMemberBinding = new Binding("Timestamp")
                });
            }
            else
            {
                listview.Columns.Add(new GridViewColumn
                {
                    Header = "Index",
                    DisplayMemberBinding = new Binding("Timestamp")
                });
            }

              // Column i binds property F{i}, so the third name binds "F2". SensorData must expose
              // one F property per column.
              for (int i = 0; i < format.ColNames.Length; i++)
                {
                    listview.Columns.Add(new GridViewColumn
                    {
                        Header = format.ColNames[i],
                        DisplayMemberBinding = new Binding("F" + i.ToString())
                    });
                }

               cList.ItemsSource = _sensordata;
        }


        //Take incoming data from core and add to logfile or to the data table
        public void SetData(SensorData data)
        {

            //don't add to table if not displaying on a tab
            if (!_istabledisabled)
            {

                //if too many data points, delete oldest
                if(_sensordata.Count > MAXLISTSIZE)
                    _sensordata.RemoveAt(0);
            
                _sensordata.Add(data);
                _refreshrequired = true;       
            }
            
            //add to csv log file, if logging is enabled
            AddToLogFile(data);
        }

        public bool GetCheckboxStatus()
        {
            return false;
        }

        public int GetFSRSetting()
        {
            return 0;
        }

        public void SetYAxis(int val) { }

        //ENABLE DISABLE logging based on state of UI controls
        public void UpdateInterface()
        {
            // Every control state follows from whether a log file is open.
            cButtonEnableLog.Content = _logfile == null ? "Enable" : "Disable";
            cLogFileText.IsEnabled = _logfile == null;
            cButtonBrowseLogFile.IsEnabled = _logfile == null;
        }

        /// <summary>
        /// Open the csv file stream writer
        /// </summary>
        private void StartLogging()
        {
            try
            {
                // StreamWriter overwrites an existing file. On failure _logfile stays null, so the
                // button still offers Enable.
                _logfile = new StreamWriter(LogFileName);
                _log.WriteLine("Log file '" + LogFileName + "' opened.");
            }
            catch (Exception e)
            {
                _log.WriteLine("Open log file error:" + e.Message);
                _logfile = null;
            }
        }


        /// <summary>
        /// Take data structure and add it to the end of the streamwriter
        /// </summary>
        /// <param name="f"></param>
        private void AddToLogFile(SensorData f)
        {
            if (_logfile == null)
                return;

            // Writes one line per sample from SensorData.ToString. Rows may sit in the writer's
            // buffer until Close.
            _logfile.WriteLine(f.ToString());
        }

        /// <summary>
        /// Stop the refresh timer and close the csv file stream writer
        /// </summary>
        public void OnClosingControl()
        {
            _timer.Stop();
            // Must run when the control closes, so buffered rows are written out.
            if (_logfile != null)
            {
                _logfile.Close();
                _logfile = null;
            }
        }

        /// <summary>
        /// Callback from Enable/Disable button press
        /// </summary>
        private void cButtonEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if (_logfile != null)
            {
                _logfile.Close();
                _logfile = null;

                _log.WriteLine("Log file '" + LogFileName + "' closed.");
            }
            else
            {
                StartLogging();
            }
            UpdateInterface();
        }

        //GET SaveFileDialog for log file
        private void cButtonBrowseLogFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();
            saveFileDlg.Filter = "CSV files|*.csv|All files (*.*)|*.*";
            saveFileDlg.DefaultExt = "csv";
            saveFileDlg.AddExtension = true;
            if (saveFileDlg.ShowDialog() != true)
                return;
            // Takes effect on the next Enable. The textbox and this button are disabled while a
            // file is open.
            LogFileName = saveFileDlg.FileName;
        }
    }
}
