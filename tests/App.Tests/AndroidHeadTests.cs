/*
 * Drives the app through a Phone to check three things. A resume right after a camera or gallery
 * pick shows no store update dialog, while a later resume does. The iOS version is parsed from the
 * server data, falling back to 2.0. PostSecure still delivers a raw body after the login token has
 * expired.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Com.Google.Android.Play.Core.Appupdate;
using ProMISe;
using Xunit;

namespace App.Tests
{
    public class AndroidHeadTests
    {
        /// <summary>
        /// Casts the host's Application to the app type to reach its Context, which the tests use
        /// for GetIosVersion and AuthApi.
        /// </summary>
        private static Context Context(Phone phone) => ((ProMISe.App)phone.Host.Application).Context;

        [Fact]
        public void ResumeOffersTheStoresUpdateUnlessTheCameraOrAPermissionPromptJustPausedTheApp()
        {
            using Phone phone = Phone.Demo();
            AppUpdateManagerFactory.OfferImmediateUpdate = true;

            // Each camera and gallery pick leaves and re-enters the app, so these resumes must not
            // offer the update.
            phone.Do("tap PhotoButton", "yes", $"file {DashboardTests.Photo}", "tap GalleryButton", $"file {DashboardTests.Photo}");
            Assert.DoesNotContain("DIALOG", phone.Output);

            // A plain resume offers the update; answering "no" dismisses the dialog.
            phone.Do("resume", "no");
            Assert.Contains("DIALOG New version available: ", phone.Output);
            Assert.Contains("DIALOG dismissed", phone.Output);

            // Answering "yes" starts the update flow; the test fixes type 1 and request 1001.
            phone.Do("resume", "yes");
            Assert.Contains("STORE update flow started (type 1, request 1001)", phone.Output);
        }

        [Theory]
        [InlineData("2.4.1", "2.4.1")]
        [InlineData(null, "2.0")]
        [InlineData("soon", "2.0")]
        public async Task TheIosVersionComesFromTheServerOrIsTwo(string served, string version)
        {
            // The null and "soon" cases both expect 2.0, so a missing or unparsable served value
            // falls back to it.
            using (ServerData.Change(data => data["iosVersion"] = served))
            using (Phone phone = Phone.Start())
            {
                Assert.Equal(new Version(version), await Context(phone).GetIosVersion());
            }
        }

        [Fact]
        public void PostSecureSendsTheBodyAsGivenWithAFreshToken()
        {
            // With a 3 second lifetime and a 3.5 second sleep, the token from login has passed its
            // exp, so PostSecure can only succeed with a newly fetched token.
            using (ServerData.Change(data => data["jwtLifetimeSeconds"] = 3))
            using (Phone phone = Phone.Demo())
            {
                Thread.Sleep(3500);
                string body = "{\"path\":\"1/2/5\",\"comment\":\"raw\",\"registratorId\":1,\"status\":3,"
                    + "\"startDateTime\":\"2026-01-01T10:00:00Z[UTC]\",\"endDateTime\":\"2026-01-01T11:00:00Z[UTC]\"}";
                phone.Host.Run(() => new RawSendService(Context(phone).AuthApi)
                    .PostSecure("https://testpromise.vendor.example/promise-api/api/v1/app/registration/insert", body));

                // The path and comment must come back exactly as sent, showing the body is passed
                // through unchanged.
                Assert.Equal(("1/2/5", "raw"), ((string)Server.LastRegistration()["registration"]["path"], (string)Server.LastRegistration()["registration"]["comment"]));
            }
        }
    }
}
