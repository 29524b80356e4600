/*
 * Edits a contact's name and phone number through a view model seeded from the entity. The entity
 * is changed and saved only when both fields are filled on save, and either button pops the page.
 */
using System;
using ProMISe.Custom;
using ProMISe.Database.Entities;
using ProMISe.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProMISe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactFormPage : ContentPage
    {

        private readonly ContactFormViewModel formViewModel;
        private readonly ContactEntity contactEntity;

        public ContactFormPage(Context context, ContactEntity contactEntity)
        {
            InitializeComponent();
            this.contactEntity = contactEntity;

            // The fields are copied into the view model, so typing leaves the entity unchanged
            // until OnSave runs.
            this.formViewModel = new ContactFormViewModel(context)
            {
                Name = contactEntity.Name,
                PhoneNumber = contactEntity.PhoneNumber
            };

            BindingContext = this.formViewModel;
        }

        private async void OnSave(object sender, EventArgs eventArgs)
        {
            string name = this.formViewModel.Name;
            string phoneNumber = this.formViewModel.PhoneNumber;
            
            if (Util.AnyStringIsNullOrEmpty(name, phoneNumber))
            {
                await DisplayAlert("Error", "Yes", "No");
                return;
            }

            // Copied back only after the empty check passes; Save then persists the entity,
            // including a new empty one passed in by the contacts page.
            this.contactEntity.Name = name;
            this.contactEntity.PhoneNumber = phoneNumber;
            this.contactEntity.Save();

            await Navigation.PopAsync();
        }

        private async void OnCancel(object sender, EventArgs eventArgs)
        {
            await Navigation.PopAsync();
        }
    }
}
