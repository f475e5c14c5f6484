/*
 * Holds one coupon row for binding. Each setter stores a new value and raises PropertyChanged only
 * when the value differs from the current one, which is what lets a row update in place when
 * MainPage later replaces ItemPic and ItemPicWidth after a download.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace PriveRix.ViewModel
{
    public class ItemModel : INotifyPropertyChanged
    {
        private ImageSource itemPic;
        public ImageSource ItemPic
        {
            get { return itemPic; }
            set
            {
                // ImageSource values are compared by reference, so assigning a new BitmapImage
                // always notifies.
                if (value != itemPic)
                {
                    itemPic = value;
                    NotifyPropertyChanged("ItemPic");
                }
            }
        }

        /// <summary>
        /// MainPage sets this to 160 for the placeholder and 380 once a real image is shown.
        /// </summary>
        private int itemPicWidth;
        public int ItemPicWidth
        {
            get { return itemPicWidth; }
            set
            {
                if (value != itemPicWidth)
                {
                    itemPicWidth = value;
                    NotifyPropertyChanged("ItemPicWidth");
                }
            }
        }

        private string itemUrl;
        public string ItemUrl
        {
            get { return itemUrl; }
            set
            {
                // String != compares contents, so setting an equal URL raises no event.
                if (value != itemUrl)
                {
                    itemUrl = value;
                    NotifyPropertyChanged("ItemUrl");
                }
            }
        }

        private string itemTitle;
        public string ItemTitle
        {
            get { return itemTitle; }
            set
            {
                if (value != itemTitle)
                {
                    itemTitle = value;
                    NotifyPropertyChanged("ItemTitle");
                }
            }
        }

        private string itemDetails;
        public string ItemDetails
        {
            get { return itemDetails; }
            set
            {
                if (value != itemDetails)
                {
                    itemDetails = value;
                    NotifyPropertyChanged("ItemDetails");
                }
            }
        }

        private string itemId;
        public string ItemId
        {
            get { return itemId; }
            set
            {
                if (value != itemId)
                {
                    itemId = value;
                    NotifyPropertyChanged("ItemId");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When nothing is subscribed yet, the handler is null and the call simply does nothing.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
