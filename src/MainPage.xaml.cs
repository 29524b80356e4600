/*
 * Serves as the login start page: two buttons push a username or email login page that shares this
 * page's context, and a third signs in directly with demo credentials. On the demo path the view
 * model's SpinnerActive flag is raised while context.Login is awaited. On success it enables demo
 * mode and swaps in a dashboard; on failure it shows a translated alert.
 */
using ProMISe.Custom;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProMISe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        private readonly Context context;
        private readonly Translations translations;
        private readonly LoginViewModel loginViewModel;

        public MainPage(Context context)
        {
            this.context = context;
            translations = context.Translations;
            loginViewModel = new LoginViewModel(context.Translations);
            Logger.Log("Loading login page", ".ctor");
            this.BindingContext = loginViewModel;
            InitializeComponent();
        }

        private async void Login_With_Username_Clicked(object sender, EventArgs args)
        {
            Logger.Log("Login with username clicked", nameof(Login_With_Username_Clicked));
            await Navigation.PushAsync(new LoginPage(context));
        }

        private async void Login_With_Email_Address_Clicked(object sender, EventArgs args)
        {
            Logger.Log("Login with email address clicked", nameof(Login_With_Email_Address_Clicked));
            await Navigation.PushAsync(new LoginWithEmailPage(context));
        }

        private async System.Threading.Tasks.Task ShowLoginFailedError()
        {
            // Title, message and button text are all looked up by key in the context's
            // translations.
            await DisplayAlert(translations["login_failed_alert_title_2"], translations["login_failed_alert_message_2"], translations["login_failed_alert_ok_2"]);
        }

        private async void Demo_Button_Clicked(object sender, EventArgs e)
        {
            Logger.Log("Demo button clicked!", nameof(Demo_Button_Clicked));

            var promiseUrl = Constants.DemoPromiseUrl;
            var enterprise = Constants.DemoEnterprise;
            var user = Constants.DemoUser;
            var password = Constants.DemoUserPassword;

            ShowSpinner();
            bool success = await context.Login(true, promiseUrl, enterprise, user, password);
            // The spinner is cleared before branching, so it is off both before the alert and
            // before the page switch.
            HideSpinner();

            if (success)
            {
                // Set before the dashboard is built, so its constructor already sees demo mode on
                // the shared context.
                context.DemoMode = true;
                // Replacing MainPage rather than pushing drops the login pages from navigation, so
                // back cannot return here.
                App.Current.MainPage = new NavigationPage(new DashboardPage(context, false));
            }
            else
            {
                await ShowLoginFailedError();
            }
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
