/*
 * Checks that a first start shows exactly the three sign-in buttons, in this order, with their
 * texts in the culture given to the host. The demo button reads the same in both languages.
 */
using Xunit;

namespace App.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("en-US", "Log in with user name", "Log in with e-mail address")]
        [InlineData("nl-NL", "Inloggen met gebruikersnaam", "Inloggen met e-mailadres")]
        public void FirstStartShowsTheThreeSignInButtonsInTheDeviceLanguage(string culture, string userName, string email)
        {
            using Phone phone = Phone.Start(culture: culture);

            Assert.Equal(new[]
            {
                "button [DemoButton] Demo",
                $"button [UsernameLoginButton] {userName}",
                $"button [EmailLoginButton] {email}"
            }, phone.Show().FindAll(line => line.StartsWith("button")));
        }
    }
}
