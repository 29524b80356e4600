using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProMISe.Json;

namespace ProMISe
{
    /// <summary>
    /// The app's texts for the current language. Bindings to the indexer follow a language change,
    /// because SetTranslations raises PropertyChanged for it.
    /// </summary>
    public class Translations : INotifyPropertyChanged
    {
        public delegate void LanguageChangedEventHandler(int languageId);
        public event LanguageChangedEventHandler LanguageChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Context context;
        private string twoLetterLanguage;
        private LanguageDTO language;
        private Dictionary<string, Dictionary<string, string>> translationsByLocale;
        private Dictionary<string, string> translations = new Dictionary<string, string>();
        private Dictionary<string, string> fallbackTranslations = new Dictionary<string, string>();

        public Translations(Context context, List<LanguageDTO> languages, string twoLetterLanguage,
            Dictionary<string, Dictionary<string, string>> translationsByLocale)
        {
            this.context = context;
            Languages = languages ?? new List<LanguageDTO>();
            this.twoLetterLanguage = twoLetterLanguage;
            PickLanguage();
            SetTranslationsByLocale(translationsByLocale);
            SetTranslations();
        }

        /// <summary>
        /// The text in the current locale, else in the fallback locale, else the key itself.
        /// </summary>
        public string this[string key] =>
            translations.TryGetValue(key, out string text) || fallbackTranslations.TryGetValue(key, out text) ? text : key;

        public int LanguageCount => translationsByLocale.Count;

        public List<LanguageDTO> Languages { get; set; }

        public void SetTwoLetterLanguage(string twoLetterLanguage)
        {
            this.twoLetterLanguage = twoLetterLanguage;
            context.TwoLetterLanguage = twoLetterLanguage;
        }

        /// <summary>
        /// The preferred language, else the one of the two-letter language, else the fallback's.
        /// </summary>
        public void PickLanguage()
        {
            language = Languages.FirstOrDefault(l => l.Id == context.PreferredLanguageId)
                ?? Languages.FirstOrDefault(l => l.Locale == twoLetterLanguage)
                ?? Languages.FirstOrDefault(l => l.Locale == Constants.TwoLetterLanguageFallback);
        }

        public void SetTranslationsByLocale(Dictionary<string, Dictionary<string, string>> translationsByLocale)
        {
            this.translationsByLocale = translationsByLocale ?? new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Applies the two-letter language's texts and tells every listener.
        /// </summary>
        public void SetTranslations()
        {
            translations = translationsByLocale.GetValueOrDefault(twoLetterLanguage ?? "") ?? new Dictionary<string, string>();
            fallbackTranslations = translationsByLocale.GetValueOrDefault(Constants.TwoLetterLanguageFallback) ?? new Dictionary<string, string>();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
            LanguageChanged?.Invoke(language?.Id ?? 0);
        }

        public LanguageDTO GetLanguage()
        {
            return language;
        }

        /// <summary>
        /// The choice is stored in the settings row, so it is picked again after a restart.
        /// </summary>
        public void SetLanguage(LanguageDTO language)
        {
            this.language = language;
            context.PreferredLanguageId = language.Id;
            context.TwoLetterLanguage = language.Locale;
            context.SaveToDatabase();
        }
    }
}
