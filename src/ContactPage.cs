/*
 * Shows all contacts alphabetically plus the most recently called ones, and lets the user add,
 * edit, delete, search and call them. Both lists live in the view model and are refilled from
 * ContactEntity.Table(); returning from a pushed ContactFormPage triggers OnAppearing, which
 * reloads both. A call refreshes only the recent list, while search refills only the full list and
 * toggles the recent section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Messaging;
using ProMISe.Custom;
using ProMISe.Entities;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProMISe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ContentPage
    {
        /// <summary>
        /// Wraps OnDirectCall so the tapped contact arrives as the command parameter.
        /// </summary>
        public System.Windows.Input.ICommand OnDirectCallCommand { get; set; }

        private readonly Context context;
        private readonly ContactViewModel viewModel;

        public ContactPage(Context context)
        {
            this.context = context;
            InitializeComponent();
            viewModel = new ContactViewModel(context);

            OnDirectCallCommand = new Command<ContactEntity>(OnDirectCall);
            BindingContext = viewModel;
        }


        /// <summary>
        /// Clears before refilling, so repeated appearances and the direct call from OnDelete never
        /// duplicate entries.
        /// </summary>
        protected override void OnAppearing()
        { 
            this.viewModel.AllContactsModel.Clear();
            this.viewModel.RecentCallsModel.Clear();

            foreach (ContactEntity contact in GetAllContacts())
            {
                this.viewModel.AllContactsModel.Add(contact);
            }
            
            foreach (ContactEntity contact in GetRecentContacts())
            {
                this.viewModel.RecentCallsModel.Add(contact);
            }
        }

        private List<ContactEntity> GetAllContacts()
        {
            return ContactEntity.Table()
                .OrderBy(ce => ce.Name, new LowerStringComparer())
                .ToList();
        }

        private List<ContactEntity> GetRecentContacts()
        {
            // Contacts never called are excluded; the rest come newest first, capped at
            // Constants.MaxRecentContacts.
            return ContactEntity.Table()
                .Where(ce => ce.LastCalled != null)
                .OrderByDescending(ce => ce.LastCalled)
                .Take(Constants.MaxRecentContacts)
                .ToList();
        }
        

        private async void OnAdd(object sender, EventArgs eventArgs)
        { 
            // A fresh, unsaved entity; it is stored only if the form's save succeeds.
            await Navigation.PushAsync(new ContactFormPage(this.context, new ContactEntity()));
        }

        private async void OnEdit(object sender, EventArgs eventArgs)
        {
            // The context-menu item carries its contact as CommandParameter.
            ContactEntity selectedContact = (sender as MenuItem).CommandParameter as ContactEntity;
            await Navigation.PushAsync(new ContactFormPage(this.context, selectedContact));
        }

        private void OnDelete(object sender, EventArgs eventArgs)
        { 
            ContactEntity selectedContact = (sender as MenuItem).CommandParameter as ContactEntity;
            selectedContact.Delete();
            // Reloads both lists so the deleted contact disappears from each.
            OnAppearing();
        }

        private void OnDirectCall(ContactEntity contact)
        {
            // Taken before dialing, so LastCalled records when the call was started.
            DateTime now = DateTime.UtcNow;
            
            Logger.Log("Contact clicked: " + contact.Name, "OnDirectCall");

            
            IPhoneCallTask phoneCall = CrossMessaging.Current.PhoneDialer;
            if (phoneCall.CanMakePhoneCall)
            {
                Logger.Log("Phone caller can make phonecall", "OnDirectCall");
                phoneCall.MakePhoneCall(contact.PhoneNumber, contact.Name);
                Logger.Log("Return from phone call", "OnDirectCall");
            }
            else
            {
                Logger.Log("Phone caller cannot make phonecall", "OnDirectCall");
            }

            
            // Runs whether or not the device could place the call, so the contact still moves to
            // the top of the recent list.
            contact.LastCalled = now;
            contact.Save();
            
            // Only the recent list is rebuilt; the full list keeps its current, possibly filtered,
            // content.
            this.viewModel.RecentCallsModel.Clear();
            
            foreach (ContactEntity recentContact in GetRecentContacts())
            {
                this.viewModel.RecentCallsModel.Add(recentContact);
            }
        }

        
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // A cleared search bar may report null, which counts as empty text.
            string newValue = e.NewTextValue ?? string.Empty;
            
            // Visibility changes only on a change of state: typing hides the recent section and
            // clearing the text shows it again.
            if (newValue.Length > 0 && this.viewModel.IsRecentCallsVisible())
            {
                this.viewModel.HideRecentCalls();
            }
            else if (newValue.Length == 0 && ! this.viewModel.IsRecentCallsVisible())
            {
                this.viewModel.ShowRecentCalls();
            }
            
            
            Logger.Log("Performing search! " + e.NewTextValue, "OnTextChanged");
            
            // Matches a case-insensitive substring of the name or a substring of the phone number.
            // Empty text matches every contact, since Contains of an empty string is true, so
            // clearing the search restores the full sorted list.
            List<ContactEntity> results = ContactEntity.Table()
                .Where(ce => ce.Name.ToLower().Contains(newValue.ToLower()) ||  ce.PhoneNumber.Contains(newValue.ToLower()))
                .OrderBy(ce => ce.Name, new LowerStringComparer())
                .ToList();

            this.viewModel.AllContactsModel.Clear();
            foreach (ContactEntity contact in results)
            {
                this.viewModel.AllContactsModel.Add(contact);
            }
        }
    }
}
