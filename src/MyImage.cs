/*
 * Xamarin.Forms image that carries an attached PhotoEntity alongside its content.
 */
using ProMISe.Entities;
using Xamarin.Forms;

namespace ProMISe
{
    public class MyImage : Image
    {
        public PhotoEntity PhotoEntity { get; set; }
    }
}
