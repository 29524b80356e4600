using System.Collections.ObjectModel;

using ProMISe.Entities;

namespace ProMISe
{
    /// <summary>
    /// A group object that contains contact entities under an observable group name.
    /// </summary>
    public class GroupedContactModel : ObservableCollection<ContactEntity>
    {
        public ObservableGroupName ObservableGroupName { get; set; }

        /// <summary>
        /// The name is wrapped so a later rename notifies bound views.
        /// </summary>
        public GroupedContactModel(string groupName)
        {
            ObservableGroupName = new ObservableGroupName(groupName);
        }
    }
}
