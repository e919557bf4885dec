/*
 * Fills a category list for one browse level or for a search, filtered by the man, woman and child
 * flags. The load command fetches the level's categories, attaches each one's subcategories and
 * measures, then appends the level's own measures. The search command replaces the list with the
 * store's search results. Both commands share IsBusy, so one started while the other runs is
 * dropped.
 */
using System;
using System.Collections.Generic;
using RadiologyMeasurements.Helpers;
using System.Threading.Tasks;
using RadiologyMeasurements.Models;
using System.Linq;
using Xamarin.Forms;

namespace RadiologyMeasurements.ViewModels
{
    public class BrowseCategoriesViewModel : BaseViewModel
    {
        public Category Parent { get; set; }
        /// <summary>
        /// A plain List, so adding or clearing items raises no change event; a view has to re-read
        /// it after a command finishes.
        /// </summary>
        public List<Category> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command<string> SearchCommand { get; set; }

        private bool Man { get; set; }

        private bool Woman { get; set; }

        private bool Child { get; set; }

        public bool ShowLockedOnSearch { get; set; }

        public BrowseCategoriesViewModel(long? categoryParent, bool man, bool woman, bool child)
        {
            Man = man;
            Woman = woman;
            Child = child;

            Items = new List<Category>();
            // The constructor arguments are captured in this closure, while search reads the
            // stored flags; both hold the same values.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(categoryParent, man, woman, child));
            SearchCommand = new Command<string>(async (search) => await ExecuteSearchCommand(search));
        }

        public bool IsSearch { get; set; } = false;

        async Task ExecuteSearchCommand(string search)
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                IsSearch = true;
                Items.Clear();

                // The list has already been cleared, so a blank search leaves it empty while
                // IsSearch stays true.
                if (string.IsNullOrWhiteSpace(search)) 
                    return;
                
                var items = await DataStore.Search(search, Man, Woman, Child, ShowLockedOnSearch);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task ExecuteLoadItemsCommand(long? categoryParent, bool man, bool woman, bool child)
        {

            if (IsBusy) return;

            IsBusy = true;

            try
                {
                IsSearch = false;
                Items.Clear();

                // With no parent id, Parent keeps whatever value it had, and the null id is passed
                // to the store unchanged.
                if (categoryParent.HasValue)
                {
                    Parent = await DataStore.GetCategory(categoryParent.Value);
                }

                var items = await DataStore.GetItemsAsync(categoryParent, man, woman, child);
                foreach (var item in items)
                {
                    // Children are filled one level deep: the category's own subcategories first,
                    // then its measures. This costs two extra store calls per category.
                    var subItems = await DataStore.GetItemsAsync(item.CategoryId, man, woman, child);
                    item.Children = subItems.ToList();

                    var measures = await DataStore.GetMeasuresAsync(item.CategoryId, man, woman, child);
                    item.Children.AddRange(measures.Cast<Category>().ToList());
                    Items.Add(item);

                }

                // Measures directly under the parent are appended after all categories, so in a
                // completed load the categories come before the measures in Items.
                var measureItems = await DataStore.GetMeasuresAsync(categoryParent, man, woman, child);
                foreach (var item in measureItems)
                {
                    Items.Add(item);
                }

            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task LoadNonCardItems()
        {

        }


    }
}
