/*
 * Code-behind for the settings screen. It binds the page to a SettingsViewModel built from the
 * shared Context and handles the logout action. On a confirmed logout, it clears the dashboard's
 * handlers before replacing the app's main page with the page that context.Logout() returns.
 */
using System;
using ProMISe.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ProMISe.Json;

namespace ProMISe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        readonly Context context;
        readonly Translations translations;
        readonly DashboardPage mainPage;
        public SettingsViewModel SettingsViewModel { get; }

        public SettingsPage(Context context, DashboardPage mainPage)
        {
            this.context = context;
            this.mainPage = mainPage;
            translations = context.Translations;
            SettingsViewModel = new SettingsViewModel(context);
            BindingContext = SettingsViewModel;
            // BindingContext is set before InitializeComponent, so the XAML bindings resolve
            // against the view model as they are created.
            InitializeComponent();
        }

        async void Handle_Logout_Tapped(object sender, EventArgs e)
        {
            if (await DisplayAlert(translations["settings_logout_alert_title"], translations["settings_logout_alert_message"], translations["settings_logout_alert_logout"], translations["settings_logout_alert_cancel"]))
            {
                mainPage.ClearHandlers();
                Application.Current.MainPage = context.Logout();
            }
        }

        /// <summary>
        /// Rendered as text by its language's Name.
        /// </summary>
        class LanguageItem
        {
            public LanguageDTO LanguageDTO { get; set; }

            public override string ToString()
            {
                return LanguageDTO.Name;
            }
        }
    }
}
