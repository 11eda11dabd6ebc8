using Xamarin.Forms;

namespace TorsaTo.Views
{
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        /// <summary>
        /// Loads the data template.
        /// </summary>
        /// <returns>The data template.</returns>
        private object LoadDataTemplate()
        {
            // Builds a fresh cell tree on each call, so every list item gets its own image and
            // labels; handing back one shared instance would make items overwrite each other.
            var image = new Image()
            {
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
            // Resolves against each item's BindingContext; an item without an ImageStream property
            // shows no picture.
            image.SetBinding(Image.SourceProperty, "ImageStream");
            // Only iOS and Android get a fixed height; other platforms leave HeightRequest unset
            // and size the image from the source.
            if (Device.RuntimePlatform == Device.iOS)
            {
                image.HeightRequest = 150;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                image.HeightRequest = 100;
            }

            var descriptionLabel = new Label()
            {
                LineBreakMode = LineBreakMode.NoWrap
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            // A local FontSize takes precedence over a style setter, so the 8 set below wins over
            // any size in ListItemTextStyle.
            descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            descriptionLabel.FontSize = 8;

            var timeStampLabel = new Label()
            {
                LineBreakMode = LineBreakMode.NoWrap
            };
            timeStampLabel.SetBinding(Label.TextProperty, "TimeStamp");
            timeStampLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            timeStampLabel.FontSize = 8;

            return new ViewCell()
            {
                View = new StackLayout()
                {
                    Children =
                    {
                        image,
                        descriptionLabel,
                        timeStampLabel
                    },
                    Padding = 10
                }
            };
        }
    }
}
