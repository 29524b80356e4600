namespace ProMISe.ViewModel
{
    /// <summary>
    /// Holds the context's Translations, read once at construction.
    /// </summary>
    public class ClockViewModel
    {
        public ClockViewModel(Context context)
        {
            Translations = context.Translations;
        }

        public Translations Translations { get; private set; }
    }
}
