/*
 * Fills the license text box at construction with LICENSE.txt from the folder of the executing
 * assembly, read as UTF-8, or with a message naming the expected path when that file does not
 * exist.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Controls;

namespace LibEvremexGui.View.License
{
    public partial class LicenseTextBox
    {
        private static readonly string AssemblyLocation = Assembly.GetExecutingAssembly().Location;
        private static readonly string PathToLicenseTxt = Path.Combine(Path.GetDirectoryName(AssemblyLocation), "LICENSE.txt");

        public LicenseTextBox()
        {
            InitializeComponent();
            TextBox_License.Text = File.Exists(PathToLicenseTxt)
                                       ? File.ReadAllText(PathToLicenseTxt, Encoding.UTF8)
                                       : $"Could not load LICENSE.txt\r\nExpected in {PathToLicenseTxt}";
        }
    }
}
