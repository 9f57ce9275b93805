/*
 * Used as a message filter, it swallows key-down messages before dispatch and passes every other
 * message.
 */
using System.Windows.Forms;

namespace SmartControlLive.Model.RawInput
{
    public class PreMessageFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            if(m.Msg == (int)RawKeyboardMessage.WM_KEYDOWN)
            {
                return true;
            }

            return false;
        }
    }
}
