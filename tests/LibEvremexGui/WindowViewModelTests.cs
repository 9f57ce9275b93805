/*
 * Checks that the smart control window view model owned by MainViewModel raises PropertyChanged
 * once per actual change of BlurRadius and OverlayVisibility when blur is switched on and off.
 */
using System.Collections.Generic;
using LibEvremexGui.ViewModel;
using Xunit;

namespace Tests.LibEvremexGui
{
    public class WindowViewModelTests
    {
        [Fact]
        public void BlurOnAndOffRaisesEachChangeOnceByName()
        {
            var window = new MainViewModel().SmartControlWindowViewModel;
            var raised = new List<string>();
            window.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

            window.EnableWindowBlur();
            Assert.Equal(5, window.BlurRadius);
            Assert.True(window.OverlayVisibility);

            // BlurRadius already holds 5 here, so setting it again must raise nothing; the
            // expected list of exactly four names confirms this.
            window.BlurRadius = 5;
            window.DisableWindowsBlur();

            Assert.Equal(new[] { "BlurRadius", "OverlayVisibility", "OverlayVisibility", "BlurRadius" }, raised);
            Assert.Equal(0, window.BlurRadius);
        }
    }
}
