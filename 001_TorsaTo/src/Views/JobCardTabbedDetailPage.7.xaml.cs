using Xamarin.Forms;

namespace TorsaTo.Views
{
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        private DataTemplate CreateEquipmentItemTemplate()
        {
            // The factory runs once per realised row, so each cell gets its own labels bound to
            // that row's equipment item.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Padding = new Thickness(10) };

                layout.Children.Add(CreateItemLabel("SerialNumber", "ListItemDetailTextStyle", NamedSize.Medium));
                layout.Children.Add(CreateItemLabel("Make", "ListItemTextStyle", NamedSize.Small));
                layout.Children.Add(CreateItemLabel("Model", "ListItemTextStyle", NamedSize.Small));
                layout.Children.Add(CreateItemLabel("DateBookedIn", "ListItemTextStyle", NamedSize.Small));

                return new ViewCell { View = layout };
            });
        }

        private static Label CreateItemLabel(string path, string styleKey, NamedSize size)
        {
            // NoWrap keeps each value on one line; long text is clipped rather than growing the
            // row.
            var label = new Label { LineBreakMode = LineBreakMode.NoWrap };
            label.SetBinding(Label.TextProperty, path);
            label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            // Set after the dynamic style, so this explicit size takes precedence over any
            // FontSize the shared style defines.
            label.FontSize = Device.GetNamedSize(size, typeof(Label));
            return label;
        }
    }
}
