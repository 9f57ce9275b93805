/*
 * Presents one input device's key bindings as an expandable group. The constructor subscribes to
 * profile and binding change events, and each event only makes the bound view re-read
 * KeyboardBindings1, which rebuilds the list from InputDeviceBindings.Bindings. The add and remove
 * commands hand their requests on as SystemEvents, each carrying an InputDevice built from this
 * device's vendor id, product id and path. A toggle command flips the expanded state, and the
 * arrow in Name shows that state.
 */
using LibEvremex.Database.Model;
using LibEvremex.Framework;
using LibMvvm;
using SmartControlLive.Model;
using InputDevice = SmartControlLive.Model.InputDevice;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace SmartControlLive.ViewModel
{
	public class InputDeviceInputBindingsViewModel : ObservableObject
	{
		/// <summary>
		/// Static, so every instance of this class shares one expanded state: toggling any device
		/// group toggles all of them, and new groups start expanded.
		/// </summary>
		private static bool _isShowInputBindingsView = true;

		private ObservableCollection<InputDeviceBindingViewModel> _keyboardBindings1;
		public InputDeviceInputBindingsViewModel( InputDeviceBindings inputDeviceBindings )
		{
			this.InputDeviceBindings = inputDeviceBindings;
			_keyboardBindings1 = new ObservableCollection<InputDeviceBindingViewModel>();

			// Neither handler changes data; each announces KeyboardBindings1 so the view reads it
			// again and the getter rebuilds the list.
			SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe( delegate ( object o )
			{
				RaisePropertyChangedEvent( "KeyboardBindings1" );
			} );
			SystemEvents.GetInstance.InputDeviceBindingChanged.Subscribe( delegate ( InputDevice T )
			{
				RaisePropertyChangedEvent( "KeyboardBindings1" );
			} );
		}

		public string Name
		{
			get
			{
				if ( _isShowInputBindingsView )
				{
					// A down arrow marks the expanded state and a right arrow the collapsed one.
					return "⏷ " + InputDeviceBindings.Name;
				}
				else
				{
					return "⏵ " + InputDeviceBindings.Name;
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
				// Name is derived from the flag, so it is announced too; otherwise the arrow would
				// not update.
				RaisePropertyChangedEvent( "Name" );
			}
		}

		private void HandleShowInputBindingsView()
		{
			if ( _isShowInputBindingsView )
			{
				IsShowInputBindingsView = false;
			}
			else
			{
				IsShowInputBindingsView = true;
			}
		}

		public InputDeviceBindings InputDeviceBindings { get; private set; }

		public ICommand AddNewShortcutCommand
		{
			get
			{
				// Each read of a command property returns a new DelegateCommand.
				return new DelegateCommand( HandleAddNewShortcutCommand );
			}
		}
		public ICommand RemoveDeviceCommand
		{
			get
			{
				return new DelegateCommand( HandleRemoveDeviceCommand );
			}
		}
		public ICommand ShowInputBindingsView
		{
			get
			{
				return new DelegateCommand( HandleShowInputBindingsView );
			}
		}
			
		public ObservableCollection<InputDeviceBindingViewModel> KeyboardBindings1
		{
			get
			{
				// The same collection instance is cleared and refilled on every read. Each item
				// gets its position in Bindings, so three bindings are numbered 0, 1 and 2.
				this._keyboardBindings1.Clear();
				int i = 0;
				
				foreach ( KeyboardBinding keyboardBinding in InputDeviceBindings.Bindings )
				{
					this._keyboardBindings1.Add( new InputDeviceBindingViewModel( InputDeviceBindings.VendorId, InputDeviceBindings.ProductId, InputDeviceBindings.DevicePath, keyboardBinding ) { KeyboardBindingListNummer = i++ } );
				}
				return this._keyboardBindings1;
			}
		}

		private void HandleAddNewShortcutCommand()
		{
			// DevicePath goes into DeviceId. Unlike the remove request below, this request carries
			// no Name.
			SystemEvents.GetInstance.ShowAddInputDeviceBindingDialogWindow.Raise( new InputDevice()
			{
				VendorId = this.InputDeviceBindings.VendorId,
				ProductId = this.InputDeviceBindings.ProductId,
				DeviceId = this.InputDeviceBindings.DevicePath
			} );
		}
		private void HandleRemoveDeviceCommand()
		{
			SystemEvents.GetInstance.ShowConfirmDeleteActionForInputDeviceDialogWindow.Raise( new InputDevice()
			{
				Name = this.InputDeviceBindings.Name,
				VendorId = this.InputDeviceBindings.VendorId,
				ProductId = this.InputDeviceBindings.ProductId,
				DeviceId = this.InputDeviceBindings.DevicePath
			} );
		}
	}
}
