/*
 * Shows a vertical column of two-digit labels that snaps to whichever label sits at the view's
 * vertical center. The Scrolled handler works out which label is centered, stores its offset in
 * Number and restarts a 300 ms timer. When scrolling stops, the timer calls ScrollToNumber, which
 * animates to that label on the main thread and moves the selected text color to it. The math
 * assumes every label in the stack has the same height.
 */
using System;
using Xamarin.Forms;

namespace ProMISe.Custom
{
    /// <summary>
    /// Prints a vertical ScrollView with numbers.
    /// If the view is scrolled, this number respond to the scroll update and the current Selected label gets the selected text color
    /// </summary>
    internal class NumberAutoScrollView : ScrollView
    {
        /// <summary>
        /// Number of blank labels placed before and after the numbers, so that the first and last
        /// numbers can be centered.
        /// </summary>
        private readonly int spacing;
        public int Number { get; set; }

        private StackLayout layout;
        private Label selected;
        /// <summary>
        /// Set while ScrollToNumber's own animation runs, so the Scrolled handler ignores those
        /// events and does not restart the timer.
        /// </summary>
        private bool animationRunning;

        public NumberAutoScrollView(int start, int end, int spacing)
        {
            Number = start;
            this.spacing = spacing;
            layout = new StackLayout {Spacing = 0};
            Orientation = ScrollOrientation.Vertical;
            Content = layout;

            for (int i = 0; i < spacing; i++)
                layout.Children.Add(new Label { FontSize = 35 });

            for (int i = start; i < end; i++)
            {
                var label = new Label
                {
                    Text = i.ToString("00"),
                    FontSize = 35,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                label.SetDynamicResource(Label.TextColorProperty, "ClockPickerTextColor");
                layout.Children.Add(label);
            }

            for (int i = 0; i < spacing; i++)
                layout.Children.Add(new Label { FontSize = 35 });

            // Each scroll event restarts this timer, so it fires only 300 ms after the last one.
            // Elapsed runs off the UI thread, and ScrollToNumber dispatches its UI work to the
            // main thread.
            var scrollStopTimer = new System.Timers.Timer(300);
            scrollStopTimer.Elapsed += (s, e) =>
            {
                scrollStopTimer.Stop();
                ScrollToNumber();
            };

            Scrolled += (s, e) =>
            {
                if (animationRunning)
                {
                    return;
                }

                // Example: 30 labels (24 hours plus 6 blanks) in content 1500 high gives 50 per
                // label. With Height 100 and ScrollY 400 the center is at 450, which is label 9,
                // so Number is 6.
                double childsHeight = Content.Height / layout.Children.Count;
                double scroll = e.ScrollY + Height / 2;
                double middle = scroll / childsHeight;

                Number = (int)(middle - spacing);

                // Clamps Number to the number labels, from 0 to the count minus both paddings
                // minus one, which is 0 to 23 for hours.
                if (Number < 0)
                    Number = 0;
                else if (Number > layout.Children.Count - 2 * spacing - 1)
                    Number = layout.Children.Count - 2 * spacing - 1;
                scrollStopTimer.Stop();
                scrollStopTimer.Start();
            };
        }

        /// <summary>
        /// Calculate the ScrollPosition based on the Number
        /// </summary>
        private double CalculateScrollY()
        {
            double childsHeight = Content.Height / layout.Children.Count;
            // Inverse of the Scrolled math: the label's top plus half a label, minus half the
            // view. Number 6 gives 9*50 + 25 - 50 = 425.
            return ((Number + spacing) * childsHeight) - Height / 2 + childsHeight / 2;
        }

        /// <summary>
        /// Scroll the ScrollView to the current Number
        /// </summary>
        public void ScrollToNumber()
        {
            double scrollTo = CalculateScrollY();
            Device.BeginInvokeOnMainThread(async () =>
            {
                var newSelected = (Label)layout.Children[this.Number + spacing];
                newSelected.TextColor = Color.Gray;
                newSelected.SetDynamicResource(Label.TextColorProperty, "ClockPickerTextColor");
                animationRunning = true;
                await ScrollToAsync(0, scrollTo, true);
                // Only after the animated scroll completes does the old label lose the selected
                // color and the new one gain it.
                selected?.SetDynamicResource(Label.TextColorProperty, "ClockPickerTextColor");
                selected = newSelected;
                newSelected.SetDynamicResource(Label.TextColorProperty, "ClockPickerTextSelectedColor");
                animationRunning = false;
            });
        }
    }

}
