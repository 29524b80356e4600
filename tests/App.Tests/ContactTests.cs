/*
 * Builds a phone book through the UI of a demo phone, then checks sorting, editing, deleting,
 * required fields, search, and the recent-calls list by reading rows from the screen and from
 * ContactEntity.
 */
using System.Linq;
using ProMISe.Entities;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    public class ContactTests
    {
        /// <summary>
        /// Each entry must be "name:number"; without a colon, nameAndNumber[1] throws. Every
        /// contact is added through the Add and Save taps.
        /// </summary>
        private static Phone PhoneBook(params string[] contacts)
        {
            Phone phone = Phone.Demo().Do("tap PhoneButton");
            foreach (string contact in contacts)
            {
                string[] nameAndNumber = contact.Split(':');
                phone.Do("tap AddButton", $"type NameEntry {nameAndNumber[0]}", $"type PhoneNumberEntry {nameAndNumber[1]}", "tap SaveButton");
            }
            return phone;
        }

        /// <summary>
        /// Keeps the lines of the given list and returns the text after the first ": ". If a line
        /// has no ": ", IndexOf gives -1 and the substring starts at index 1.
        /// </summary>
        private static string[] Rows(Phone phone, string list) =>
            phone.Show().Where(line => line.StartsWith($"row [{list}] ")).Select(line => line.Substring(line.IndexOf(": ") + 2)).ToArray();

        [Fact]
        public void ContactsAreAddedEditedAndDeletedAndSortedByNameWithoutRegardToCase()
        {
            using Phone phone = PhoneBook("bob:222", "Anna:111", "carl:333");
            // The contacts were entered as bob, Anna, carl and come out ordered by name regardless
            // of case.
            Assert.Equal(new[] { "Anna | 111", "bob | 222", "carl | 333" }, Rows(phone, "ContactsList"));

            // Row 1 (bob) is renamed Bert, then row 0 (Anna) is deleted; Bert still sorts before
            // carl.
            phone.Do("menu ContactsList 1 Edit", "type NameEntry Bert", "tap SaveButton", "menu ContactsList 0 Delete");
            Assert.Equal(new[] { "Bert | 222", "carl | 333" }, Rows(phone, "ContactsList"));
        }

        [Fact]
        public void AContactNeedsANameAndANumber()
        {
            using Phone phone = PhoneBook().Do("tap AddButton", "type NameEntry Anna", "tap SaveButton", "no");

            // Saving without a number raises an error alert; "no" answers it, and nothing is
            // stored.
            Assert.Contains("ALERT Error: Yes [No]", phone.Output);
            Assert.Equal(0, ContactEntity.Count());
        }

        [Fact]
        public void SearchFiltersByNameOrNumberAndHidesTheRecentCalls()
        {
            using Phone phone = PhoneBook("Anna:111", "bob:222", "Carl:123").Do("pick ContactsList 0", "type SearchBar aN");
            Assert.Equal(new[] { "Anna | 111" }, Rows(phone, "ContactsList"));
            Assert.Empty(Rows(phone, "RecentCallsList"));

            // A search can also match numbers: "12" hits only 123.
            phone.Do("type SearchBar 12");
            Assert.Equal(new[] { "Carl | 123" }, Rows(phone, "ContactsList"));

            // Setting the Text to null on the host's UI thread clears the filter, bringing back
            // all three contacts and the recent calls.
            phone.Host.Run(() => ((SearchBar)phone.Host.CurrentPage.FindByName("SearchBar")).Text = null);
            Assert.Equal(3, Rows(phone, "ContactsList").Length);
            Assert.Equal(new[] { "Anna | 111" }, Rows(phone, "RecentCallsList"));
        }

        [Fact]
        public void ACallIsPrintedAndTheRecentCallsShowTheNewestFirst()
        {
            using Phone phone = PhoneBook("a:1", "b:2", "c:3", "d:4", "e:5", "f:6");
            // Calls a through f in order.
            for (int i = 0; i < 6; i++)
            {
                phone.Do($"pick ContactsList {i}");
            }

            Assert.Contains("CALL a 1", phone.Output);
            // Only the five newest calls are listed, newest first, so a drops out of the list.
            Assert.Equal(new[] { "f | 6", "e | 5", "d | 4", "c | 3", "b | 2" }, Rows(phone, "RecentCallsList"));
            // a still keeps its LastCalled time after dropping out of the recent list.
            Assert.NotNull(ContactEntity.Table().First(contact => contact.Name == "a").LastCalled);
        }
    }
}
