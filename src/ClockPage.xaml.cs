/*
 * Lets the user pick a date, a start time, an end time and an operator duration, then hands them
 * back through an event. The constructor loads the XAML, adds three custom time pickers to their
 * stack layouts and resets everything to the current moment. The public setters push values into
 * the pickers and the backing fields. Apply reads the pickers back into the fields, raises the
 * event and pops the page. Cancel rewrites the pickers from the stored fields. An end time earlier
 * than the start time is taken to fall on the next day.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using ProMISe.Custom;
using System;
using ProMISe.ViewModel;

namespace ProMISe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClockPage : ContentPage
    {
        /// <summary>
        /// Subscribers receive the combined start and end moments and the operator duration in
        /// whole minutes.
        /// </summary>
        public delegate void ClockPageApplyClickedDelegate(DateTime startTime, DateTime endTime, int operatorTime);
        public event ClockPageApplyClickedDelegate OnClockPageApplyClicked;

        private DateTime startDateTime;
        private DateTime endDateTime;
        private int operatorTimeMinutes;
        /// <summary>
        /// Created as field initializers, so they exist before InitWidgets places them in the
        /// layouts.
        /// </summary>
        private readonly CustomTimePicker androidStartTimePicker = new CustomTimePicker();
        private readonly CustomTimePicker androidEndTimePicker = new CustomTimePicker();
        private readonly CustomTimePicker androidOperatorTimePicker = new CustomTimePicker();

        public ClockPage(Context context)
        {
            // Must run before InitWidgets and Clear, because both use the stack layouts and
            // DatePicker defined in the XAML.
            InitializeComponent();
            BindingContext = new ClockViewModel(context);
            InitWidgets();
            Clear();
        }

        public bool ClockApplied
        {
            get; private set;
        }

        /// <summary>
        /// Restores the date and the start and end pickers from the stored fields. The operator
        /// picker is left unchanged.
        /// </summary>
        public void Reset()
        {
            Date = startDateTime.Date;
            StartTime = startDateTime.TimeOfDay;
            EndTime = endDateTime.TimeOfDay;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Refreshed on every appearance, so a page reused later still lets the user pick
            // today.
            DatePicker.MaximumDate = DateTime.Now;
            androidStartTimePicker.ScrollToTime();
            androidEndTimePicker.ScrollToTime();
            androidOperatorTimePicker.ScrollToTime();
        }

        private void InitWidgets()
        {
            StartStackLayout.Children.Add(androidStartTimePicker);
            EndStackLayout.Children.Add(androidEndTimePicker);
            OperatorStackLayout.Children.Add(androidOperatorTimePicker);
        }

        /// <summary>
        /// The setter fills Date before EndDateTime reads it. Callers that set both must set this
        /// one first, because the EndDateTime setter compares against the stored start.
        /// </summary>
        public DateTime StartDateTime
        {
            get
            {
                return startDateTime;
            }
            set
            {
                Date = value.Date;
                StartTime = value.TimeOfDay;
                startDateTime = Date + StartTime;
            }
        }

        public DateTime EndDateTime
        {
            get
            {
                return endDateTime;
            }
            set
            {
                EndTime = value.TimeOfDay;
                DateTime tmpEndDateTime = Date + EndTime;
                // For example, a start of day D 23:30 and an end time of 00:15 give D 00:15, which
                // is earlier than the start, so the end becomes D+1 00:15.
                if (tmpEndDateTime < StartDateTime)
                {
                    //We are midnight...
                    tmpEndDateTime = tmpEndDateTime.AddDays(1);
                }
                endDateTime = tmpEndDateTime;
            }
        }

        private DateTime Date
        {
            get
            {
                return DatePicker.Date;
            }
            set
            {
                // The message says maximum, but the code below caps the picker at now and sets the
                // minimum to three days before the value, so a value of day D allows D-3 through
                // today.
                Logger.Log("Setting maximum date to: " + value.ToString(), nameof(Date));
                DatePicker.MaximumDate = DateTime.Now;
                DatePicker.MinimumDate = value.AddDays(-3);
                DatePicker.Date = value;
            }
        }

        private TimeSpan StartTime
        {
            get
            {
                return androidStartTimePicker.Time;
            }
            set
            {
                androidStartTimePicker.Time = value;
            }
        }

        private TimeSpan EndTime
        {
            get
            {
                return androidEndTimePicker.Time;
            }
            set
            {
                androidEndTimePicker.Time = value;
            }
        }

        public int OperatorTimeMinutes
        {
            get
            {
                return operatorTimeMinutes;
            }
            set
            {
                operatorTimeMinutes = value;
                OperatorTimeMinutesPicker = value;
            }
        }

        private int OperatorTimeMinutesPicker
        {
            get
            {
                // The cast drops any fractional minutes, so a picker at 1:30 yields 90.
                return (int)androidOperatorTimePicker.Time.TotalMinutes;
            }
            set
            {
                androidOperatorTimePicker.Time = TimeSpan.FromMinutes(value);
            }
        }

        private async void Apply_Clicked(object sender, EventArgs e)
        {
            // Both times share the picked date, and the stored start is assigned first because the
            // midnight check below reads it.
            startDateTime = Date + StartTime;
            endDateTime = Date + EndTime;
            if (endDateTime < StartDateTime)
            {
                //We are midnight...
                endDateTime = endDateTime.AddDays(1);
            }
            operatorTimeMinutes = OperatorTimeMinutesPicker;
            ClockApplied = true;

            // The event gets the freshly stored values, so subscribers see the same numbers the
            // public getters return.
            OnClockPageApplyClicked?.Invoke(StartDateTime, EndDateTime, OperatorTimeMinutes);
            await Navigation.PopAsync();
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Feeding the stored values back through the setters resets the pickers and discards
            // unapplied edits. Start comes before end so the end wraps against the right start.
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            OperatorTimeMinutes = operatorTimeMinutes;

            await Navigation.PopAsync();
        }

        private void SetNow()
        {
            Logger.Log("Setting clock to now.", nameof(SetNow));
            DateTime now = DateTime.Now;
            StartDateTime = now;
            // The end equals the start here, so the midnight check does not add a day.
            EndDateTime = now;
            OperatorTimeMinutes = 0;
        }

        public void Clear()
        {
            // Cleared before the pickers reset, so callers can tell no values have been applied
            // since the last clear.
            ClockApplied = false;
            SetNow();
        }
    }
}
