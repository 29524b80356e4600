/*
 * Group name wrapper whose setter raises change notifications through SetProperty; the constructor
 * sets the field silently without notifying.
 */
using Xamarin.CommunityToolkit.ObjectModel;

namespace ProMISe
{
    public class ObservableGroupName : ObservableObject
    {
        private string groupName;

        public ObservableGroupName(string groupName)
        {
            this.groupName = groupName;
        }

        public string GroupName
        {
            get => groupName;
            set => SetProperty(ref groupName, value);
        }
    }
}
