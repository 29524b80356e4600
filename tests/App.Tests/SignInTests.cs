/*
 * Drives the login page through demo, user-name and e-mail sign-in, and through restarts that keep
 * app data. Each test checks the page reached, the alerts in the output and the stored settings.
 * The helpers start with empty app data and stop right after the login tap, so each test decides
 * what follows. A test that needs a particular server condition edits the server's data file with
 * ServerData, and the change lasts only for the using block.
 */
using System.Threading;
using ProMISe;
using ProMISe.Entities;
using Xunit;

namespace App.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Leaving out the button text lets Contains match this alert whatever buttons follow it.
        /// </summary>
        private const string LoginFailed = "ALERT Login failed: Logging in was not successful.";

        private static Phone SignInWithUserName(string server, string enterprise, string user, string password)
        {
            // Each value is appended after its entry name to form a type command.
            return Phone.Start().Do("tap UsernameLoginButton", $"type URLEntry {server}", $"type EnterpriseEntry {enterprise}",
                $"type UsernameEntry {user}", $"type PasswordEntry {password}", "tap LoginButton");
        }

        private static Phone SignInWithEmail(string email, string password)
        {
            // EmailLoginButton both opens the e-mail form and submits it, so the helper taps it
            // twice.
            return Phone.Start().Do("tap EmailLoginButton", $"type EmailEntry {email}", $"type EmailPasswordEntry {password}", "tap EmailLoginButton");
        }

        [Fact]
        public void DemoOpensTheDashboardInDemoMode()
        {
            using Phone phone = Phone.Start().Do("tap DemoButton");

            Assert.IsType<DashboardPage>(phone.Host.CurrentPage);
            // Demo mode is stored in the settings, not only shown on screen.
            Assert.True(SettingsEntity.Find().DemoMode);
            Assert.Equal("PAGE Demo registration", phone.Show()[0]);
        }

        /// <summary>
        /// The second case checks that the scheme, the letter case and a trailing slash are
        /// normalised to the same stored URL.
        /// </summary>
        [Theory]
        [InlineData("testpromise.vendor.example")]
        [InlineData("HTTPS://TestPromise.vendor.example/")]
        public void UserNameSignInOpensTheDashboard(string server)
        {
            using Phone phone = SignInWithUserName(server, "Acme", "jan", "secret");

            Assert.IsType<DashboardPage>(phone.Host.CurrentPage);
            SettingsEntity settings = SettingsEntity.Find();
            // Whatever server text was typed, the stored URL is lowercase, uses https and has no
            // trailing slash.
            Assert.Equal((2, "https://testpromise.vendor.example", "1/2", false), (settings.UserId, settings.PromiseUrl, settings.AccessPoint, settings.DemoMode));
            // Sign-in must also store a trust secret, which a later restart uses when the refresh
            // token is refused.
            Assert.False(string.IsNullOrEmpty(settings.TrustSecret));
        }

        [Fact]
        public void UserNameSignInAlertsOnAnEmptyFieldAndAWrongPassword()
        {
            using Phone phone = Phone.Start().Do("tap UsernameLoginButton", "type URLEntry testpromise.vendor.example",
                "type EnterpriseEntry Acme", "type UsernameEntry jan", "tap LoginButton", "yes");
            // The password entry was left empty, so this fill-in alert appears, and the yes
            // command dismissed it.
            Assert.Contains("ALERT Login failed: Please fill in all fields. [OK]", phone.Output);

            phone.Do("type PasswordEntry wrong", "tap LoginButton");
            Assert.Contains(LoginFailed, phone.Output);
            // A wrong password keeps the user on the login page.
            Assert.IsType<LoginPage>(phone.Host.CurrentPage);
        }

        [Fact]
        public void ForgotPasswordOpensTheAccountSiteOnlyAfterConfirming()
        {
            using Phone phone = Phone.Start().Do("tap UsernameLoginButton", "tap ForgotPasswordButton", "no");
            // Answering no to the confirmation must not open any URL.
            Assert.DoesNotContain("OPEN URL", phone.Output);

            phone.Do("tap ForgotPasswordButton", "yes");
            Assert.Contains("OPEN URL https://account-portal.example?fogetpasswordapp=enterprise", phone.Output);
        }

        [Fact]
        public void EmailWithOneAccountOpensTheDashboard()
        {
            using Phone phone = SignInWithEmail("Piet@Tenant.example", "piet123");

            Assert.IsType<DashboardPage>(phone.Host.CurrentPage);
            SettingsEntity settings = SettingsEntity.Find();
            // The e-mail is stored in lowercase as the username, and the URL and enterprise come
            // from the one matching account.
            Assert.Equal((5, "https://tenant.server-one.example", "piet@tenant.example", "Tenant"),
                (settings.UserId, settings.PromiseUrl, settings.Username, settings.Enterprise));
        }

        [Fact]
        public void EmailWithTwoAccountsAsksWhichOneAndFetchesItsToken()
        {
            using Phone phone = SignInWithEmail(" Eva@Shared.example", "eva123");
            // A leading space and capital letters in the address still match two accounts, and -1
            // means no account is picked yet.
            Assert.Contains("picker [AccountPicker] -1: 0 Server One | 1 Server One B", phone.Show());

            phone.Do("tap AccountCancelButton");
            // Cancel removes the account picker from the screen.
            Assert.DoesNotContain(phone.Show(), line => line.StartsWith("picker [AccountPicker]"));

            phone.Do("tap EmailLoginButton", "pick AccountPicker 1", "tap AccountLoginButton");
            Assert.IsType<DashboardPage>(phone.Host.CurrentPage);
            // Picking index 1 signs in to the second account, so that account's user id and
            // enterprise are stored.
            Assert.Equal((9, "Server One B"), (SettingsEntity.Find().UserId, SettingsEntity.Find().Enterprise));
        }

        [Fact]
        public void EmailSignInAlertsOnAnEmptyFieldAndAWrongPassword()
        {
            using Phone phone = Phone.Start().Do("tap EmailLoginButton", "type EmailEntry piet@tenant.example", "tap EmailLoginButton", "yes");
            Assert.Contains("ALERT Login failed: Please fill in all fields. [OK]", phone.Output);

            phone.Do("type EmailPasswordEntry wrong", "tap EmailLoginButton");
            Assert.Contains(LoginFailed, phone.Output);
        }

        /// <summary>
        /// The first case uses an enterprise without app initialisation and the second a user whose
        /// device is not trusted. Both must fail with the same alert.
        /// </summary>
        [Theory]
        [InlineData("NoInit", "nina")]
        [InlineData("Acme", "tom")]
        public void SignInFailsWithoutAppInitOrWhenTheDeviceIsNotTrusted(string enterprise, string user)
        {
            using Phone phone = SignInWithUserName("testpromise.vendor.example", enterprise, user, "secret");

            Assert.Contains(LoginFailed, phone.Output);
            Assert.IsType<LoginPage>(phone.Host.CurrentPage);
        }

        [Fact]
        public void RestartOpensTheDashboardAndRefreshesTheDroppedToken()
        {
            // Dispose ends the first process but keeps AppData, so the stored tokens are still
            // there for the restart.
            SignInWithUserName("testpromise.vendor.example", "Acme", "jan", "secret").Dispose();
            string refreshToken = SettingsEntity.Find().RefreshToken;

            using Phone phone = Phone.Start(emptyAppData: false);

            // The output begins with the dashboard page, so no login page was shown first.
            Assert.StartsWith("PAGE New registration", phone.Output);
            Assert.IsType<DashboardPage>(phone.Host.CurrentPage);
            // A new refresh token shows that the restart refreshed the session instead of reusing
            // the stored token.
            Assert.NotEqual(refreshToken, SettingsEntity.Find().RefreshToken);
        }

        [Fact]
        public void RestartSignsInWithTheTrustedDeviceWhenTheRefreshTokenIsRefused()
        {
            SignInWithUserName("testpromise.vendor.example", "Acme", "jan", "secret").Dispose();
            string secret = SettingsEntity.Find().TrustSecret;

            // The server refuses jan's refresh token only while this block runs, and the data file
            // is restored before the check below.
            using (ServerData.Change(data => ServerData.User(data, "jan@acme.example")["refuseRefresh"] = true))
            using (Phone phone = Phone.Start(emptyAppData: false))
            {
                Assert.IsType<DashboardPage>(phone.Host.CurrentPage);
            }

            // The sign-in with the trusted device replaces the stored trust secret.
            Assert.NotEqual(secret, SettingsEntity.Find().TrustSecret);
        }

        [Fact]
        public void ATokenThatExpiresMidSessionIsRefreshedAndTheRequestRetried()
        {
            // Tokens live for three seconds, so the 3.5-second sleep lets the token from sign-in
            // expire before the resume.
            using (ServerData.Change(data => data["jwtLifetimeSeconds"] = 3))
            using (Phone phone = SignInWithUserName("testpromise.vendor.example", "Acme", "jan", "secret"))
            {
                Thread.Sleep(3500);
                string jwt = SettingsEntity.Find().JwtToken;
                // The access point changes only around the resume, so reading 1/3 afterwards shows
                // that the retried request reached the server after the refresh.
                using (ServerData.Change(data => ServerData.User(data, "jan@acme.example")["accesspoint"] = "1/3"))
                {
                    phone.Do("resume");
                }

                Assert.NotEqual(jwt, SettingsEntity.Find().JwtToken);
                Assert.Equal("1/3", SettingsEntity.Find().AccessPoint);
            }
        }
    }
}
