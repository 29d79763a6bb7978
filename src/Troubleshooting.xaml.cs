using System.Windows;

namespace NorraTia
{
    /// <summary>
    /// Interaction logic for Troubleshooting.xaml
    /// </summary>
    public partial class Troubleshooting : Window
    {
        public Troubleshooting()
        {
            InitializeComponent();
        }
    }
}
