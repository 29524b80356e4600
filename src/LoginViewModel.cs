using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ProMISe
{
    /// <summary>
    /// View state of the three sign-in pages.
    /// </summary>
    public class LoginViewModel : INotifyPropertyChanged
    {
        private bool spinnerActive;
        private bool showKnownEnterprisesPicker;

        public LoginViewModel(Translations translations)
        {
            Translations = translations;
        }

        public Translations Translations { get; }

        /// <summary>
        /// The collection is created once and never replaced, so bindings to it stay valid while
        /// items change.
        /// </summary>
        public ObservableCollection<EmailLoginInfo> EmailLoginInfoCollection { get; } = new ObservableCollection<EmailLoginInfo>();

        /// <summary>
        /// Raises no change notification, so bindings don't see assignments made in code.
        /// </summary>
        public EmailLoginInfo SelectedEmailLoginInfo { get; set; }

        public bool SpinnerActive
        {
            get => spinnerActive;
            // Notifies on every set, even when the value is unchanged.
            set { spinnerActive = value; OnPropertyChanged(); }
        }

        public bool ShowKnownEnterprisesPicker
        {
            get => showKnownEnterprisesPicker;
            set { showKnownEnterprisesPicker = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
