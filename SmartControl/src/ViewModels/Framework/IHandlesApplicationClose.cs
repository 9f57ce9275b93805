/*
 * Lets a view model react to the application closing; setting Cancel on the CancelEventArgs to
 * true asks that the close not go ahead.
 */
using System.ComponentModel;

namespace SmartControl.ViewModels.Framework
{
    public interface IHandlesApplicationClose
    {
        void HandleApplicationClose(CancelEventArgs e);
    }
}
