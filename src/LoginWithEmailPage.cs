/*
 * Signs a user in by email and password. The login button checks the fields, asks the context for
 * the accounts matching the credentials and branches on the count: none shows an error, one logs
 * in at once, several fill a picker in the view model. Choosing from that picker logs in with the
 * selected entry, fetching a token first when it has none. A successful login replaces the
 * application's main page with the dashboard, and the view model's spinner flag is raised around
 * each awaited login call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProMISe.Custom;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProMISe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginWithEmailPage : ContentPage
    {
        private readonly Context context;
        private readonly Translations translations;
        /// <summary>
        /// Holds the picker entries, the selected entry and the spinner and picker flags that the
        /// page binds to.
        /// </summary>
        private readonly LoginViewModel loginViewModel;
        
        public LoginWithEmailPage(Context context)
        {
            this.context = context;
            this.translations = context.Translations;
            this.loginViewModel = new LoginViewModel(context.Translations);
            
            Logger.Log("Loading login page", ".ctor");

            BindingContext = loginViewModel;
            
            InitializeComponent();
        }
        
        private async Task ShowFieldsMustHaveValueMessage() {
            await DisplayAlert(translations["login_failed_alert_title"], translations["login_failed_alert_message"], translations["login_failed_alert_ok"]);
        }

        private async Task ShowLoginFailedError()
        {
            await DisplayAlert(translations["login_failed_alert_title_2"], translations["login_failed_alert_message_2"],
                translations["login_failed_alert_ok_2"]);
        }
        
        // Email login
        private async void Email_Login_Button_Clicked(object sender, EventArgs e)
        {
            // Raw entry text; the email is lower-cased and trimmed only after the empty check.
            string email = EmailEntry.Text;
            string emailPassword = EmailPasswordEntry.Text;
            
            //Check if all fields have a text
            if (Util.AnyStringIsNullOrEmpty(email, emailPassword))
            {
                await ShowFieldsMustHaveValueMessage();
                return;
            }
            
            //Set email to lower
            email = email.ToLower().Trim();
            
            //Show loading animation:
            ShowSpinner();
            
            //Request login to the api server:
            List<EmailLoginInfo> tokensList = await this.context.LoginEmail(email, emailPassword,new List<string>()); 
            
            //Hide loading animation:
            HideSpinner();

            //No results -> show login error
            if (tokensList.Count == 0) 
            {
                await ShowLoginFailedError();
                return;
            }
            
            //Only 1 season found -> login automatically
            if (tokensList.Count == 1)
            {
                // With a single match there is nothing to choose, so that entry is used directly.
                EmailLoginInfo emailLoginInfo = tokensList.First();

                //Show loading animation:
                ShowSpinner();
                                
                // Only a true result leaves this page.
                bool success = await this.context.LoginEmailInfo(emailLoginInfo);
                
                //Hide loading animation:
                HideSpinner();
                
                // Assigning MainPage drops the login page, so back navigation cannot return to it.
                if (success)
                {
                    //On login succes, go to the main page
                    Application.Current.MainPage = new NavigationPage(new DashboardPage(this.context, false));
                }
                else
                {
                    //Show error if the login failed
                    await ShowLoginFailedError();
                    Logger.Log("No success using login info!!", "Email_Login_Button_Clicked");
                }
            }

            // Counts of zero and one are already handled above, so only two or more reach this
            // branch.
            if (tokensList.Count > 1)
            {//Show picker with multiple options
                // Cleared first so entries from an earlier attempt do not linger in the picker.
                this.loginViewModel.EmailLoginInfoCollection.Clear();
                foreach (EmailLoginInfo info in tokensList)
                {
                    this.loginViewModel.EmailLoginInfoCollection.Add(info);
                }
                // Only opens the picker; the login itself waits for
                // Email_Login_Dialog_Login_Clicked.
                this.loginViewModel.ShowKnownEnterprisesPicker = true;
            }
        }
        
        private async void Forgot_Password_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns false for Cancel, which ends the handler without opening the
            // browser.
            if (! await DisplayAlert("Forgot password", "You are about to go to the main promise website to change your password.", "OK", "Cancel")) {
                return;
            }
            await Browser.OpenAsync("https://accounts.example?fogetpasswordapp=email");
        }
        
        // Het kiezen uit een lijst met meerdere account-opties
        private async void Email_Login_Dialog_Login_Clicked(object sender, EventArgs e)
        {
            EmailLoginInfo info = this.loginViewModel.SelectedEmailLoginInfo;
            
            Logger.Log("info: " + info, "Email_Login_Dialog_Login_Clicked");
            
            // With nothing selected the handler does nothing and the picker stays open.
            if (info != null)
            {
                this.loginViewModel.ShowKnownEnterprisesPicker = false;
                
                Logger.Log("Logging in using token: " + (info.JwtToken == null ? "none" : "***"), "Email_Login_Dialog_Login_Clicked");
                
                // An entry may lack a token; one is then requested with the entry's numeric user
                // id and the credentials still in the fields.
                if (info.JwtToken == null)
                {
                    // Lower-cased and trimmed, as for the first lookup.
                    string email = this.EmailEntry.Text?.ToLower().Trim();
                    // The password is passed as typed, without trimming or case change.
                    string password = this.EmailPasswordEntry.Text;
                    
                    // A UserId that does not parse as an integer leaves the token null, which the
                    // check below turns into the login error.
                    if (Int32.TryParse(info.UserId, out int userId))
                    {
                        // Stored on the entry, so a later attempt with the same entry skips this
                        // request.
                        info.JwtToken = await this.context.AuthApi.GetToken(userId, email, password);
                    }
                }
                
                // Reached both when the request returned null and when no request was made; the
                // picker is already closed here.
                if (info.JwtToken == null)
                {
                    await ShowLoginFailedError();
                    return;
                }
                
                //Show loading animation:
                ShowSpinner();
                                
                bool success = await this.context.LoginEmailInfo(info);
                
                //Hide loading animation:
                HideSpinner();
                
                if (success)
                {
                    Application.Current.MainPage = new NavigationPage(new DashboardPage(this.context, false));
                }
                else
                {
                    //Show error if the login failed
                    await ShowLoginFailedError();
                }
            }
                
        }

        private void Email_Login_Dialog_Cancel_Clicked(object sender, EventArgs e)
        {
            // Closes the picker and leaves the fields with their text.
            this.loginViewModel.ShowKnownEnterprisesPicker = false;
        }
        
        private void ShowSpinner()
        {
            this.loginViewModel.SpinnerActive = true;
        }

        private void HideSpinner()
        {
            this.loginViewModel.SpinnerActive = false;
        }
    }
}
