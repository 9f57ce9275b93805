/*
 * Shows the keyboard's bindings as an expandable group with a fixed label. Keyboard binding and
 * profile change events make the view re-read KeyboardBindings1, which rebuilds the list from
 * KeyboardBindings.Bindings. A toggle command flips the shared expanded state, and the add command
 * raises a dialog event.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using LibEvremex.Database.Model;
using LibEvremex.Framework;
using LibMvvm;
using SmartControlLive.Model;
namespace SmartControlLive.ViewModel
{
	public class KeyboardInputBindingsViewModel : ObservableObject
	{
		/// <summary>
		/// Static, so all keyboard groups share one expanded state. This flag is separate from the
		/// one in the input-device group class.
		/// </summary>
		private static bool _isShowInputBindingsView = true;

		private ObservableCollection<KeyboardBindingViewModel> _keyboardBindings1;
		public KeyboardInputBindingsViewModel( KeyboardBindings keyboardBindings )
		{
			KeyboardBindings = keyboardBindings;
			_keyboardBindings1 = new ObservableCollection<KeyboardBindingViewModel>();

			SystemEvents.GetInstance.KeyboardBindingChanged.Subscribe( delegate ( object o )
			{
				RaisePropertyChangedEvent( "KeyboardBindings1" );
			} );
			SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe( delegate ( object o )
			{
				RaisePropertyChangedEvent( "KeyboardBindings1" );
			} );
		}

		public KeyboardBindings KeyboardBindings { get; private set; }

		public string Name
		{
			get
			{
				if ( _isShowInputBindingsView )
				{
					return "⏷ Keyboard";
				}
				else
				{
					return "⏵ Keyboard";
				}
			}
		}
		public bool IsShowInputBindingsView
		{
			get { return _isShowInputBindingsView; }
			set 
			{ 
				_isShowInputBindingsView = value; 
				RaisePropertyChangedEvent( "IsShowInputBindingsView" );
				// The label arrow is derived from the flag, so Name is announced as well.
				RaisePropertyChangedEvent( "Name" );
			}
		}

		private void HandleShowInputBindingsView()
		{
			if (_isShowInputBindingsView)
			{
				IsShowInputBindingsView = false;
			}
			else
			{
				IsShowInputBindingsView = true;
			}
		}

		public ICommand AddNewShortcutCommand
		{
			get
			{
				// Each read returns a new DelegateCommand.
				return new DelegateCommand( HandleAddNewShortcutCommand );
			}
		}
		public ICommand ShowInputBindingsView
		{
			get
			{
				return new DelegateCommand( HandleShowInputBindingsView );
			}
		}
			
		public ObservableCollection<KeyboardBindingViewModel> KeyboardBindings1
		{
			get
			{
				// Rebuilt on every read and numbered from 0 in Bindings order. These items get
				// only the binding, with no vendor, product or path.
				this._keyboardBindings1.Clear();
				int i = 0;
				foreach ( KeyboardBinding keyboardBinding in KeyboardBindings.Bindings )
				{
					this._keyboardBindings1.Add( new KeyboardBindingViewModel( keyboardBinding ) { KeyboardBindingListNummer = i++ } );
				}
				return this._keyboardBindings1;
			}
		}

		private void HandleAddNewShortcutCommand()
		{
			// The event payload is a bare object with no device details.
			SystemEvents.GetInstance.ShowAddKeyboardBindingDialogWindow.Raise( new Object() );
		}

	}
}
