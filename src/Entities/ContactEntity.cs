/*
 * Maps a row of the SQLite table "Contacts" to a name, a phone number and a last-called time, each
 * bound to its own column, and declares a PropertyChanged event raised through a helper that
 * supplies the calling member's name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ProMISe.Custom;
using ProMISe.Database.Entities;
using SQLite;

namespace ProMISe.Entities {
    [Table("Contacts")]
    public class ContactEntity : Entity<ContactEntity>, IEntity, INotifyPropertyChanged {
        [Column("name")]
        public string Name { get; set; }

        [Column("phone_number")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Nullable, so a row can hold no value in this column.
        /// </summary>
        [Column("last_called")]
        public DateTime? LastCalled { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(
            [CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(propertyName));
        }
    }
}
