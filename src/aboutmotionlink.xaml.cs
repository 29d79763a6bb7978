/*
 * Shows the About window and fills its version text from the running assembly's informational
 * version attribute.
 */
using System.Linq;
using System.Reflection;
using System.Windows;

namespace NorraTia
{
    /// <summary>
    /// Interaction logic for AboutMotionLink.xaml
    /// </summary>
    public partial class AboutMotionLink : Window
    {
        public AboutMotionLink()
        {
            InitializeComponent();

            var attr = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).FirstOrDefault() as AssemblyInformationalVersionAttribute;

            ver_txt.Text = "Version: " + attr.InformationalVersion;
        }
    }
}
