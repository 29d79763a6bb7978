// Stand-in for sensor-cli.exe, the eMD sensor command line that MainWindow starts from EMDTools. The
// real tool runs only on Windows with the eMD board and can't be had here: this one reads commands
// until exit and answers each by saying that it is a stand-in.
using System;

namespace SensorCli
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("sensor-cli stand-in: the eMD sensor command line can't be had here. Type exit to quit.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
            {
                if (line.Trim().Length > 0)
                    Console.WriteLine("sensor-cli stand-in: '" + line.Trim() + "' is not run, since this is a stand-in.");
            }
        }
    }
}
