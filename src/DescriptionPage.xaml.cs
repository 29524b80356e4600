/*
 * Edits one free-text description in an editor. The confirmed value is kept in a field, separate
 * from what the editor shows. Apply copies the editor text into that field, raises an event with
 * it, flags it as applied and pops the page. Cancel and Reset put the stored text back into the
 * editor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProMISe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DescriptionPage : ContentPage
    {
        public delegate void DescriptionPageApplyClickedDelegate(string description);
        public event DescriptionPageApplyClickedDelegate OnDescriptionPageApplyClicked;

        private string text;

        public DescriptionPage(Context context)
        {
            DescriptionApplied = false;
            // The binding context is set before InitializeComponent, so bindings see the view
            // model as the XAML loads.
            BindingContext = new ViewModel.DescriptionViewModel(context);
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus is given on every appearance, so the user can type right away.
            DescriptionEditor.Focus();
        }

        public void Reset()
        {
            DescriptionEditor.Text = text;
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                // Updates the stored value and the editor together, so Cancel then reverts to this
                // value.
                text = value;
                DescriptionEditor.Text = text;
            }
        }

        public void Clear()
        {
            // Null empties both the stored text and the editor, and the applied flag goes back to
            // false.
            Text = null;
            DescriptionApplied = false;
        }

        private async void Cancel_Clicked(object sender, System.EventArgs e)
        {
            // Throws away any typing since the last apply or set.
            DescriptionEditor.Text = text;

            await Navigation.PopAsync();
        }

        private async void Apply_Clicked(object sender, System.EventArgs e)
        {
            text = DescriptionEditor.Text;

            OnDescriptionPageApplyClicked?.Invoke(DescriptionEditor.Text);
            DescriptionApplied = true;

            await Navigation.PopAsync();
        }

        public bool DescriptionApplied
        {
            get; private set;
        }
    }
}
