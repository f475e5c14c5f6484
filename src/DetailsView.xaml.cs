/*
 * Shows the picture of one feed item, found by the list position MainPage puts in the item query
 * parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

using HtmlAgilityPack;
using System.IO.IsolatedStorage;
using PriveRix.ViewModel;

namespace PriveRix
{
    public partial class DetailsView : PhoneApplicationPage
    {
        private string selected_index = "";

        public DetailsView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(DetailsView_Loaded);
        }

        // 加载外观
        private void DetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            // 参数传递
            if (NavigationContext.QueryString.TryGetValue("item", out selected_index))
            {
                // For example, ?item=2 shows App.Model.FeedItems[2].ItemPic, which is whichever
                // image the item holds now, the placeholder or the downloaded one; with no item
                // parameter the image is left untouched.
                int index = int.Parse(selected_index);
                this.image1.Source = App.Model.FeedItems[index].ItemPic;
            }
        }

        // 返回按钮
        private void button_back_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
    }
}
