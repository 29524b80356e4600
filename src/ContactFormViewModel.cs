namespace ProMISe
{
    /// <summary>
    /// Form fields for one contact; Name and PhoneNumber raise no change notifications.
    /// </summary>
    public class ContactFormViewModel
    {
        public ContactFormViewModel(Context context)
        {
            Translations = context.Translations;
        }

        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        public Translations Translations { get; private set; }
    }
}
