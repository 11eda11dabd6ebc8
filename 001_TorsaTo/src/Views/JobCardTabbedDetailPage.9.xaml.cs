using TorsaTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        /// <summary>
        /// Builds one photo row: the image bound to ImageStream with its TimeStamp beneath, on each
        /// item's binding context.
        /// </summary>
        private static ViewCell CreateImageItemCell()
        {
            var layout = new StackLayout
            {
                Padding = new Thickness(10)
            };

            var image = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center
            };
            image.SetBinding(Image.SourceProperty, "ImageStream");
            // Only iOS and Android get a fixed height; any other platform leaves the image at its
            // natural size.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    image.HeightRequest = 150;
                    break;
                case Device.Android:
                    image.HeightRequest = 100;
                    break;
            }
            layout.Children.Add(image);

            var timeStampLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap
            };
            timeStampLabel.SetBinding(Label.TextProperty, "TimeStamp");
            // Applied as a dynamic resource, so the style follows later changes to
            // ListItemTextStyle.
            timeStampLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            // Set after the style, so this size overrides any the style gives.
            timeStampLabel.FontSize = 8;
            layout.Children.Add(timeStampLabel);

            return new ViewCell
            {
                View = layout
            };
        }
    }
}
