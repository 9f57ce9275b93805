/*
 * Drives a confirmation dialog for deleting either a profile or an input device, chosen by the
 * constructor used. Each constructor sets one field and leaves the other null, so Name,
 * DeleteMessage and HandleDelete all branch on whether the profile is non-null.
 */
using System.Windows.Input;
using LibEvremex.Database.Model;
using LibMvvm;
using SmartControlLive.Model;
using InputDevice = SmartControlLive.Model.InputDevice;

namespace SmartControlLive.ViewModel {
    public class ConfirmDeleteActionDialogWindowViewModel {
        private readonly SmartControlLiveProfile _smartControlLiveProfile;
        private readonly InputDevice _inputDevice;

        public ConfirmDeleteActionDialogWindowViewModel(SmartControlLiveProfile smartControlLiveProfile) {
            _smartControlLiveProfile = smartControlLiveProfile;
        }

        public ConfirmDeleteActionDialogWindowViewModel(InputDevice inputDevice) {
            _inputDevice = inputDevice;
        }

        public string Name => _smartControlLiveProfile != null ? _smartControlLiveProfile.Name : _inputDevice.Name;

        public string DeleteMessage => _smartControlLiveProfile != null ? "Are you sure you want to delete the folowing preset:" : "Are you sure you want to delete the folowing input device:";

        public ICommand Delete => new DelegateCommand(HandleDelete);

        public ICommand Cancel => new DelegateCommand(HandleCancel);

        /// <summary>
        /// The removal request is raised before the close event; Cancel raises only the close
        /// event.
        /// </summary>
        private void HandleDelete() {
            if (_smartControlLiveProfile != null) {
                SystemEvents.GetInstance.SmartControlLiveProfileRemoveRequest.Raise(_smartControlLiveProfile);
            }
            else {
                SystemEvents.GetInstance.RemoveInputDeviceRequest.Raise(_inputDevice);
            }

            SystemEvents.GetInstance.CloseConfirmDeleteActionDialogWindow.Raise(new object());
        }

        private void HandleCancel() {
            SystemEvents.GetInstance.CloseConfirmDeleteActionDialogWindow.Raise(new object());
        }
    }
}
