/*
 * Code-behind for the MagShift controller view, which only loads its markup.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_MagShift.Views
{
	public partial class ControllerMagShiftView : UserControl
	{
		#region Constructor

		public ControllerMagShiftView()
		{
			InitializeComponent();
		}
		#endregion
    }
}
