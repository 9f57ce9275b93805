/*
 * Fills the license text box with LICENSE.txt, read as UTF-8 from the executing assembly's folder,
 * or, if no file exists there, with a message that gives the expected path.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
using System.Text;
using Path = System.IO.Path;


namespace LibEvremexGui.View.License
{
    /// <summary>
    /// Interaction logic for LicenseTextBox.xaml
    /// </summary>
    public partial class LicenseTextBox : UserControl
    {
        /// <summary>
        /// Static, so the path is worked out once per process rather than once per control.
        /// </summary>
        private static readonly string AssemblyLocation = Assembly.GetExecutingAssembly().Location;
        private static readonly string PathToLicenseTxt = Path.Combine(Path.GetDirectoryName(AssemblyLocation), "LICENSE.txt");

        public LicenseTextBox()
        {
            InitializeComponent();
            TextBox_License.Text = File.Exists(PathToLicenseTxt)
                ? File.ReadAllText(PathToLicenseTxt, Encoding.UTF8)
                : "Could not load LICENSE.txt\r\nExpected in " + PathToLicenseTxt;
        }

    }
}
