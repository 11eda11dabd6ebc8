// Stand-in for the Syncfusion SfTextInputLayout control: shows its input view (its Content) with a hint, helper and error text.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public View InputView
        {
            get => Content;
            set => Content = value;
        }

        public string Hint { get; set; }

        public string HelperText { get; set; }

        public string ErrorText { get; set; }

        public bool EnablePasswordVisibilityToggle { get; set; }
    }
}
