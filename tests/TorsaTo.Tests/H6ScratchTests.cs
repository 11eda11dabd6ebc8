using System;
using System.Linq;
using ScreenHost;
using TorsaTo.Views;
using TorsaTo.ViewModels;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace TorsaTo.Tests
{
    [Collection("App")]
    public class H6ScratchTests
    {
        private readonly AppSession session;
        private readonly ITestOutputHelper output;

        public H6ScratchTests(AppSession session, ITestOutputHelper output)
        {
            this.session = session;
            this.output = output;
        }

        [Fact]
        public void Scratch()
        {
            session.StartApp();
            session.SignIn();
            var screen = new Screen();
            output.WriteLine(screen.Render());
            output.WriteLine(screen.Do("row 2 2"));
            output.WriteLine(screen.Do("tap 2"));
            var page = (JobCardTabbedDetailPage)((NavigationPage)PhonePlatform.TopPage()).CurrentPage;
            var vm = (JobCardDetailViewModel)page.BindingContext;
            var picker = page.FindByName<Picker>("JobTypePicker");
            var card = TorsaTo.Services.LocalRepository.JobCardList.First();
            var p2 = new JobCardTabbedDetailPage(new JobCardDetailViewModel(card), false);
            var pk2 = p2.FindByName<Picker>("JobTypePicker");
            output.WriteLine($"fresh sel={pk2.SelectedItem} idx={pk2.SelectedIndex} items={pk2.Items.Count}");
            pk2.SelectedItem = "Inspection";
            output.WriteLine($"set sel={pk2.SelectedItem} idx={pk2.SelectedIndex} items={pk2.Items.Count}");
            output.WriteLine($"status={vm.StatusDescription} card={vm.JobCard.StatusDescription}");
            foreach (var order in new[] { 0, 1 })
            {
                var pk = new Picker();
                if (order == 0) { pk.SetBinding(Picker.ItemsSourceProperty, "JobTypeDescriptionList"); pk.SetBinding(Picker.SelectedItemProperty, "JobTypeDescription", BindingMode.OneWay); }
                else { pk.SetBinding(Picker.SelectedItemProperty, "JobTypeDescription", BindingMode.OneWay); pk.SetBinding(Picker.ItemsSourceProperty, "JobTypeDescriptionList"); }
                pk.BindingContext = vm;
                output.WriteLine($"order{order} sel={pk.SelectedItem} idx={pk.SelectedIndex}");
            }
            output.WriteLine($"desc={vm.JobTypeDescription} sel={picker.SelectedItem} idx={picker.SelectedIndex} items={picker.Items.Count} jt={vm.JobCard.JobType}");
        }
    }
}
