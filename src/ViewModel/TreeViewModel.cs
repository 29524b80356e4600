/*
 * View model that takes Translations from the given Context once, at construction, and exposes
 * them read-only.
 */
namespace ProMISe.ViewModel
{
    public class TreeViewModel
    {
        public TreeViewModel(Context context)
        {
            Translations = context.Translations;
        }

        public Translations Translations { get; private set; }
    }
}
