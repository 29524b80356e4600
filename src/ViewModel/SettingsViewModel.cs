/*
 * Exposes settings for a settings screen, mostly as pass-throughs to the shared Context. Changing
 * the language runs three Translations calls in a fixed order and logs rather than rethrows any
 * failure. IsWifiOnly is written to the context and saved on every assignment. TreeVersion and
 * AccessPoint are kept only in this object; each set is logged and raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ProMISe.Custom;
using ProMISe.Entities;
using ProMISe.Json;
using Xamarin.Essentials;

namespace ProMISe.ViewModel {
    public class SettingsViewModel : INotifyPropertyChanged {
        /// <summary>
        /// Read once, when the instance is created, from Xamarin.Essentials VersionTracking.
        /// </summary>
        public string Version { get; } = VersionTracking.CurrentVersion;
        private readonly Context context;

        public SettingsViewModel(Context context) {
            this.context = context;
            Translations = context.Translations;
        }

        public List<LanguageDTO> Languages => context.Translations.Languages;

        /// <summary>
        /// Neither branch raises PropertyChanged for this property or for Translations.
        /// </summary>
        public LanguageDTO SelectedLanguage {
            get => context.Translations.GetLanguage();
            set {
                var translations = context.Translations;
                // An equal language returns before anything is logged or changed.
                if (translations.GetLanguage().Equals(value)) { return; }

                try {
                    Logger.Log($"Setting language: {value}", nameof(SelectedLanguage));
                    // The language, then its two-letter locale, is set before SetTranslations
                    // rebuilds the strings. If a step throws, the exception is only logged, and
                    // any step that already ran stays applied. For example, a null value fails at
                    // value.Locale after SetLanguage has run.
                    translations.SetLanguage(value);
                    translations.SetTwoLetterLanguage(value.Locale);
                    translations.SetTranslations();
                }
                catch (Exception e) {
                    Logger.Log("cannot set language from viewmodel", e,
                    nameof(SelectedLanguage));
                }
            }
        }

        public Translations Translations { get; private set; }

        public string ServerUrl => context.PromiseUrl;

        /// <summary>
        /// Notifies on every assignment, even with the same value, and logs each change.
        /// </summary>
        public int TreeVersion {
            get => treeVersion;
            set {
                treeVersion = value;
                Logger.Log($"Treeversion changed to: {treeVersion}", nameof(TreeVersion));
                OnPropertyChanged();
            }
        }

        public string AccessPoint {
            get => accessPoint;
            set {
                accessPoint = value;
                Logger.Log($"Accesspoint changed to: {accessPoint}", nameof(AccessPoint));
                OnPropertyChanged();
            }
        }
        public string Username => context.Username;
        public string Enterprise => context.Enterprise;

        /// <summary>
        /// Each assignment saves the whole context to the database immediately and raises no
        /// PropertyChanged.
        /// </summary>
        public bool IsWifiOnly {
            get => context.IsWifiOnly;
            set {
                context.IsWifiOnly = value;
                context.SaveToDatabase();
            }
        }

        private int treeVersion;
        private string accessPoint;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
