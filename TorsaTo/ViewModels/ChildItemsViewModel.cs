/*
 * Shows the child items of one parent: the command built in the constructor filters the full child
 * list kept in LocalRepository by parent Oid and publishes the matches as a new ChildItems
 * collection.
 */
using TorsaTo.Models;
using TorsaTo.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace TorsaTo.ViewModels
{
    public class ChildItemsViewModel : BaseViewModel
    {
        private ObservableCollection<ChildItem> childItems = new ObservableCollection<ChildItem>();
        public ObservableCollection<ChildItem> ChildItems
        {
            get { return childItems; }
            set
            {
                if (childItems != value)
                {
                    childItems = value;
                    OnPropertyChanged("ChildItems");
                }
            }
        }

        /// <summary>
        /// Reads and writes pass through to LocalRepository.ChildItemListFull, and no copy is held
        /// here.
        /// </summary>
        public ObservableCollection<ChildItem> ChildItemListFull { get { return LocalRepository.ChildItemListFull; } set { LocalRepository.ChildItemListFull = value; OnPropertyChanged("ChildItemListFull"); } }
        public Command LoadChildItemsCommand { get; set; }

        public ChildItemsViewModel(Guid? parentItemOid)
        {
            Title = "Child Items";
            ChildItems = new ObservableCollection<ChildItem>();

            // The lambda captures parentItemOid, so every run of the command filters by the parent
            // given at construction.
            LoadChildItemsCommand = new Command(() => ExecuteLoadChildItemsCommand(parentItemOid));
        }

        private void ExecuteLoadChildItemsCommand(Guid? parentItemOid)
        {
            // Skipping while IsBusy stops overlapping loads. The finally block always clears it,
            // and if the query throws, ChildItems keeps its previous collection.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ChildItems = new ObservableCollection<ChildItem>(from c in ChildItemListFull
                                                                 where c.ParentItem == parentItemOid
                                                                 select c);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
