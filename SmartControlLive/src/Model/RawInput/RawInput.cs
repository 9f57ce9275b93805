using System;
using System.Windows.Forms;

namespace SmartControlLive.Model.RawInput
{
    /// <summary>
    /// Receives the raw keyboard input of all keyboards through the messages of the given window
    /// and raises KeyPressed for each key going down or up.
    /// </summary>
    public class RawInput : NativeWindow
    {
        private readonly RawKeyboard _keyboardDriver;
        private readonly PreMessageFilter _filter = new PreMessageFilter();
        private bool _isEnabled = true;

        public event EventHandler<RawInputEventArg> KeyPressed;

        public RawInput(IntPtr parentHandle, bool captureOnlyInForeground)
        {
            AssignHandle(parentHandle);

            _keyboardDriver = new RawKeyboard(parentHandle, captureOnlyInForeground);
            _keyboardDriver.KeyPressed += OnKeyboardDriverKeyPressed;
        }

        /// <summary>
        /// Adds the filter that keeps WM_KEYDOWN from the application's message loop.
        /// </summary>
        public void AddMessageFilter()
        {
            Application.AddMessageFilter(_filter);
        }

        /// <summary>
        /// Raises KeyPressed again. The message filter stays off, so the application's own windows
        /// still get their key messages (the dialogs' text boxes).
        /// </summary>
        public void Enable()
        {
            _isEnabled = true;
        }

        /// <summary>
        /// Stops raising KeyPressed and removes the message filter, so the application gets its
        /// key messages again; the window stays registered for raw input.
        /// </summary>
        public void Disable()
        {
            _isEnabled = false;
            Application.RemoveMessageFilter(_filter);
        }

        protected override void WndProc(ref Message message)
        {
            if (message.Msg == (int)RawKeyboardMessage.WM_INPUT)
            {
                _keyboardDriver.ProcessRawInput(message.LParam);
            }

            base.WndProc(ref message);
        }

        private void OnKeyboardDriverKeyPressed(object sender, RawInputEventArg e)
        {
            if (_isEnabled)
            {
                KeyPressed?.Invoke(this, e);
            }
        }
    }
}
