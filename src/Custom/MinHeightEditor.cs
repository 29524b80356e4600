using System;
using Xamarin.Forms;

namespace ProMISe.Custom
{
    public class MinHeightEditor : Editor
    {
        public double MinHeight { get; set; }

        /// <summary>
        /// MinHeight raises the measured height, but the leftover-height cap is applied last. The
        /// cap wins when MinHeight is larger.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var sizeRequest = base.OnMeasure(widthConstraint, heightConstraint);
            double height = sizeRequest.Request.Height;
            if (height < MinHeight)
            {
                height = MinHeight;
            }

            return new SizeRequest(new Size(sizeRequest.Request.Width, Math.Min(height, GetLeftoverHeight())));
        }

        /// <summary>
        /// Get the leftover height in the parent stacklayout, so the editor will not go over the map
        /// </summary>
        private double GetLeftoverHeight()
        {
            // Example: a page 800 high gives 800 / 2 * 0.65 = 260. This assumes MainPage is
            // already laid out, since its Height is 0 or negative before layout.
            return Application.Current.MainPage.Height / 2 * 0.65;
        }
    }
}
