using System.ComponentModel;

namespace ProMISe
{
    /// <summary>
    /// The phone book's two lists; their group names follow a language change.
    /// </summary>
    public class ContactViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Recent calls start out visible.
        /// </summary>
        private bool recentCallsVisible = true;

        public ContactViewModel(Context context)
        {
            Translations = context.Translations;
            AllContactsModel = new GroupedContactModel(Translations["contacts_all_contacts"]);
            RecentCallsModel = new GroupedContactModel(Translations["contacts_recent_calls"]);
            // This handler is never removed, so Translations keeps this view model alive. The keys
            // must match the ones read at construction.
            Translations.LanguageChanged += languageId =>
            {
                AllContactsModel.ObservableGroupName.GroupName = Translations["contacts_all_contacts"];
                RecentCallsModel.ObservableGroupName.GroupName = Translations["contacts_recent_calls"];
            };
        }

        public Translations Translations { get; private set; }

        public GroupedContactModel AllContactsModel { get; }

        public GroupedContactModel RecentCallsModel { get; }

        public bool RecentCallsVisible
        {
            get => recentCallsVisible;
            // Only ShowRecentCalls and HideRecentCalls set this, and each call notifies listeners
            // even when the value does not change.
            private set
            {
                recentCallsVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecentCallsVisible)));
            }
        }

        public bool IsRecentCallsVisible()
        {
            return RecentCallsVisible;
        }

        public void ShowRecentCalls()
        {
            RecentCallsVisible = true;
        }

        public void HideRecentCalls()
        {
            RecentCallsVisible = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
