using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Reflection;


namespace NorraTia
{
    /// <summary>
    /// This is the main FORM of the TipBot GUI.  
    /// Synchorous functions and displays.
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Routes everything to the console box. Tags are ignored, Mask always reads 0 and discards
        /// writes, and WriteLineIf always evaluates and writes its text.
        /// </summary>
        internal class ConsoleLogger : ILogger, ISimpleLogger
        {
            private ConsoleTextBox _tb;
            public const string NAME = "Console";

            public ConsoleLogger(ConsoleTextBox tb)
            {
                _tb = tb;
            }

            public void WriteLine(string text)
            {
                _tb.Add(text);
            }

            public void WriteLine(string line, long tags)
            {
                _tb.Add(line);
            }

            public string Name
            {
                get { return NAME; }
            }

            public void WriteLineIf(Func<string> logstr, long tags)
            {
                _tb.Add(logstr());
            }


            public long Mask
            {
                get { return 0; }
                set { }
            }

            public string GetText()
            {
                return _tb.GetText();
            }
        };

        private ILogger _log;

        public AppDomain MainDomain { get; set; }

        // Initialize the log system in the xaml console text box. 
        public MainWindow()
        {
            InitializeComponent();
            _log = new ConsoleLogger(mwConsole);
        }

        private string emd_fw_file;

        //Show About Motion Link dialog box
        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutMotionLink am = new AboutMotionLink();
            am.Show();
        }

        //Show Release Notes dialog box
        private void RNotes_Click(object sender, RoutedEventArgs e)
        {
            HelpViewer rn = new HelpViewer();
            rn.Show();
        }

        //Show Troubleshooting dialog box
        private void Troubleshooting_Click(object sender, RoutedEventArgs e)
        {
            Troubleshooting tr = new Troubleshooting();
            tr.Activate();
            tr.Show();
        }

        //generic error display and log,  and optional Die
        public void Error(string text, bool isfatal = false)
        {
            // Fatal errors also show a modal message box. Both kinds are logged, and neither stops
            // the application.
            if (isfatal)
                MessageBox.Show(text, "Core error", MessageBoxButton.OK, MessageBoxImage.Error);
            _log.WriteLine("ERROR: " + text);
        }

        Process emd_process;

        // Select Motion Link GUI
        private void cButtonML_Click(object sender, RoutedEventArgs e)
        {
            // Make sure  eMD CLI is not running.  Force close the process if still running when ML Tools launched.
            if (emd_process != null)
            {
                if (!(emd_process.HasExited))
                {
                    emd_process.Kill();
                }

                // Cleared so the next check does not touch a killed process.
                emd_process = null;
            }

            MLMainWindow mlw = new MLMainWindow();
            mlw.Activate();
            mlw.Show();

        }

        //CALLBACK: Get Path and Filename for Browsing of EMD .elf File 
        private void cButtonEMDBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = System.IO.Path.GetFullPath(Directory.GetCurrentDirectory());
            dlg.DefaultExt = ".bin";
            dlg.Filter = "Atmel EMD Firmware (.elf)|EMD*.elf";

            if (dlg.ShowDialog() != true)  //cancel
                return;

            cEMDText.Text = dlg.FileName;
            emd_fw_file = dlg.FileName;
            cButtonFlashEMD.IsEnabled = true;


        }

        //CALLBACK: Select Motion Link software
        private void ML_Software_Click(object sender, RoutedEventArgs e)
        {
            //Rename and disable button for eMD software
            emd_sel_button.Content = "Enable eMD Software";

            //Disable button for Motion Link software
            ml_sel_button.Content = "MotionLink Software";

            //Enable MotionLink grid
            MLgrid.IsEnabled = true;

            //Disable eMD grid;
            EMDgrid.IsEnabled = false;

            //Current focus needs to be forced to MotionLink grid,
            //otherwise tab navigation will bring focus back to
            //eMD software selection
            cButtonML.Focus();
        }

        //CALLBACK: Select eMD software
        private void EMD_Software_Click(object sender, RoutedEventArgs e)
        {
            //Disable button for eMD software
            emd_sel_button.Content = "eMD Software";

            //Rename and enable button for Motion Link software
            ml_sel_button.Content = "Enable MotionLink Software";

            //Disable MotionLink grid;
            MLgrid.IsEnabled = false;

            //Enable eMD grid.
            EMDgrid.IsEnabled = true;

            //Current focus needs to be forced to eMD grid,
            //otherwise tab navigation will bring focus back to
            //Motion Link software selection
            cButtonEMD.Focus();
        }

        //CALLBACK: Open eMD GUI
        private async void cButtonEMD_Click(object sender, RoutedEventArgs e)
        {
            var mainDomain = AppDomain.CurrentDomain;
            Task.Run(() =>
            {
                emd_process = new Process();
                // cmd /k keeps the console open after sensor-cli exits, so the tracked process is
                // cmd.exe, and Kill ends that shell.
                ProcessStartInfo emd_cli_processinfo = new ProcessStartInfo("cmd.exe");
                emd_cli_processinfo.WindowStyle = ProcessWindowStyle.Normal;
                // sensor-cli is resolved relative to EMDTools under the current directory, not the
                // executable's folder.
                emd_cli_processinfo.WorkingDirectory = Directory.GetCurrentDirectory() + "\\EMDTools";
                emd_cli_processinfo.FileName = "cmd.exe";
                emd_cli_processinfo.Arguments = "/k .\\sensor-cli.exe";
                emd_process.StartInfo = emd_cli_processinfo;
                emd_process.Start();


                // Process.Close only releases this object's handle; it does not end the console
                // window.
                mainDomain.ProcessExit += new EventHandler((s, d) =>
                {
                    if (emd_process != null && !(emd_process.HasExited))
                    {
                        emd_process.Close();
                    }


                });

            });

        }

        //CALLBACK: Launch the Flash Atmel EMD Firmware script
        private void cButtonEMDFlash_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The script is looked up beside the executable, while the firmware path is
                // whatever file was browsed.
                string RunningDir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string scriptpath;
                // Quoted so a path containing spaces reaches the script as one argument.
                string fwarg = string.Format("\"{0}\"", emd_fw_file);

                if (!File.Exists(scriptpath = System.IO.Path.Combine(RunningDir, "emd_flash_atmel.bat")))
                    throw new Exception("Script file '" + scriptpath + "' not found.");
                // Also throws when nothing was browsed, since File.Exists returns false for null.
                if (!File.Exists(emd_fw_file))
                    throw new Exception("Firmware file '" + emd_fw_file + "' not found.");

                // run the script hidden and wait for it to finish
                Process p = Process.Start(new ProcessStartInfo(scriptpath, fwarg)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WorkingDirectory = RunningDir
                });
                // Blocks the UI thread until the script ends. UseShellExecute must be false for
                // CreateNoWindow to apply.
                p.WaitForExit();
                int exitcode = p.ExitCode;
                p.Close();
                // A nonzero exit code is the only failure signal; the script's output is not read.
                if (exitcode != 0)
                    throw new Exception("Please check Troubleshooting page for Flash Atmel");

                _log.WriteLine("EMD firmware download to Atmel is complete. Flashed file: " + fwarg);
            }
            catch (Exception ex)
            {
                Error(ex.Message, true);
            }

        }

        //CALLBACK: Close the application
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
