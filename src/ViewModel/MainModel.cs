/*
 * Root binding object; App creates it, and its FeedItems list is filled by MainPage.
 */
using System.Collections.ObjectModel;

namespace PriveRix.ViewModel
{
    public class MainModel
    {
        public ObservableCollection<ItemModel> FeedItems { get; set; }
    }
}
