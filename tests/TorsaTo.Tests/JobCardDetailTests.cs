using System;
using System.Linq;
using ScreenHost;
using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.ViewModels;
using TorsaTo.Views;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace TorsaTo.Tests
{
    [Collection("App")]
    public class JobCardDetailTests
    {
        private readonly AppSession session;
        private readonly ITestOutputHelper output;

        public JobCardDetailTests(AppSession session, ITestOutputHelper output)
        {
            this.session = session;
            this.output = output;
        }

        [Fact]
        public void Scratch()
        {
            session.StartApp();
            session.SignIn();
            var card = LocalRepository.JobCardList.First(j => j.JobCardNumber == "JC-1001");
            var vm = new JobCardDetailViewModel(card);
            var ivm = new JobCardItemDetailViewModel(vm);
            output.WriteLine("user loc " + App.CurrentUser?.AssignedInventoryLocation);
            output.WriteLine("inv " + string.Join(",", LocalRepository.InventoryLocationList.Select(l => l.Oid + "=" + l.Location)));
            try { output.WriteLine("desc " + ivm.LocationDescription); } catch (Exception e) { output.WriteLine(e.ToString()); }
            var page = new JobCardItemDetailPage(ivm);
            var picker = page.FindByName<Picker>("LocationPicker");
            output.WriteLine("picker " + picker.SelectedItem + " idx " + picker.SelectedIndex + " items " + string.Join(",", picker.Items) + " src " + picker.ItemsSource);
            var p2 = new Picker();
            p2.SetBinding(Picker.ItemsSourceProperty, "InventoryLocationDescriptionList");
            p2.SetBinding(Picker.SelectedItemProperty, "LocationDescription");
            p2.BindingContext = ivm;
            output.WriteLine("p2 " + p2.SelectedItem + " idx " + p2.SelectedIndex);
            p2.SelectedIndex = 0;
            output.WriteLine("p2 " + p2.SelectedItem + " idx " + p2.SelectedIndex + " vm " + ivm.LocationDescription);
        }
    }
}
