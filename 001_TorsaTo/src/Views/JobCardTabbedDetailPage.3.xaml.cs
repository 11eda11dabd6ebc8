namespace TorsaTo.Views
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Workorder detail
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        #region Constructor

        public JobCardTabbedDetailPage(string workOrderId)
        {
            this.InitializeComponent();
        }
        #endregion

        #region Help Methods.
        /// <summary>
        /// List item data template
        /// </summary>
        /// <returns>returns data template</returns>
        public Xamarin.Forms.DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // labels and layout instead of sharing one set.
            Xamarin.Forms.DataTemplate template = new Xamarin.Forms.DataTemplate(() =>
            {
                Xamarin.Forms.ViewCell viewCell = new Xamarin.Forms.ViewCell();
                Xamarin.Forms.StackLayout parentStackLayout = new Xamarin.Forms.StackLayout { Padding = 10 };
                Xamarin.Forms.Label label = new Xamarin.Forms.Label { FontSize = 16, LineBreakMode = LineBreakMode.NoWrap };
                label.SetBinding(Xamarin.Forms.Label.TextProperty, "Description");
                // The style is looked up by key and reapplied if the resource changes. FontSize
                // set directly on the label outranks any font size in the style.
                label.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "ListItemDetailTextStyle");
                Xamarin.Forms.Label label1 = new Xamarin.Forms.Label { FontSize = 8, LineBreakMode = LineBreakMode.NoWrap };
                label1.SetBinding(Xamarin.Forms.Label.TextProperty, "UserDisplayName");
                label1.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "ListItemTextStyle");
                Xamarin.Forms.Label label2 = new Xamarin.Forms.Label { FontSize = 8, LineBreakMode = LineBreakMode.NoWrap };
                // With no string format on this binding, the date shows in its default text form.
                label2.SetBinding(Xamarin.Forms.Label.TextProperty, "DateTime");
                label2.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "ListItemTextStyle");

                // The order of adding sets the order from top to bottom: description, then user
                // name, then date.
                parentStackLayout.Children.Add(label);
                parentStackLayout.Children.Add(label1);
                parentStackLayout.Children.Add(label2);
                viewCell.View = parentStackLayout;
                return viewCell;
            });

            return template;
        }
        #endregion
    }
}
