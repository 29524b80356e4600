/*
 * Handles the login screen. It reads four entries, rejects empty input and normalizes the server
 * address. It then calls Context.Login and, on success, Context.LoadSettingsAndTheme, before
 * swapping the app's main page for the dashboard. A LoginViewModel serves as the binding context
 * and carries the spinner and picker flags that the page toggles. Every alert text except the
 * forgot-password prompt is looked up in the shared translations.
 */
using System;
using System.Threading.Tasks;
using ProMISe.Custom;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProMISe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private readonly Context context;
        private readonly LoginViewModel loginViewModel;
        private readonly Translations translations;

        public LoginPage(Context context)
        {
            this.context = context;
            this.translations = context.Translations;
            
            loginViewModel = new LoginViewModel(context.Translations);
            
            Logger.Log("Loading login page", ".ctor");
            // The binding context is set before InitializeComponent, so the view model is already
            // in place when the XAML bindings are created.
            BindingContext = loginViewModel;

            InitializeComponent();
        }

        private async Task ShowFieldsMustHaveValueMessage()
        {
            await DisplayAlert(translations["login_failed_alert_title"], translations["login_failed_alert_message"], translations["login_failed_alert_ok"]);
        }
        
        private async Task ShowLoginFailedError()
        {
            await DisplayAlert(translations["login_failed_alert_title_2"], translations["login_failed_alert_message_2"], translations["login_failed_alert_ok_2"]);
        }

        private async void Login_Button_Clicked(object sender, EventArgs e)
        {
            string url = URLEntry.Text;
            string enterprise = EnterpriseEntry.Text;
            string username = UsernameEntry.Text;
            string password = PasswordEntry.Text;

            // Validate that all fields have a value
            if (Util.AnyStringIsNullOrEmpty(new string[] { url, enterprise, username, password }))
            {
                await ShowFieldsMustHaveValueMessage();
                return;
            }

            // Trim url
            url = url.Trim();
            url = url.ToLower();
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "https://" + url;
            }
            url = url.TrimEnd('/');

            ShowSpinner();
            bool loginSucceeded = await context.Login(false, url, enterprise, username, password);
            // The spinner is hidden before settings are loaded, so it only covers the login call.
            HideSpinner();

            if (loginSucceeded)
            {
                bool settingsSucceeded = await context.LoadSettingsAndTheme();

                if (!settingsSucceeded)
                {
                    // A failed settings load shows the same alert as a failed login and keeps the
                    // user on this page.
                    await ShowLoginFailedError();
                    return;
                }
                
                // Replacing MainPage with a new NavigationPage drops this login page from
                // navigation, so going back does not return to it.
                Application.Current.MainPage = new NavigationPage(new DashboardPage(context, false));
            }
            else
            {
                await ShowLoginFailedError();
            }
        }

        private async void Forgot_Password_Clicked(object sender, EventArgs e)
        {
            bool response = await DisplayAlert("Forgot password", "You are about to go to the main promise website to change your password.", "OK", "Cancel");

            // Cancel leaves the page without opening the browser.
            if (!response) return;

            await Browser.OpenAsync("https://account-portal.example?fogetpasswordapp=enterprise");
        }

        private void Email_Login_Dialog_Cancel_Clicked(object sender, EventArgs e)
        {
            loginViewModel.ShowKnownEnterprisesPicker = false;
        }

        private void ShowSpinner()
        {
            loginViewModel.SpinnerActive = true;
        }

        private void HideSpinner()
        {
            loginViewModel.SpinnerActive = false;
        }
    }
}
