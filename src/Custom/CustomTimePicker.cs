/*
 * Builds an hours-and-minutes picker from two NumberAutoScrollView columns placed side by side,
 * split by a colon label, each inside a themed Frame. Time reads the columns' current Number
 * values. Setting Time only stores those numbers, so ScrollToTime must then be called to move both
 * columns to them and highlight the chosen labels.
 */
using System;
using Xamarin.Forms;

namespace ProMISe.Custom
{
    internal class CustomTimePicker : StackLayout
    {
        private readonly NumberAutoScrollView hoursScrollView;
        private readonly NumberAutoScrollView minutesScrollView;

        public CustomTimePicker()
        {
            var hoursFrame = new Frame();
            // Hours run from 00 to 23 because the end bound is exclusive, with three blank labels
            // above and below.
            hoursScrollView = new NumberAutoScrollView(0, 24, 3);
            hoursFrame.Padding = 0;
            hoursFrame.Content = hoursScrollView;
            hoursFrame.WidthRequest = 70;
            hoursFrame.SetDynamicResource(BackgroundColorProperty, "ClockPickerColor");
                
                
            var minutesFrame = new Frame();
            // Minutes run from 00 to 59. The same three blank padding labels let the first and
            // last values reach the middle.
            minutesScrollView = new NumberAutoScrollView(0, 60, 3);
            minutesFrame.Padding = 0;
            minutesFrame.Content = minutesScrollView;
            minutesFrame.WidthRequest = 70;
            minutesFrame.SetDynamicResource(BackgroundColorProperty, "ClockPickerColor");

            HeightRequest = 100;
            Orientation = StackOrientation.Horizontal;
            VerticalOptions = LayoutOptions.CenterAndExpand;

            Children.Add(hoursFrame);
            Children.Add(new Label
            {
                Text = ":",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
            });
            Children.Add(minutesFrame);
        }

        private TimeSpan timeSpan;
        public TimeSpan Time
        {
            get
            {
                // The value is rebuilt from the columns on every read, keeping the stored day
                // count but dropping seconds. After setting 1.09:45:30 with no scrolling, the
                // getter returns 1.09:45:00.
                timeSpan = new TimeSpan(timeSpan.Days, hoursScrollView.Number, minutesScrollView.Number, 0, 0);
                return timeSpan;
            }
            set
            {
                // Assigning Number does not scroll the columns, so callers follow this with
                // ScrollToTime.
                timeSpan = value;
                hoursScrollView.Number = value.Hours;
                minutesScrollView.Number = value.Minutes;
            }
        }

        public void ScrollToTime()
        {
            hoursScrollView.ScrollToNumber();
            minutesScrollView.ScrollToNumber();
        }
    }
}
