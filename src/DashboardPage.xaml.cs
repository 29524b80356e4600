/*
 * Runs the main event-entry screen. The event being composed is held in the draft field and filled
 * in by the tree, clock and description sub-pages, which report back through their apply events.
 * Photos from the camera and from the gallery sit as tappable images in two separate layouts. From
 * this state the user can send the event, save it as a draft, restore a stored draft or discard
 * it, and ClearEvent resets the draft, the sub-pages and both layouts after each of these. The
 * constructor subscribes the handlers that ClearHandlers removes, so the two lists must be kept in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProMISe.Custom;
using ProMISe.Entities;
using ProMISe.ViewModel;
using Sentry;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ProMISe
{
    public partial class DashboardPage : ContentPage
    {
        /// <summary>
        /// Day, month and four-digit year separated by slashes, used for the date label on the
        /// clock button.
        /// </summary>
        private const string DateFormat = "dd/MM/yyyy";
        /// <summary>
        /// A 24-hour pattern, so a quarter past two in the afternoon shows as "14:15" with no AM/PM
        /// marker.
        /// </summary>
        private const string TimeFormat = "HH:mm";

        /// <summary>
        /// Each sub-page is created once and pushed again on every visit, so its state (applied
        /// flags, selected path, entered text) carries over between visits until Reset or Clear is
        /// called on it.
        /// </summary>
        private readonly TreePage treePage;
        private readonly ClockPage clockPage;
        private readonly SettingsPage settingsPage;
        private readonly ContactPage phoneBookPage;
        private readonly DescriptionPage descriptionPage;
        private readonly MainPageViewModel mainPageViewModel;
        private readonly Context context;
        private readonly Translations translations;
        private readonly PhotoManager photoManager;
        /// <summary>
        /// Set only when the user takes or picks a photo on this screen. Photos loaded by
        /// RestoreDraft don't set it, and removing photos by tapping doesn't clear it; only
        /// ClearEvent and RestoreDraft reset it.
        /// </summary>
        private bool anyPhotoAdded;
        /// <summary>
        /// Cap on the combined number of camera and gallery photos. The constructor replaces this
        /// default with AppInit.MaxPhotos when that value is present.
        /// </summary>
        private readonly int maximumPhotoCount = 3;

        /// <summary>
        /// The event being composed. An Id of 0 means it has not been stored yet, which IsDraft
        /// relies on; ClearEvent swaps in a fresh instance and RestoreDraft swaps in the stored
        /// one.
        /// </summary>
        private EventEntity draft = new EventEntity();

        /// <summary>
        /// When asyncLoad is true, the view model reports loading until context.AsyncLoad finishes;
        /// otherwise loading is marked done at once.
        /// </summary>
        public DashboardPage(Context context, bool asyncLoad)
        {
            this.context = context;
            // The translations object is kept in a field so that ClearHandlers can unsubscribe
            // from the same instance it subscribed to.
            translations = context.Translations;

            // Build all pages once
            treePage = new TreePage(context);
            clockPage = new ClockPage(context);
            phoneBookPage = new ContactPage(context);
            descriptionPage = new DescriptionPage(context);
            mainPageViewModel = new MainPageViewModel(context);
            settingsPage = new SettingsPage(context, this);
            // The permission manager gets this page so that it can show its prompts on top of it.
            photoManager = new PhotoManager(new PermissionManager(this, context), context);

            // Init events
            context.AppResumedEvent += LoadSettings;
            // These subscriptions are mirrored one for one in ClearHandlers.
            context.AccessPointChanged += Context_AccessPointChanged;


            // Each sub-page's apply event writes its values into draft and refreshes the matching
            // button label on this page.
            treePage.OnTreePageApplyClicked += ApplyTree;
            clockPage.OnClockPageApplyClicked += ApplyTime;
            translations.LanguageChanged += Translations_LanguageChanged;
            descriptionPage.OnDescriptionPageApplyClicked += ApplyDescription;

            // Removed JWT token, old method of underlyling functions
            context.JwtToken = null;

            // Max photo's
            if (context.AppInit != null && context.AppInit.MaxPhotos != null)
            {
                // For example, MaxPhotos = 5 lets five photos in total be added before the limit
                // alert appears.
                maximumPhotoCount = context.AppInit.MaxPhotos.Value;
            }

            // Check if the load is async (depends on callfrom)
            if (asyncLoad)
            {
                // OnCompleted registers the continuation without blocking the constructor. Until
                // it runs, IsLoading stays true, and Tree_Button_Clicked shows a wait alert
                // instead of opening the tree page.
                context.AsyncLoad().GetAwaiter().OnCompleted(() => { mainPageViewModel.IsLoading = false; });
            }
            else
            {
                mainPageViewModel.IsLoading = false;
            }

            Logger.Log("MainPage opening");
            // Count(false) gives queued events and Count(true) gives drafts. The counts are seeded
            // here because the send-service events only report later changes.
            mainPageViewModel.QueueCount = EventEntity.Count(false);
            mainPageViewModel.DraftCount = EventEntity.Count(true);
            // The send service is fetched from the context on each call, and ClearHandlers
            // unsubscribes from what GetSendService returns at that time.
            context.GetSendService().OnEventsSent += SendService_OnEventsSent;

            context.GetSendService().OnEventsDraft += SendService_OnEventsDraft;
            // Set the ViewModel for the Page (only visible after initializing the page?)
            BindingContext = mainPageViewModel;

            // Draw the page
            InitializeComponent();

            Logger.Log("done");


            // Prepare new event
            Logger.Log("Preparing new event");

            Logger.Log("Setting selected path from init: " + context.AccessPoint);

            // The access-point text is copied into the settings view model so the settings page
            // shows it before the first AccessPointChanged event.
            String accessPointText = treePage.GetAccessPointFullTextMultiLine();
            Logger.Log("Accesspoint: " + accessPointText);
            settingsPage.SettingsViewModel.AccessPoint = accessPointText;
            settingsPage.SettingsViewModel.TreeVersion = context.TreeVersion;

            // The tree selection is cleared before the label is set, so the tree button starts out
            // as it would after ClearEvent.
            treePage.Clear();
            SetTreeButtonText();
        }

        /// <summary>
        /// This removes exactly the handlers subscribed in the constructor.
        /// </summary>
        public void ClearHandlers()
        {
            // Call this before the page is discarded. Otherwise the context, translations, send
            // service and sub-pages keep references to this page through their events, and its
            // handlers keep firing.
            context.GetSendService().OnEventsSent -= SendService_OnEventsSent;
            context.GetSendService().OnEventsDraft -= SendService_OnEventsDraft;
            context.AppResumedEvent -= LoadSettings;
            treePage.OnTreePageApplyClicked -= ApplyTree;
            clockPage.OnClockPageApplyClicked -= ApplyTime;
            context.AccessPointChanged -= Context_AccessPointChanged;
            translations.LanguageChanged -= Translations_LanguageChanged;
            descriptionPage.OnDescriptionPageApplyClicked -= ApplyDescription;
        }

        /// <summary>
        /// The send service reports the new queue size, so the value is stored without recounting.
        /// </summary>
        private void SendService_OnEventsSent(int eventCount)
        {
            mainPageViewModel.QueueCount = eventCount;
        }

        private void SendService_OnEventsDraft(int eventCount)
        {
            mainPageViewModel.DraftCount = eventCount;
        }

        /// <summary>
        /// Both texts are built by treePage in the active language, so they are rebuilt when the
        /// language changes.
        /// </summary>
        private void Translations_LanguageChanged(int languageId)
        {
            settingsPage.SettingsViewModel.AccessPoint = treePage.GetAccessPointFullTextMultiLine();
            SetTreeButtonText();
        }

        private void Context_AccessPointChanged()
        {
            Logger.Log("AccessPoint Changed Event");
            settingsPage.SettingsViewModel.AccessPoint = treePage.GetAccessPointFullTextMultiLine();
        }

        /// <summary>
        /// Camera photos come first, then gallery photos. This one combined list is what sending,
        /// saving and deleting a draft work on.
        /// </summary>
        private List<PhotoEntity> GetPhotoEntities()
        {
            return EnumeratePhotoEntitiesFromViews(PhotoLayout.Children)
                .Concat(EnumeratePhotoEntitiesFromViews(GalleryLayout.Children))
                .ToList();
        }

        /// <summary>
        /// Cast throws InvalidCastException if a layout holds any view that is not a
        /// PhotoEntityImage; this class adds only PhotoEntityImage views to both layouts. The
        /// result is lazy, so it reads the layout when it is enumerated.
        /// </summary>
        private IEnumerable<PhotoEntity> EnumeratePhotoEntitiesFromViews(IList<View> views)
        {
            return views
                .Cast<PhotoEntityImage>()
                .Select(photoEntityImage => photoEntityImage.PhotoEntity);

        }

        private void ApplyDescription(String description)
        {
            // The first Trim strips only newline characters from both ends, and the second strips
            // remaining whitespace. For example, "\n  fix pump \n" becomes "  fix pump " and then
            // "fix pump".
            if (description != null)
            {
                // remove line breaks at the start/end
                description = description.Trim(Environment.NewLine.ToCharArray()).Trim();
            }

            // A null description is stored as null, and SetDescriptionButtonText then shows the
            // placeholder text.
            draft.Description = description;
            SetDescriptionButtonText(description);
        }

        /// <summary>
        /// Stores the clock page's times in draft and reformats the clock button labels from them.
        /// </summary>
        private void ApplyTime(DateTime startTime, DateTime endTime, int operatorTimeMinutes)
        {
            draft.EndTime = endTime;
            draft.StartTime = startTime;
            draft.OperatorTime = operatorTimeMinutes;
            SetClockButtonText(startTime, endTime, operatorTimeMinutes);
        }

        /// <summary>
        /// The path comes from the tree page. The button label is read back from treePage's
        /// selection rather than from this argument.
        /// </summary>
        private void ApplyTree(String path)
        {
            draft.Path = path;
            SetTreeButtonText();
        }

        private void SetDescriptionButtonText(String description)
        {
            // A null or empty description shows the placeholder text; any other description
            // becomes the button's alternate text.
            if (String.IsNullOrEmpty(description))
            {
                mainPageViewModel.DescriptionButtonTextVisible = true;
            }
            else
            {
                mainPageViewModel.DescriptionButtonAltText = description;
            }
        }

        /// <summary>
        /// For example, a start at 23:30 on one day and an end at 01:15 the next day gives the time
        /// label "23:30 - 01:15" and a date label with both dates joined by " - ". When both times
        /// fall on the same day, only one date is shown.
        /// </summary>
        private void SetClockButtonText(DateTime startTime, DateTime endTime, int operatorTimeMinutes)
        {
            mainPageViewModel.TimeLabelAltText =
                startTime.ToString(TimeFormat) + " - " + endTime.ToString(TimeFormat);
            mainPageViewModel.DateLabelAltText = startTime.Date.Equals(endTime.Date) ? startTime.ToString(DateFormat) :
                startTime.ToString(DateFormat) + " - " + endTime.ToString(DateFormat);
        }

        private void SetTreeButtonText()
        {
            // A null result means no path is selected, and then the placeholder text is shown
            // instead.
            string fullTextPath = treePage.GetFullTextSelectedPath();
            Logger.Log("Setting full text path: " + fullTextPath);
            if (fullTextPath == null)
            {
                mainPageViewModel.TreeButtonTextVisible = true;
            }
            else
            {
                mainPageViewModel.TreeButtonAltText = fullTextPath;
            }
        }

        /// <summary>
        /// Runs on each app resume. It reloads the app settings and, if they load, applies the
        /// theme and reloads the tree when the user's access point or the active tree version has
        /// changed.
        /// </summary>
        private async void LoadSettings()
        {
            Logger.Log("Loading settings");
            //Perform loading of settings
            bool returnedInit = await context.LoadSettings();

            if (returnedInit)
            {
                Util.ApplyTheme(context.AppInit.Theme);

                //Check if we need to updatet the tree (new version or initiated the context)
                if (!context.AppInit.UserAccesspoint.Equals(context.AccessPoint))
                {
                    //App initiated event only
                    context.AccessPoint = context.AppInit.UserAccesspoint;
                    // The access point takes priority: a changed access point resets the context
                    // and the tree selection to the new one before the tree reloads. The version
                    // check in the else branch only runs when the access point is unchanged.
                    treePage.SelectedPath = context.AppInit.UserAccesspoint;
                    // LoadTree is async void and is not awaited, so LoadSettings returns before
                    // the tree has finished loading.
                    LoadTree();
                }
                else if (!context.AppInit.ActiveTreeVersion.Equals(context.TreeVersion))
                {
                    LoadTree();
                }
            }
        }

        /// <summary>
        /// Load into the Tree(Page) translations: Code-name's and Display-text
        /// </summary>
        private async void LoadTree()
        {
            Logger.Log("Loading tree");
            // Update the tree

            bool returnedTree = await context.LoadTreeAsync();

            if (returnedTree)
            {
                // Set tree into page(s)
                treePage.SetTree(context.Tree);
                // The version is recorded only after a successful load. After a failed load the
                // versions still differ, so the next resume tries again.
                context.TreeVersion = context.AppInit.ActiveTreeVersion;
                settingsPage.SettingsViewModel.TreeVersion = context.AppInit.ActiveTreeVersion;
                SetTreeButtonText();
            }
        }

        private bool IsAnyPhotoAdded()
        {
            return anyPhotoAdded;
        }

        /// <summary>
        /// The flags belong to the sub-pages and persist across visits until each page's Reset or
        /// Clear changes them; the log line shows all three for tracing.
        /// </summary>
        private bool IsAnyItemApplied()
        {
            Logger.Log(
                $"clock applied: {clockPage.ClockApplied}," +
                $"description applied: {descriptionPage.DescriptionApplied}," +
                $"path applied: {treePage.PathApplied}");
            return clockPage.ClockApplied || descriptionPage.DescriptionApplied || treePage.PathApplied;
        }

        /// <summary>
        /// Reset runs before the push so the clock page opens from its reset state.
        /// </summary>
        private async void Time_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            clockPage.Reset();

            Logger.Log("Time button clicked");
            await Navigation.PushAsync(clockPage);
        }

        private async void Photo_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Photo's button clicked");
            // The spinner stays on while the camera flow runs; HandleTakePhoto also turns it off
            // on each of its early exits.
            mainPageViewModel.SpinnerActive = true;

            await HandleTakePhoto();

            mainPageViewModel.SpinnerActive = false;
            Logger.Log("Returned from handle take photo");
        }

        private async void Gallery_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Gallery button clicked");
            // No reset follows the await here, because each path through HandlePickPhoto turns the
            // spinner off itself.
            mainPageViewModel.SpinnerActive = true;

            await HandlePickPhoto();

            Logger.Log("Returned from handle pick from gallery");
        }

        private bool MaxPhotosReached()
        {
            // For example, with a limit of 3, two camera photos and one gallery photo give 3 >= 3,
            // so another photo is refused.
            return GalleryLayout.Children.Count + PhotoLayout.Children.Count >= maximumPhotoCount;
        }

        private async Task DisplayMaxPhotosAlert()
        {
            await DisplayAlert(translations["image_count_alert_title"], translations["image_count_alert_message"],
                translations["image_count_alert_ok"]);
        }

        private async Task HandleTakePhoto()
        {
            // The spinner is turned off before the alert so it doesn't stay visible behind the
            // dialog.
            if (MaxPhotosReached())
            {
                mainPageViewModel.SpinnerActive = false; 
                await DisplayMaxPhotosAlert();
                return;
            }

            // A null path means no photo came back, and the screen is left unchanged.
            var path = await photoManager.TakePhoto();
            if (path == null)
            {
                mainPageViewModel.SpinnerActive = false;
                return;
            }

            AddCameraPhotoToStackView(new PhotoEntityImage(path));
            anyPhotoAdded = true;
            mainPageViewModel.SpinnerActive = false;
        }

        private async Task HandlePickPhoto()
        {
            if (MaxPhotosReached())
            {
                mainPageViewModel.SpinnerActive = false;
                await DisplayMaxPhotosAlert();
                return;
            }

            // Gallery picks return image bytes rather than a file path, so PhotoEntityImage is
            // built from the bytes.
            var bytes = await photoManager.PickPhoto();
            if (bytes == null)
            {
                mainPageViewModel.SpinnerActive = false;
                return;
            }

            AddGalleryPhotoToStackView(new PhotoEntityImage(bytes));
            anyPhotoAdded = true;
            mainPageViewModel.SpinnerActive = false;
        }

        /// <summary>
        /// Each image gets its own tap command that captures that image, so a tap asks to remove
        /// exactly that photo.
        /// </summary>
        private void AddGalleryPhotoToStackView(PhotoEntityImage image)
        {
            image.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await TappedToRemoveFromViewList(image, GalleryLayout.Children);
                    // After a confirmed removal empties the gallery layout, the gallery button
                    // shows its placeholder text again.
                    if (GalleryLayout.Children.Count == 0)
                    {
                        mainPageViewModel.GalleryButtonTextVisible = true;
                    }
                })
            });
            
             GalleryLayout.Children.Add(image);
            // The placeholder text is hidden once at least one gallery photo is shown.
            mainPageViewModel.GalleryButtonTextVisible = false;
        }

        private void AddCameraPhotoToStackView(PhotoEntityImage image)
        {
            image.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // This is the same removal flow as for gallery images, but it runs against the
                    // camera layout and its placeholder flag.
                    await TappedToRemoveFromViewList(image, PhotoLayout.Children);
                    if (PhotoLayout.Children.Count == 0)
                    {
                        mainPageViewModel.PhotoButtonTextVisible = true;
                    }
                })
            });
            
            PhotoLayout.Children.Add(image);
            mainPageViewModel.PhotoButtonTextVisible = false;
        }

        private async Task TappedToRemoveFromViewList(PhotoEntityImage image, IList<View> viewList)
        {
            // DisplayAlert with accept and cancel buttons returns true only when the accept button
            // is pressed. The photo is deleted and then removed from the layout only on accept; on
            // cancel nothing changes.
            if (await DisplayAlert(translations["main_page_remove_picture_alert_title"],
                translations["main_page_remove_picture_alert_message"],
                translations["main_page_remove_picture_alert_ok"],
                translations["main_page_remove_picture_alert_cancel"]))
            {
                image.Delete();
                viewList.Remove(image);
            }
        }

        private void Description_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Description button clicked");
            // Reset runs before the push, and the push is not awaited.
            descriptionPage.Reset();
            Navigation.PushAsync(descriptionPage);
        }

        private void Tree_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Tree button clicked");
            // The tree page is reset even when the wait alert is shown instead of navigating.
            treePage.Reset();
            if (!mainPageViewModel.IsLoading)
                Navigation.PushAsync(treePage);
            else
                DisplayAlert(translations["main_please_wait_for_the_matrix_alert_title"],
                    translations["main_please_wait_for_the_matrix_alert_message"],
                    translations["main_please_wait_for_the_matrix_alert_ok"]);
        }

        private async void Remove_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Remove button clicked");
            // Because the && short-circuits, the confirmation dialog appears only when there is
            // something to discard: a stored draft, an applied sub-page value or a newly added
            // photo.
            if ((IsDraft() || IsAnyItemApplied() || IsAnyPhotoAdded()) && await DisplayAlert(
                translations["main_page_delete_event_alert_title"],
                translations["main_page_delete_event_alert_message"],
                translations["main_page_delete_event_alert_ok"], translations["main_page_delete_event_alert_cancel"]))
            {
                if (IsDraft())
                {
                    // A stored draft is deleted together with the photo entities of both layouts.
                    DeleteDraft();
                }
                else
                {
                    // For an event that was never stored, only the camera layout's photo entities
                    // are passed for deletion here.
                    DatabaseManager.DeletePhotoEntities(EnumeratePhotoEntitiesFromViews(PhotoLayout.Children).ToList());
                }

                // The screen is reset in both branches once the user has confirmed.
                ClearEvent();
            }
        }

        private bool IsDraft()
        {
            // A non-zero Id means draft came from storage, through RestoreDraft, or has been
            // saved.
            return !draft.Id.Equals(0);
        }

        private void DeleteDraft()
        {
            // The event record is removed first, then the photo entities shown in both layouts.
            draft.Delete();
            DatabaseManager.DeletePhotoEntities(GetPhotoEntities());
        }

        /// <summary>
        /// If we tapped away from the quick UI for Queue events, hide it with animation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Frame_Cancel_Tap(object sender, EventArgs e)
        {
            // The fade runs only when the frame is at least partly visible, and DraftsVisible is
            // set to false in either case.
            if (DraftsFrame.Opacity > 0)
            {
                await DraftsFrame.FadeTo(0, 500); //Animate smoothly until opacity is 0
            }

            mainPageViewModel.DraftsVisible = false;
        }

        /// <summary>
        /// Shows a simpler UI for adding or removing queue events. Opacity, bindings, list content etc.
        /// </summary>
        private async void ShowDrafts()
        {
            // The list is refilled from storage on each call, so it reflects drafts saved or
            // deleted since the last time it was shown.
            mainPageViewModel.Drafts.Clear();
            foreach (EventEntity e in EventEntity.List(true))
            {
                mainPageViewModel.Drafts.Add(e);
            }

            // With no stored drafts, the frame is neither made visible nor animated.
            if (mainPageViewModel.Drafts.Count == 0)
            {
                //No drafts to display
                return;
            }
            else
            {
                mainPageViewModel.DraftsVisible = true;
                if (DraftsFrame.Opacity < 1)
                {
                    await AnimateItem(DraftsFrame, 250, 1);
                }
            }
        }

        /// <summary>
        /// The element first grows to 105%. Then it fades toward 0.8 and toward the target opacity,
        /// moves to the origin at its current size, and scales back to 1, with all of these running
        /// concurrently.
        /// </summary>
        private async Task AnimateItem(View uiElement, uint duration, double opacity)
        {
            // ScaleTo expands the size of an element to the specified amounts. 1 = original size. >1 Expand, <1 shrink
            await uiElement.ScaleTo(1.05, duration, Easing.SinInOut);

            // Add the scale and expanded size to the animation. Then fade to opacity 1 for the entire view
            await Task.WhenAll( //Run multiple animations concurrently
                 uiElement.FadeTo(0.8, duration, Easing.SinInOut) //Fade beyond opacity. Looks more interesting
                 , uiElement.LayoutTo(new Rectangle(new Point(0, 0), new Size(uiElement.Width, uiElement.Height)), 250)
                 , uiElement.FadeTo(opacity, duration, Easing.SinInOut)
                 , uiElement.ScaleTo(1, duration, Easing.SinInOut));
        }

        /// <summary>
        /// Event occurs when a tap occured on one of the list elements (Queue)
        /// </summary>
        /// <param name="sender">The object where this event occurred</param>
        /// <param name="e">The event which occurred</param>
        private void Draft_Tapped(object sender, EventArgs e)
        {
            // The tapped list's SelectedItem is treated as the chosen draft and handed to
            // RestoreDraft; the drafts frame is then hidden.
            EventEntity evt = (EventEntity)((ListView)sender).SelectedItem;
            Logger.Log("evt: " + evt.StartTime.ToString());
            RestoreDraft(evt);
            mainPageViewModel.DraftsVisible = false;
        }

        private async void SendEvent()
        {
            mainPageViewModel.SpinnerActive = true;
            Logger.Log("Sending event");
            // For an event that is not stored, SetDefaultEventData(false) marks it as not a draft
            // and fills in default path and time before sending.
            var result =
                await context.GetSendService().SendAsync(SetDefaultEventData(false), GetPhotoEntities());

            Logger.Log("Clearing screen");
            // Counts are re-read and the screen is cleared before any result alert, so the screen
            // is reset whatever the result is.
            mainPageViewModel.QueueCount = EventEntity.Count(false);
            mainPageViewModel.DraftCount = EventEntity.Count(true);
            ClearEvent();
            mainPageViewModel.SpinnerActive = false;

            Logger.Log("Displaying alert");

            switch (result)
            {
                case SendService.SendResult.INVALED:
                    await DisplayAlert(translations["main_page_invalid_registration_sent_title"],
                        translations["main_page_invalid_registration_sent_message"],
                        translations["main_page_invalid_registration_sent_ok"]);
                    break;
                case SendService.SendResult.NOT_ALLOWED:
                    await DisplayAlert(translations["main_page_not_allowed_registration_sent_title"],
                        translations["main_page_not_allowed_registration_sent_message"],
                        translations["main_page_not_allowed_registration_sent_ok"]);
                    break;
                default:

                    // Here the cancel button of the dialog is the "to site" choice, so
                    // DisplayAlert returning false opens the demo website.
                    if (context.DemoMode && result == SendService.SendResult.OK)
                    {
                        if (!await DisplayAlert(translations["main_demo_registration_sent_alert_title"],
                            translations["main_demo_registration_sent_message"],
                            translations["main_demo_registration_sent_ok"],
                            translations["main_demo_registration_sent_to_site"]))
                        { //if to site is pressed
                            await Browser.OpenAsync(Constants.DemoPromiseWebsiteUrl);
                        }
                    }
                    else
                    {
                        // Every other result, including OK outside demo mode, gets the generic
                        // sent alert.
                        await DisplayAlert(translations["main_registration_sent_alert_title"],
                            translations["main_registration_sent_message"],
                            translations["main_registration_sent_ok"]);
                    }

                    break;
            }
        }

        private void ClearEvent()
        {
            Logger.Log("Clearing event on screen, resetting all elements");
            // A new EventEntity has Id 0, so IsDraft is false for the cleared screen.
            draft = new EventEntity();
            treePage.Clear();
            clockPage.Clear();
            descriptionPage.Clear();
            PhotoLayout.Children.Clear();
            GalleryLayout.Children.Clear();
            mainPageViewModel.TimeButtonTextVisible = true;
            mainPageViewModel.PhotoButtonTextVisible = true;
            mainPageViewModel.GalleryButtonTextVisible = true;
            mainPageViewModel.DescriptionButtonTextVisible = true;
            anyPhotoAdded = false;
            SetTreeButtonText();
            // The draft count is refreshed because SaveDraft, DeleteDraft and the restore-failure
            // path all end here.
            mainPageViewModel.DraftCount = EventEntity.Count(true);
        }

        private void SaveDraft()
        {
            Logger.Log("Saving draft");
            // The event is saved before the loop so that draft.Id is known when photos are linked
            // to it.
            SetDefaultEventData(true).Save();
            foreach (var photoEntity in GetPhotoEntities())
            {
                // Photos that already carry an EventId, such as those loaded by RestoreDraft, are
                // skipped, so only new photos are linked and saved.
                if (photoEntity.EventId == null)
                {
                    photoEntity.EventId = draft.Id;
                    photoEntity.Save();
                }
            }
            
            ClearEvent();
        }

        /// <summary>
        /// Asks before replacing a screen that has applied values or newly added photos, then loads
        /// the stored event's times, description, path and photos into the sub-pages and layouts.
        /// </summary>
        public async void RestoreDraft(EventEntity @event)
        {
            // ask whether to clear the current visual event
            if (IsAnyItemApplied() || IsAnyPhotoAdded())
            {
                // Pressing cancel keeps the current screen untouched.
                if (!await DisplayAlert(
                    translations["main_page_restore_event_alert_title"],
                    translations["main_page_restore_event_alert_message"],
                    translations["main_page_restore_event_alert_ok"], translations["main_page_restore_event_alert_cancel"]))
                {
                    return;
                }

                if (IsDraft())
                {
                    // When the current event is itself a stored draft, the photo entities on
                    // screen are deleted before the screen is replaced.
                    DatabaseManager.DeletePhotoEntities(GetPhotoEntities());
                }
            }

            try
            {
                // Draft is replaced before the fields are read, so the catch block's ClearEvent is
                // what resets it if restoring fails.
                draft = @event; //Target the draft in the global scope. We will be using this for sending later.

                // These casts throw when a stored time is null. The catch below then reports the
                // exception to Sentry, alerts the user, deletes the draft with its photos and
                // resets the screen.
                clockPage.EndDateTime = (DateTime)@event.EndTime;
                clockPage.StartDateTime = (DateTime)@event.StartTime;
                clockPage.OperatorTimeMinutes = @event.OperatorTime;
                SetClockButtonText(((DateTime)@event.StartTime), ((DateTime)@event.EndTime), @event.OperatorTime);

                descriptionPage.Text = @event.Description;
                SetDescriptionButtonText(@event.Description);

                treePage.SelectedPath = @event.Path;
                SetTreeButtonText();

                // Photos are loaded from storage by their event, and both layouts are emptied so
                // that no earlier photos remain.
                List<PhotoEntity> photoEntities = PhotoEntity.List(@event);

                GalleryLayout.Children.Clear();
                PhotoLayout.Children.Clear();
                anyPhotoAdded = false;

                // add all photos
                foreach (PhotoEntity entity in photoEntities)
                {
                    var photoEntityImage = new PhotoEntityImage(entity);
                    // Base64-backed photos go to the gallery layout and all others to the camera
                    // layout, matching how each kind was added.
                    if (photoEntityImage.PhotoEntity.IsBase64)
                    {
                        AddGalleryPhotoToStackView(photoEntityImage);
                    }
                    else
                    {
                        AddCameraPhotoToStackView(photoEntityImage);
                    }
                }

                // The add methods only hide the placeholders, so an empty layout needs its
                // placeholder text shown again here.
                if (GalleryLayout.Children.Count == 0)
                {
                    mainPageViewModel.GalleryButtonTextVisible = true;
                }

                if (PhotoLayout.Children.Count == 0)
                {
                    mainPageViewModel.PhotoButtonTextVisible = true;
                }
            }
            catch (Exception exception)
            {
                // The exception is reported before the alert, and the stored event and its photos
                // are then deleted.
                SentrySdk.CaptureException(exception);
                await DisplayAlert(translations["main_page_failed_restore_event_alert_title"],
                    translations["main_page_failed_restore_event_alert_message"],
                    translations["main_page_failed_restore_event_alert_ok"]);
                @event.Delete();
                DatabaseManager.DeletePhotoEntities(PhotoEntity.List(@event));
                ClearEvent();
            }
        }

        private EventEntity SetDefaultEventData(bool isDraft)
        {
            // A stored draft is returned unchanged. A new event gets the draft flag, the current
            // tree version, and default path and time where the user applied none.
            if (!IsDraft())
            {
                draft.IsDraft = isDraft;
                draft.TreeVersion = context.TreeVersion;

                if (!treePage.PathApplied)
                {
                    // With no applied path, the tree page's current selection is used, which may
                    // be null.
                    draft.Path = treePage.SelectedPath;
                }

                //Set default time since none has been set at all!
                if (!clockPage.ClockApplied)
                {
                    // A single DateTime.Now is read for both fields, so start equals end and the
                    // time span is zero.
                    var now = DateTime.Now;
                    draft.StartTime = now;
                    draft.EndTime = now;
                    draft.OperatorTime = 0;
                }
            }


            return draft;
        }

        private void Show_Drafts_Button_Clicked(object sender, EventArgs e)
        {
            Logger.Log("Show queue button clicked");
            // ShowDrafts is async void, so this handler returns before the drafts frame has
            // finished animating.
            ShowDrafts();
        }

        private void Save_Draft_Button_Clicked(object sender, EventArgs e)
        {
            Logger.Log("Queue button clicked");
            SaveDraft();
        }

        private void Send_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Send button clicked");
            SendEvent();
        }

        private void Settings_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Settings button clicked");
            Navigation.PushAsync(settingsPage);
        }

        private void Phone_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Phone button clicked");
            Navigation.PushAsync(phoneBookPage);
        }

        private void Enter_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            HandleFirstPage();
        }

        private async void HandleFirstPage()
        {
            // The splash flag is cleared and saved before the dialog appears, so the splash is not
            // shown again even if the dialog is dismissed.
            mainPageViewModel.ShowEnterSplash = false;
            context.ShowEnterSplash = false;
            context.SaveToDatabase();

            // The accept button here is the "open settings" choice, so a true result opens the
            // settings page.
            if (await DisplayAlert(translations["main_data_usage_alert_title"], translations["main_data_usage_alert_message"],
                translations["main_data_usage_alert_open_settings"],
                translations["main_data_usage_alert_ok"]))
            {
                await Navigation.PushAsync(settingsPage);
            }
        }

        public void Open_Website(System.Object sender, System.EventArgs e)
        {
            Logger.Log("Opening website");
            String url;
            // The null-conditional covers a missing AppInit. An empty or whitespace logo URL falls
            // back to the fixed default site.
            if (context.AppInit?.LogoUrl == null || String.IsNullOrWhiteSpace(context.AppInit.LogoUrl))
            {
                //If we don't have a logo URL we want to open this page
                url = "https://www.vendor.example";
            }
            else if (!context.AppInit.LogoUrl.StartsWith("http://") && !context.AppInit.LogoUrl.StartsWith("https://"))
            {
                url = "https://" + context.AppInit.LogoUrl;
            }
            else
            {
                url = context.AppInit.LogoUrl;
            }

            // The launch is not awaited, so the handler returns straight after starting it.
            Launcher.OpenAsync(new Uri(url));
        }
    }
}
