/*
 * Tests the settings page end to end. Choosing a language must reach the pages and the tree and
 * must survive a restart with the kept app data. The info labels must show the session, and logout
 * must empty the events, the contacts and the signed-in user while a new sign-in still works.
 */
using System;
using System.Linq;
using ProMISe;
using ProMISe.Entities;
using Xunit;

namespace App.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Signs in by user name and then takes the same two steps that Phone.Demo takes after its
        /// sign-in, so the test ends on the dashboard.
        /// </summary>
        private static Phone SignInAsJan() => Phone.Start().Do("tap UsernameLoginButton", "type URLEntry testpromise.vendor.example",
            "type EnterpriseEntry Acme", "type UsernameEntry jan", "type PasswordEntry secret", "tap LoginButton", "tap EnterButton", "no");

        [Fact]
        public void ChoosingALanguageChangesEveryPageAndTheTreeAndStaysAfterARestart()
        {
            using (Phone phone = SignInAsJan().Do("tap SettingsButton"))
            {
                // Index 0 is selected and English comes first, so picking 1 below switches the app
                // to Dutch.
                Assert.Contains("picker [LanguagePicker] 0: 0 English | 1 Nederlands", phone.Show());

                phone.Do("pick LanguagePicker 1");
                Assert.Equal("PAGE Instellingen", phone.Show()[0]);
                phone.Do("back");
                Assert.Equal(("PAGE Nieuwe registratie", "Servicebezoek > Keuken"), (phone.Show()[0], phone.Label("TreeLabel")));
                phone.Do("tap TreeLabel");
                Assert.Contains("button Schoonmaken", phone.Show());
            }

            using Phone restarted = Phone.Start(emptyAppData: false);
            // The restart keeps AppData, so the saved language has to be read back before the
            // first page shows.
            Assert.Equal(("PAGE Nieuwe registratie", "Servicebezoek > Keuken"), (restarted.Show()[0], restarted.Label("TreeLabel")));
        }

        [Fact]
        public void TheInfoShowsTheSession()
        {
            using Phone phone = SignInAsJan().Do("tap SettingsButton");

            // The access point label puts each tree level on its own line, joined by
            // Environment.NewLine.
            Assert.Equal(new[] { "1.0.0", "https://testpromise.vendor.example", "jan", "Acme", "3", "Service visit" + Environment.NewLine + "Kitchen" },
                new[] { "VersionLabel", "ServerUrlLabel", "UsernameLabel", "EnterpriseLabel", "TreeVersionLabel", "AccessPointLabel" }.Select(phone.Label));
        }

        [Fact]
        public void LogoutClearsEverythingAndSigningInAgainWorks()
        {
            using Phone phone = Phone.Demo().Do("tap SaveDraftButton", "tap SettingsButton", "toggle WifiOnlySwitch", "back", "tap SendButton", "yes",
                "tap PhoneButton", "tap AddButton", "type NameEntry Anna", "type PhoneNumberEntry 0612345678", "tap SaveButton", "back",
                "tap SettingsButton", "tap LogoutLabel", "no");
            // Answering no to the logout question leaves the user on the settings page.
            Assert.IsType<SettingsPage>(phone.Host.CurrentPage);

            phone.Do("tap LogoutLabel", "yes");
            Assert.IsType<MainPage>(phone.Host.CurrentPage);
            // The draft and the contact made above are gone, which shows that logout deleted them.
            // The settings row still exists, but its UserId is cleared.
            Assert.Equal((0, 0, (int?)null), (EventEntity.Table().Count(), ContactEntity.Count(), SettingsEntity.Find().UserId));

            // Demo sign-in works again straight from the main page after logout.
            phone.Do("tap DemoButton");
            Assert.IsType<DashboardPage>(phone.Host.CurrentPage);
        }
    }
}
