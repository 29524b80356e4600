/*
 * Holds the state a main page binds to: counts and drafts read from EventEntity, flags and
 * translations from the shared Context, and three images decoded from base64 strings or taken from
 * bundled files. The constructor fills the backing fields directly, so it raises no notifications.
 * After that, most properties raise PropertyChanged through AutoOnPropertyChanged whenever they
 * are set. Some setters first return if the value is unchanged. The button-text properties come in
 * linked groups: setting an alt text hides the normal text, and each "TextVisible" setter sets its
 * "AltVisible" partner to the opposite value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using ProMISe.Entities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ProMISe.ViewModel {
    public class MainPageViewModel : INotifyPropertyChanged {
        public MainPageViewModel(Context context) {
            this.context = context;

            // ReadyToSendCountVisible is derived once here from the count: 3 gives true, 0 gives
            // false. After construction, the ReadyToSendCount setter keeps the two in step.
            readyToSendCount = EventEntity.Count(false);
            readyToSendCountVisible = readyToSendCount > 0;

            // Drafts comes from EventEntity.List(true), while draftCount comes from a separate
            // EventEntity.Count(true) query, so the two are read independently of each other.
            Drafts = new ObservableCollection<EventEntity>(EventEntity.List(true));
            draftCount = EventEntity.Count(true);

            ShowEnterSplash = context.ShowEnterSplash;
            DemoMode = context.DemoMode;

            Translations = context.Translations;

            //Setting to default image source
            ImageSource tempLogoSource = null;
            // Each of these three blocks decodes its string into a byte array once. The stream
            // factory then wraps that same array in a new MemoryStream every time it is invoked,
            // so the image can be loaded more than once. A string that is not valid base64 makes
            // Convert.FromBase64String throw a FormatException out of the constructor.
            if (context.SerializedLogo != null) {
                byte[] imageBytes = Convert
                    .FromBase64String(context.SerializedLogo);
                tempLogoSource =
                    ImageSource.FromStream(()
                        => new MemoryStream(imageBytes)
                    );
            }

            ImageSource tempBackgroundSource = null;
            if (context.SerializedBackground != null) {
                byte[] imageBytes = Convert
                    .FromBase64String(context.SerializedBackground);
                tempBackgroundSource =
                    ImageSource.FromStream(()
                        => new MemoryStream(imageBytes)
                    );
            }

            ImageSource tempSplashSource = null;
            if (context.SerializedSplash != null) {
                byte[] imageBytes = Convert
                    .FromBase64String(context.SerializedSplash);
                tempSplashSource =
                    ImageSource.FromStream(()
                        => new MemoryStream(imageBytes)
                    );
            }

            // Any image whose serialized string was null falls back to a file shipped with the
            // app.
            splashSource =
                tempSplashSource ??
                ImageSource.FromFile("splash_logo.png");

            logoSource =
                tempLogoSource ??
                ImageSource.FromFile("promise_logo_300px.png");

            backgroundSource =
                tempBackgroundSource ??
                ImageSource.FromFile("gray_flare_low_res.png");

        }

        public void LoadSplash() { }

        public Translations Translations { get; set; }
        public string TitleOverride { get; set; }
        private bool spinnerActive;

        //string variables for changing text size to xsmall when length is too long
        private string dateLabelAltText = "";

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public int QueueCount {
            get => queueCount;
            set {
                queueCount = value;
                AutoOnPropertyChanged();
            }
        }

        public ObservableCollection<EventEntity> Drafts { get; private set; }
        public bool DraftsVisible {
            get => draftsVisible;
            set {
                draftsVisible = value;
                AutoOnPropertyChanged();
            }
        }

        public bool PhotoVisible {
            get => photoVisible;
            set {
                photoVisible = value;
                AutoOnPropertyChanged();
            }
        }

        public bool SpinnerActive {
            get => spinnerActive;
            set {
                spinnerActive = value;
                AutoOnPropertyChanged();
            }
        }
        /// <summary>
        /// Starts true while timeButtonAltVisible starts false, so the normal time text is shown
        /// until an alt text is assigned.
        /// </summary>
        private bool timeButtonTextVisible = true;
        /// <summary>
        /// Get-only, so it is fixed from the context at construction.
        /// </summary>
        public bool DemoMode { get; }

        public bool ShowEnterSplash {
            get => showEnterSplash;
            set {
                showEnterSplash = value;
                AutoOnPropertyChanged();
            }
        }

        public bool IsLoading {
            get => loading;
            set {
                loading = value;
                AutoOnPropertyChanged();
            }
        }

        private string timeLabelAltText = "";
        private bool timeButtonAltVisible;
        private string descriptionButtonAltText = "";
        private bool descriptionButtonTextVisible = true;
        private bool descriptionButtonAltVisible;
        private bool treeButtonAltVisible;
        private string treeButtonAltText = "";
        private bool treeButtonTextVisible = true;
        private bool draftsVisible;
        private bool showEnterSplash;
        private int readyToSendCount;
        private bool readyToSendCountVisible;
        /// <summary>
        /// Starts true, so IsLoading reports loading until something sets it to false.
        /// </summary>
        private bool loading = true;
        private bool photoVisible;
        private bool photoButtonTextVisible = true;
        private bool galleryButtonTextVisible = true;
        private int draftCount;
        private ImageSource logoSource;
        private ImageSource backgroundSource;
        private ImageSource splashSource;
        private string logoLink;
        private Context context;
        private int queueCount;
        private string sendButtonText = "";

        /// <summary>
        /// Returns early on an equal value, so no event is raised. Otherwise it notifies and then
        /// assigns ReadyToSendCountVisible, which notifies only if the visibility actually flips.
        /// For example, 2 to 5 raises only ReadyToSendCount, while 0 to 1 raises both.
        /// </summary>
        public int ReadyToSendCount {
            get => readyToSendCount;
            set {
                if (readyToSendCount == value) { return; }

                readyToSendCount = value;
                AutoOnPropertyChanged();
                ReadyToSendCountVisible = readyToSendCount > 0;
            }
        }

        public ImageSource LogoSource {
            get => logoSource;
            set {
                logoSource = value;
                AutoOnPropertyChanged();
            }
        }

        public ImageSource BackgroundSource {
            get => backgroundSource;
            set {
                backgroundSource = value;
                AutoOnPropertyChanged();
            }
        }

        public ImageSource SplashSource {
            get => splashSource;
            set {
                splashSource = value;
                AutoOnPropertyChanged();
            }
        }

        public bool ReadyToSendCountVisible {
            get => readyToSendCountVisible;
            set {
                if (value == readyToSendCountVisible) { return; }
                readyToSendCountVisible = value;
                AutoOnPropertyChanged();
            }
        }

        public int DraftCount {
            get => draftCount;
            set {
                if (draftCount == value) { return; }
                draftCount = value;
                AutoOnPropertyChanged();
            }
        }

        public bool GalleryButtonTextVisible {
            get => galleryButtonTextVisible;
            set {
                if (galleryButtonTextVisible == value) { return; }
                galleryButtonTextVisible = value;
                AutoOnPropertyChanged();
            }
        }

        public bool PhotoButtonTextVisible {
            get => photoButtonTextVisible;
            set {
                if (photoButtonTextVisible == value) { return; }
                photoButtonTextVisible = value;
                AutoOnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigns the partner flag before raising its own change, so listeners see
        /// TimeButtonAltVisible change first. The description and tree pairs below follow the same
        /// order.
        /// </summary>
        public bool TimeButtonTextVisible {
            get => timeButtonTextVisible;
            set {
                timeButtonTextVisible = value;
                TimeButtonAltVisible = !value;
                AutoOnPropertyChanged();
            }
        }

        public bool TimeButtonAltVisible {
            get => timeButtonAltVisible;
            set {
                timeButtonAltVisible = value;
                AutoOnPropertyChanged();
            }
        }

        public bool DescriptionButtonTextVisible {
            get => descriptionButtonTextVisible;
            set {
                descriptionButtonTextVisible = value;
                DescriptionButtonAltVisible = !value;
                AutoOnPropertyChanged();
            }
        }

        public bool DescriptionButtonAltVisible {
            get => descriptionButtonAltVisible;
            set {
                descriptionButtonAltVisible = value;
                AutoOnPropertyChanged();
            }
        }

        /// <summary>
        /// Any assignment, even an empty string, sets DescriptionButtonTextVisible to false, which
        /// in turn makes DescriptionButtonAltVisible true.
        /// </summary>
        public string DescriptionButtonAltText {
            get => descriptionButtonAltText;
            set {
                descriptionButtonAltText = value;
                DescriptionButtonTextVisible = false;
                AutoOnPropertyChanged();
            }
        }

        /// <summary>
        /// Date alt text drives the time button flags. Setting TimeButtonTextVisible to false
        /// already sets TimeButtonAltVisible to true, and the next line assigns true again, raising
        /// that notification a second time.
        /// </summary>
        public string DateLabelAltText {
            get => dateLabelAltText;
            set {
                dateLabelAltText = value;
                AutoOnPropertyChanged();
                TimeButtonTextVisible = false;
                TimeButtonAltVisible = true;
            }
        }

        public string TimeLabelAltText {
            get => timeLabelAltText;
            set {
                timeLabelAltText = value;
                AutoOnPropertyChanged();
                TimeButtonTextVisible = false;
                TimeButtonAltVisible = true;
            }
        }

        public bool TreeButtonTextVisible {
            get => treeButtonTextVisible;
            set {
                treeButtonTextVisible = value;
                TreeButtonAltVisible = !value;
                AutoOnPropertyChanged();
            }
        }

        public bool TreeButtonAltVisible {
            get => treeButtonAltVisible;
            set {
                treeButtonAltVisible = value;
                AutoOnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises TreeButtonAltTextSize, because that property has no setter and its value is
        /// computed from this text.
        /// </summary>
        public string TreeButtonAltText {
            get => treeButtonAltText;
            set {
                treeButtonAltText = value;
                TreeButtonTextVisible = false;
                AutoOnPropertyChanged();
                OnPropertyChanged(nameof(TreeButtonAltTextSize));
            }
        }

        public string LogoLink {
            get => logoLink;
            set {
                logoLink = value;
                AutoOnPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses a named Label size from the tree alt text length. Null gives Large, more than 70
        /// characters gives Small, 41 to 70 gives Medium, and 40 or fewer gives Large. For example,
        /// 70 characters yields Medium and 71 yields Small.
        /// </summary>
        public double TreeButtonAltTextSize {
            get => Device
                .GetNamedSize(
                    treeButtonAltText == null ? NamedSize.Large
                    : (treeButtonAltText.Length > 70 ? NamedSize.Small
                    : (treeButtonAltText.Length > 40 ? NamedSize.Medium
                    : NamedSize.Large)),
                    typeof(Label));
        }

        public string SendButtonText {
            get => sendButtonText;
            set {
                sendButtonText = value;
                AutoOnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-property: setting it raises no PropertyChanged, as with TitleOverride and
        /// Translations.
        /// </summary>
        public bool FirstTimeDataAlertDialog { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter calls this.
        /// OnPropertyChanged stays separate so a setter can raise a different property by name.
        /// </summary>
        private void AutoOnPropertyChanged(
            [CallerMemberName] string propertyName = null) {
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(propertyName));
        }
    }
}
