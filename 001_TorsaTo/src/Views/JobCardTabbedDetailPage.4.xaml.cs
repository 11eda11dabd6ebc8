using AutoMapper;
using TorsaTo.DataModels;
using TorsaTo.DataModels.ResponseModels;
using TorsaTo.Services;
using TorsaTo.ViewModels.LabourViewModels;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.PopupLayout;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        public JobCardTabbedDetailPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateDateRangeTemplate()
        {
            // The factory runs once per list cell, giving each row its own labels and layout.
            return new DataTemplate(() =>
            {
                var startDateLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap
                };
                startDateLabel.SetBinding(Label.TextProperty, "StartDate");
                // The style is applied as a dynamic resource, so it follows later changes to the
                // resource dictionary; the explicit FontSize set afterwards overrides the style's
                // size, keeping the start date at 16.
                startDateLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                startDateLabel.FontSize = 16;

                var endDateLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap
                };
                endDateLabel.SetBinding(Label.TextProperty, "EndDate");
                endDateLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                // Set after the style for the same reason, so the end date stays at 8, smaller
                // than the start date above it.
                endDateLabel.FontSize = 8;

                var layout = new StackLayout
                {
                    Padding = new Thickness(10)
                };
                layout.Children.Add(startDateLabel);
                layout.Children.Add(endDateLabel);

                // Returns a ViewCell because list templates expect cells, not bare views.
                return new ViewCell
                {
                    View = layout
                };
            });
        }
    }
}
