/*
 * Drives the demo dashboard end to end. The tests cover tree and time selection, description,
 * photos, sending, drafts, the send queue, the splash page, the logo link and reloading on resume.
 * Results are checked on screen, in the local entities and in what the server recorded.
 * ServerData.Change scopes each server-side alteration to its using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Newtonsoft.Json.Linq;
using ProMISe;
using ProMISe.Entities;
using Stubs.Host;
using Xunit;

namespace App.Tests
{
    public class DashboardTests
    {
        /// <summary>
        /// The file the tests hand to camera and gallery picks; the static constructor writes fixed
        /// bytes to it once.
        /// </summary>
        public static readonly string Photo = Path.Combine(Path.GetTempPath(), "app-tests-photo.png");

        static DashboardTests()
        {
            File.WriteAllBytes(Photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNgiF0IAAFfAP8BlTlRAAAAAElFTkSuQmCC"));
        }

        /// <summary>
        /// The wheel position that puts the number in the middle of a time wheel.
        /// </summary>
        private static string Wheel(int index, int number) => $"scroll {index} {(number + 3) * 42 - 29}";

        /// <summary>
        /// Selects Garden &gt; Mowing under the access point; the send tests expect this choice to
        /// give path "1/3/7".
        /// </summary>
        private static Phone ChooseGardenMowing(Phone phone) => phone.Do("tap TreeLabel", "tap Garden", "tap Mowing", "tap ApplyButton");

        [Fact]
        public void TreeSelectionStartsAtTheAccessPointAndAppliesThePathsNames()
        {
            using Phone phone = Phone.Demo().Do("tap TreeLabel");
            // Lines without "[" are the tree's node buttons, so the picker opens on the access
            // point and lists its children.
            Assert.Equal(new[] { "button Service visit", "button Kitchen", "button Garden", "button Office" },
                phone.Show().Where(line => line.StartsWith("button ") && !line.Contains("[")));

            // Moving into Pruning and back to Garden before Mowing must leave only the final path,
            // with its names joined by " > ".
            phone.Do("tap Garden", "tap Pruning", "tap Garden", "tap Mowing", "tap ApplyButton");
            Assert.Equal("Service visit > Garden > Mowing", phone.Label("TreeLabel"));

            phone.Do("tap TreeLabel", "tap Service visit", "tap Office", "tap CancelButton");
            // Cancel keeps the earlier selection.
            Assert.Equal("Service visit > Garden > Mowing", phone.Label("TreeLabel"));

            phone.Do("tap SettingsButton");
            // The settings show the demo user's access point by name.
            Assert.Equal("Service visit", phone.Label("AccessPointLabel"));
        }

        [Fact]
        public void TimeAppliesTheWheelsAndRollsAnEndBeforeTheStartToTheNextDay()
        {
            // Wheel(0, 22) scrolls to (22 + 3) * 42 - 29 = 1021. Wheels 0 to 3 set a start of
            // 22:30 and an end of 01:15.
            DateTime yesterday = DateTime.Today.AddDays(-1);
            using Phone phone = Phone.Demo().Do("tap TimeButton", $"type DatePicker {yesterday:yyyy-MM-dd}",
                Wheel(0, 22), Wheel(1, 30), Wheel(2, 1), Wheel(3, 15), Wheel(5, 45), "tap ApplyButton");

            Assert.Equal("22:30 - 01:15", phone.Label("TimeLabel"));
            // Because 01:15 is before 22:30, the end date moves one day past the chosen start
            // date.
            Assert.Equal($"{yesterday:dd/MM/yyyy} - {DateTime.Today:dd/MM/yyyy}", phone.Label("DateLabel"));
        }

        [Fact]
        public void DescriptionIsAppliedOrDiscarded()
        {
            using Phone phone = Phone.Demo().Do("tap DescriptionButton", "type DescriptionEditor Leaking tap", "tap ApplyButton");
            Assert.Equal("Leaking tap", phone.Label("DescriptionLabel"));

            // Cancel discards the second edit, so the editor reopens with the applied text.
            phone.Do("tap DescriptionLabel", "type DescriptionEditor Something else", "tap CancelButton", "tap DescriptionLabel");
            Assert.Contains("editor [DescriptionEditor] \"Leaking tap\"", phone.Show());
        }

        [Fact]
        public void PhotosAreAddedUpToTheMaximumAndRemovedOnConfirmation()
        {
            using Phone phone = Phone.Demo().Do("tap PhotoButton", "no", "yes", "tap PhotoButton", "yes", $"file {Photo}", "tap GalleryButton", $"file {Photo}",
                "tap PhotoButton", $"file {Photo}", "tap GalleryButton");
            // The answers and picks end with one more gallery tap, which is refused with "Too many
            // photos". Two camera photos remain, both on screen and as files in
            // Constants.ImageSystemPath.
            Assert.Equal(2, phone.Output.Split('\n').Count(line => line.StartsWith("PERMISSION")));
            Assert.Contains("ALERT Too many photos", phone.Output);
            Assert.Equal(2, phone.Show().Count(line => line.StartsWith("tappable [PhotoLayout")));
            string cameraFolder = Constants.ImageSystemPath;
            Assert.Equal(2, Directory.GetFiles(cameraFolder).Length);

            // Each removal needs a "yes". The first "no" keeps camera photo 0; the gallery photo
            // and one camera photo are then removed, and only one camera file stays on disk.
            phone.Do("pick PhotoLayout 0", "no", "pick GalleryLayout 0", "yes", "pick PhotoLayout 0", "yes");
            Assert.Equal(new[] { "tappable [PhotoLayout 0] PhotoEntityImage" }, phone.Show().Where(line => line.Contains("Layout ")));
            Assert.Single(Directory.GetFiles(cameraFolder));
        }

        [Fact]
        public void DemoSendDeliversTheVisitWithItsPhotoAndOffersTheDemoSite()
        {
            using Phone phone = ChooseGardenMowing(Phone.Demo()).Do("tap TimeButton", Wheel(4, 1), Wheel(5, 5), "tap ApplyButton",
                "tap DescriptionButton", "type DescriptionEditor Cut the grass", "tap ApplyButton",
                "tap PhotoButton", "yes", $"file {Photo}", "tap SendButton", "no");

            JObject sent = Server.LastRegistration();
            JObject registration = (JObject)sent["registration"];
            // Expected values traced: path "1/3/7" from Garden > Mowing; operatorTime 65 from
            // wheels 4 and 5 set to 1 and 5 (1 * 60 + 5); the comment typed; and images 1 for the
            // single camera photo.
            Assert.Equal(("1/3/7", "Cut the grass", 65, 3, 3, 1, 1, 1),
                ((string)registration["path"], (string)registration["comment"], (int)registration["operatorTime"], (int)registration["treeVersion"],
                (int)registration["status"], (int)registration["correctorId"], (int)registration["registratorId"], (int)sent["images"]));
            Assert.EndsWith("Z[UTC]", (string)registration["startDateTime"]);
            Assert.Contains("OPEN URL https://testpromise.vendor.example?appdemo", phone.Output);
            // After a successful send nothing is left in the queue.
            Assert.Empty(EventEntity.List());
        }

        [Fact]
        public void ARefusedVisitIsDroppedAndOneOutsideTheAccessPointBecomesADraft()
        {
            using Phone phone = ChooseGardenMowing(Phone.Demo());
            // Removing the link to node 7 makes the server reject "1/3/7" with ERROR. The app then
            // shows "Invalid registration" and keeps the visit neither queued nor as a draft.
            using (ServerData.Change(data => ((JArray)data["tree"]["linkNodes"]).First(link => (int)link["childId"] == 7).Remove()))
            {
                phone.Do("tap SendButton", "yes");
            }
            Assert.Contains("ALERT Invalid registration", phone.Output);
            Assert.Equal(0, EventEntity.Count() + EventEntity.Count(true));

            ChooseGardenMowing(phone);
            // With access point "1/2", "1/3/7" neither equals it nor starts with "1/2/". The
            // server answers NOT_ALLOWED, and the app keeps the visit as a draft.
            using (ServerData.Change(data => ServerData.User(data, "demo@vendor.example")["accesspoint"] = "1/2"))
            {
                phone.Do("tap SendButton", "yes");
            }
            Assert.Contains("ALERT Not allowed", phone.Output);
            Assert.Equal(1, EventEntity.Count(true));
            Assert.Equal("Drafts: 1", phone.Label("DraftCountLabel"));
        }

        [Fact]
        public void AVisitThatCannotBeSentWaitsInTheQueueUntilTheTimerDeliversIt()
        {
            using Phone phone = Phone.Demo().Do("tap SettingsButton", "toggle WifiOnlySwitch", "back", "tap SendButton", "yes");
            Assert.Equal("To send: 1", phone.Label("QueueCountLabel"));
            // Offering a wireless interface lets the timer deliver the queued visit; clearing the
            // interfaces again stops further sends.
            Machine.Interfaces = () => new[] { new Server.Interface(NetworkInterfaceType.Wireless80211) };
            WaitUntil(() => EventEntity.Count() == 0);
            Machine.Interfaces = Array.Empty<NetworkInterface>;
            // Baseline for checking that the next visit arrives exactly once.
            int delivered = Server.Registrations().Count;

            phone.Do("tap SendButton", "yes");
            Assert.Equal(1, EventEntity.Count());
            // With "down" set, the server aborts every app request, so even with Wi-Fi the visit
            // stays queued through six seconds of timer runs.
            using (ServerData.Change(data => data["down"] = true))
            {
                Machine.Interfaces = () => new[] { new Server.Interface(NetworkInterfaceType.Wireless80211) };
                Thread.Sleep(6000);
                Assert.Equal(1, EventEntity.Count());
            }
            // Machine.Interfaces is still wireless here, so once the server is back the timer
            // delivers the visit and the queue label disappears.
            WaitUntil(() => EventEntity.Count() == 0);
            phone.Host.WaitIdle();
            Assert.Null(phone.Label("QueueCountLabel"));
            Assert.Equal(delivered + 1, Server.Registrations().Count);

            // An event saved directly in the store is also picked up and delivered by the timer.
            new EventEntity { Path = "1/3/7" }.Save();
            WaitUntil(() => EventEntity.Count() == 0);
        }

        /// <summary>
        /// Polls every 100 ms for up to 150 tries (about 15 seconds), then asserts once more, so a
        /// timeout fails the test.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 150 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void ADraftIsSavedRestoredWithItsPhotoAndRemoved()
        {
            using Phone phone = Phone.Demo().Do("tap DescriptionButton", "type DescriptionEditor Draft one", "tap ApplyButton",
                "tap GalleryButton", $"file {Photo}", "tap SaveDraftButton");
            // Saving a draft clears the form, so the description label is gone.
            Assert.Equal("Drafts: 1", phone.Label("DraftCountLabel"));
            Assert.Null(phone.Label("DescriptionLabel"));

            // Opening a draft over an unsaved form asks first; "yes" replaces it with the draft's
            // description and gallery photo.
            phone.Do("tap DescriptionButton", "type DescriptionEditor Unsaved", "tap ApplyButton", "tap ShowDraftsButton", "pick DraftsList 0", "yes");
            Assert.Contains("ALERT Open draft", phone.Output);
            Assert.Equal("Draft one", phone.Label("DescriptionLabel"));
            Assert.Single(phone.Show(), line => line.StartsWith("tappable [GalleryLayout 0]"));

            // Removing the restored draft also deletes its photos.
            phone.Do("tap RemoveButton", "yes");
            Assert.Equal(0, EventEntity.Count(true));
            Assert.Empty(PhotoEntity.List());
            Assert.Null(phone.Label("DraftCountLabel"));

            // A draft with only a path and one photo cannot be opened. Afterwards one draft and no
            // photos remain.
            var withoutTimes = new EventEntity { IsDraft = true, Path = "1/3/7" };
            withoutTimes.Save();
            new PhotoEntity { EventId = withoutTimes.Id, Bytes = new byte[] { 1 } }.Save();
            phone.Do("tap SaveDraftButton", "tap ShowDraftsButton", "pick DraftsList 0", "yes");
            Assert.Contains("ALERT Draft could not be opened", phone.Output);
            Assert.Equal(1, EventEntity.Count(true));
            Assert.Empty(PhotoEntity.List());
        }

        [Fact]
        public void ARestoredDraftIsSent()
        {
            using Phone phone = ChooseGardenMowing(Phone.Demo()).Do("tap SaveDraftButton", "tap ShowDraftsButton", "pick DraftsList 0", "tap SendButton", "no");

            // The restored draft is sent with its path and is no longer kept as a draft.
            Assert.Equal("1/3/7", (string)Server.LastRegistration()["registration"]["path"]);
            Assert.Equal(0, EventEntity.Count(true));
        }

        [Fact]
        public void TheSplashShowsOnceAndLeadsToTheSettings()
        {
            using (Phone phone = Phone.Start().Do("tap DemoButton"))
            {
                // On a fresh start, the demo splash shows only a background and the Enter button;
                // "yes" after Enter leads to the settings.
                Assert.Equal(new[] { "PAGE Demo registration", "background image of 69 bytes", "button [EnterButton] Enter" }, phone.Show());
                phone.Do("tap EnterButton", "yes");
                Assert.IsType<SettingsPage>(phone.Host.CurrentPage);
            }

            using Phone restarted = Phone.Start(emptyAppData: false);
            // Started again with the existing app data, the splash is not shown.
            Assert.DoesNotContain("button [EnterButton] Enter", restarted.Show());
        }

        [Theory]
        [InlineData("www.vendor.example", false, "https://www.vendor.example/")]
        [InlineData("", false, "https://www.vendor.example/")]
        [InlineData("http://example.org/site", false, "http://example.org/site")]
        [InlineData("http://example.org/site", true, "https://www.vendor.example/")]
        public void TheLogoOpensTheAppInitLink(string logoUrl, bool appInitFailed, string opened)
        {
            // The demo run stores the app init with this logoUrl. The second start then reads it,
            // with the server down when appInitFailed is true. A bare host name, an empty link and
            // a failed app init all open the default site; only a full URL with a working init is
            // opened as given.
            using (ServerData.Change(data => data["appInit"]["logoUrl"] = logoUrl))
            {
                Phone.Demo().Dispose();
                using (ServerData.Change(data => data["down"] = appInitFailed))
                using (Phone phone = Phone.Start(emptyAppData: false).Do("tap LogoImage"))
                {
                    // The appended newline makes the assertion match the whole URL, not just a
                    // prefix.
                    Assert.Contains("OPEN URL " + opened + Environment.NewLine, phone.Output);
                }
            }
        }

        [Fact]
        public void ResumeReloadsANewAccessPointAndTreeVersion()
        {
            using Phone phone = Phone.Demo();
            // The server now gives access point "1/2" and tree version 4; a resume must pick up
            // both.
            using (ServerData.Change(data =>
            {
                ServerData.User(data, "demo@vendor.example")["accesspoint"] = "1/2";
                data["tree"]["version"] = 4;
            }))
            {
                phone.Do("resume");
            }

            Assert.Equal("Service visit > Kitchen", phone.Label("TreeLabel"));
            phone.Do("tap SettingsButton");
            // The access point label lists the path's names one per line.
            Assert.Equal(("4", "Service visit" + Environment.NewLine + "Kitchen"), (phone.Label("TreeVersionLabel"), phone.Label("AccessPointLabel")));
        }
    }
}
