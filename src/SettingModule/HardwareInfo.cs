/*
 * Holds one device entry for binding in a WPF list. Each setter raises PropertyChanged with its
 * property name so bound views refresh. State is computed from the current-device flag instead of
 * being read from its own field.
 */
using System.ComponentModel;
using System.Windows;

namespace lansaTor.SettingModule
{
    public class HardwareInfo : INotifyPropertyChanged
    {
        private Visibility _state;
        private string _name;
        private string _deviceId;
        /// <summary>
        /// Nonzero marks the current device. Writing this field directly raises no change
        /// notification, unlike the CurrentDevice setter.
        /// </summary>
        public uint _isCurrentDevice;

        /// <summary>
        /// Starts collapsed, so no error shows until a caller sets IsError.
        /// </summary>
        private Visibility isError = Visibility.Collapsed;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public Visibility State
        {
            // Derived only from _isCurrentDevice: any nonzero value, such as 1, gives Visible and
            // 0 gives Hidden. Hidden still reserves layout space, unlike Collapsed.
            get
            {
                if (_isCurrentDevice != 0) 
                    return Visibility.Visible;
                else 
                    return Visibility.Hidden;
            }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public string DeviceId
        {
            get { return _deviceId; }
            set
            {
                _deviceId = value;
                OnPropertyChanged("DeviceId");
            }
        }

        public uint CurrentDevice
        {
            get { return _isCurrentDevice; }
            set
            {
                _isCurrentDevice = value;
                OnPropertyChanged("CurrentDevice");
            }
        }

        public Visibility IsError
        {
            get { return isError; }
            set
            {
                isError = value;
                OnPropertyChanged("IsError");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event for one property name. Handlers are read at call time, so with no
        /// subscribers nothing happens.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
