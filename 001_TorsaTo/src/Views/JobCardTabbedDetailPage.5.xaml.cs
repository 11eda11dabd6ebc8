using Xamarin.Forms;

namespace TorsaTo.Views
{
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        private sealed partial class StockItemTemplate
        {
            /// <summary>
            /// Builds one ViewCell per stock item row. The return type is object because a
            /// DataTemplate's load function returns object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var stockCodeLabel = new Label();
                Grid.SetColumn(stockCodeLabel, 0);
                Grid.SetRow(stockCodeLabel, 0);
                stockCodeLabel.SetBinding(Label.TextProperty, "ItemStockCode");
                stockCodeLabel.LineBreakMode = LineBreakMode.NoWrap;
                // The style comes from a dynamic resource, so a theme change restyles the row. The
                // FontSize and FontAttributes set directly below override the style's values.
                stockCodeLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                stockCodeLabel.FontSize = 16;
                stockCodeLabel.FontAttributes = FontAttributes.Italic;

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                Grid.SetRow(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.LineBreakMode = LineBreakMode.NoWrap;
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                descriptionLabel.FontSize = 12;
                // The bound IsParentStyle value must convert to FontAttributes, or the binding
                // leaves the default.
                descriptionLabel.SetBinding(Label.FontAttributesProperty, "IsParentStyle");

                var quantityLabel = new Label();
                Grid.SetColumn(quantityLabel, 1);
                Grid.SetRow(quantityLabel, 1);
                // A Quantity of 3 shows as "Qty: 3".
                quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity", stringFormat: "Qty: {0}"));
                quantityLabel.LineBreakMode = LineBreakMode.NoWrap;
                quantityLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                quantityLabel.FontSize = 12;
                quantityLabel.SetBinding(Label.FontAttributesProperty, "IsParentStyle");

                // The star widths split the row 70:30. On a 300-wide row, the code and description
                // get 210 and the quantity gets 90.
                var grid = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) }
                    }
                };
                grid.Children.Add(stockCodeLabel);
                grid.Children.Add(descriptionLabel);
                grid.Children.Add(quantityLabel);

                var stackLayout = new StackLayout
                {
                    Padding = new Thickness(10)
                };
                stackLayout.Children.Add(grid);

                return new ViewCell
                {
                    View = stackLayout
                };
            }
        }
    }
}
