namespace TorsaTo.Views
{
    using System.ComponentModel;
    using TorsaTo.Common.Effect;
    using TorsaTo.Custom;
    using TorsaTo.Model;
    using TorsaTo.Services;
    using Syncfusion.XForms.TabView;
    using Xamarin.Forms;

    /// <summary>
    /// Represents a class of Job Card Tabbed Detail Page.
    /// </summary>
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        /// <summary>
        /// Creates the list item template that shows a description.
        /// </summary>
        /// <returns>The data template.</returns>
        private DataTemplate CreateDescriptionItemTemplate()
        {
            // The factory runs once per realized cell, so each row gets its own label and layout.
            return new DataTemplate(() =>
            {
                var descriptionLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // Binds to the row item's Description property; a missing property leaves the text
                // empty.
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                // A dynamic resource reference re-applies the style if the "ListItemTextStyle"
                // resource is replaced at runtime, unlike a static lookup.
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                // The explicit font size is set after the style is attached, so it overrides any
                // FontSize the ListItemTextStyle supplies; the style still governs color and other
                // properties.
                descriptionLabel.FontSize = 16;

                var itemLayout = new StackLayout
                {
                    Padding = new Thickness(10)
                };
                itemLayout.Children.Add(descriptionLabel);

                return new ViewCell
                {
                    View = itemLayout
                };
            });
        }
    }
}
