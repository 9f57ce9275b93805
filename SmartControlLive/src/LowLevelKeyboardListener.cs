/*
 * Turns raw keyboard press and release events into one-key or two-key shortcuts. The constructor
 * attaches raw input to the window's handle and subscribes the tracker, but leaves input disabled
 * until Enable is called. On presses, the tracker records the first and second distinct keys and
 * raises OnKeyboardKeyDown for each. On releases, once the first key and any second key are both
 * up, it raises OnKeyboardShurtcutPressed, unless a third key was pressed in between. It then
 * resets all tracking state.
 */
using LibEvremex;
using LibEvremex.Database.Model;
using LibEvremex.Framework;
using SmartControlLive.Model.RawInput;
using SmartControlLive.View;
using System;
using System.Windows;
using System.Windows.Input;

namespace SmartControlLive
{
    public class LowLevelKeyboardListener
    {
        private RawInput _rawInput;

        private string _firstKey = string.Empty;
        private string _secondKey = string.Empty;
        private bool IsFirstKeyReleased;
        private bool IsSecondKeyReleased;
        public EventWrapper<KeyboardShortcut> OnKeyboardShurtcutPressed;

        public EventWrapper<string> OnKeyboardKeyDown;

        private bool IsValidShortcutCombination = true;

        public LowLevelKeyboardListener(SmartControlLiveWindow smartControlLiveWindow)
        {
            // EnsureHandle creates the native window handle even if the window has not been shown
            // yet, so raw input can register against it before the UI appears.
            IntPtr mainWindowHandle = new System.Windows.Interop.WindowInteropHelper(smartControlLiveWindow).EnsureHandle();

            _rawInput = new RawInput(mainWindowHandle, false);
            _rawInput.AddMessageFilter();
            _rawInput.KeyPressed += OnKeyPressedTrackShortcut;

            // Raw input starts disabled; it only delivers key events after Enable, which the
            // application context calls once the executor listens to this listener.
            _rawInput.Disable();

            OnKeyboardShurtcutPressed = new EventWrapper<KeyboardShortcut>();
            OnKeyboardKeyDown = new EventWrapper<string>();
        }

        public void Enable()
        {
            _rawInput.Enable();
        }

        private void OnKeyPressed(object sender, RawInputEventArg e)
        {
            Console.WriteLine(e.KeyPressEvent.VKeyName + "   " + e.KeyPressEvent.KeyPressState);
        }

        private void OnKeyPressedTrackShortcut(object sender, RawInputEventArg e)
        {
            // A release may mark only one tracked key per event, through the else-if; releasing
            // any untracked key changes nothing but can still complete the check below.
            if (e.KeyPressEvent.KeyPressState == "BREAK")
            {
                if (e.KeyPressEvent.VKeyName == _firstKey && !IsFirstKeyReleased)
                {
                    IsFirstKeyReleased = true;
                }
                else if (e.KeyPressEvent.VKeyName == _secondKey && !IsSecondKeyReleased)
                {
                    IsSecondKeyReleased = true;
                }

                if (IsFirstKeyReleased)
                {
                    // A one-key shortcut fires as soon as that key is released. A two-key shortcut
                    // fires only when both keys are up, in either order. For example, press Ctrl
                    // and then A, so first is Ctrl and second is A; release A, then release Ctrl,
                    // and (Ctrl, A) is raised on the Ctrl release.
                    if (_secondKey == string.Empty || IsSecondKeyReleased)
                    {
                        if (IsValidShortcutCombination)
                        {
                            OnKeyboardShurtcutPressed.Raise(new KeyboardShortcut(_firstKey, _secondKey));
                        }
                        
                        // The reset also runs for a spoiled combination, so the next press always
                        // starts a fresh shortcut.
                        _firstKey = string.Empty;
                        _secondKey = string.Empty;
                        IsFirstKeyReleased = false;
                        IsSecondKeyReleased = false;
                        IsValidShortcutCombination = true;
                    }
                }
            }
            if (e.KeyPressEvent.KeyPressState == "MAKE")
            {
                // Auto-repeat presses of a held key match none of these branches: the first key
                // equals _firstKey, and the second key equals _secondKey. Repeats therefore
                // neither re-raise key-down nor spoil the combination.
                if (_firstKey == string.Empty && _firstKey != e.KeyPressEvent.VKeyName)
                {
                    _firstKey = e.KeyPressEvent.VKeyName;
                    OnKeyboardKeyDown.Raise(e.KeyPressEvent.VKeyName);
                }
                else if (_firstKey != string.Empty && e.KeyPressEvent.VKeyName != _firstKey && _secondKey == string.Empty)
                {
                    _secondKey = e.KeyPressEvent.VKeyName;
                    OnKeyboardKeyDown.Raise(e.KeyPressEvent.VKeyName);
                }
                else if (e.KeyPressEvent.VKeyName != _firstKey && e.KeyPressEvent.VKeyName != _secondKey)
                {
                    // A third distinct key pressed while both slots are filled, such as
                    // Ctrl+Shift+A, marks the combination invalid. The release sequence still
                    // resets state but raises no shortcut.
                    IsValidShortcutCombination = false;
                }
            }
        }
    }

    public class KeyPressedArgs : EventArgs
    {
        public KeyPressedArgs(Key key)
        {
            KeyPressed = key;
        }

        public Key KeyPressed { get; private set; }
    }
}
