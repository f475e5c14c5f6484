/*
 * Builds the coupon list. GetItems takes the page HTML either from the HTML application setting or
 * from a fresh download, and ParseHTML turns each matching anchor into an ItemModel in
 * App.Model.FeedItems. Download_Pics then starts one image request per item, passing the item's
 * index along as UserState. Each finished image is decoded on the UI thread, stored as a JPEG in
 * isolated storage under the last segment of its URL, and assigned to the item at that index. A
 * later parse that finds such a file shows it at once at full width. Selecting a row hands its
 * index to DetailsView.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

using System.Text.RegularExpressions;
using HtmlAgilityPack;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;

using PriveRix.ViewModel;

namespace PriveRix
{
    public partial class MainPage : PhoneApplicationPage
    {
        // 构造函数
        public MainPage()
        {
            InitializeComponent();
            // Passing false lets a cached page from an earlier download be parsed without going to
            // the network.
            GetItems(false);
         }

        //鏈接MainModel Model
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Set on every arrival, so the page binds to the shared App.Model whose FeedItems
            // ParseHTML refills.
            DataContext = App.Model;
            base.OnNavigatedTo(e);
        }

        // ManageFeeds按鈕
        private void manageFeeds_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ManageFeeds.xaml", UriKind.Relative));
        }

        //Reload 網絡獲取數據
        private void reloadFeeds_Click(object sender, EventArgs e)
        {
            GetItems(true);
        }

        // 显示详情
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below also fires SelectionChanged; the count check stops
            // that event from navigating.
            if (MainList.SelectedItems.Count != 0)
            {
                // The index is the row's position in FeedItems, which is what DetailsView reads
                // back.
                NavigationService.Navigate(new Uri("/DetailsView.xaml?item="+ MainList.SelectedIndex, UriKind.Relative));
                // Cleared so that tapping the same row again, after coming back, selects it anew.
                MainList.SelectedIndex = -1;
            }
        }

        // 菜单栏：刷新按钮
        private void button_reload_Click(object sender, EventArgs e)
        {
            // Like reloadFeeds_Click, this always downloads and ignores the cached HTML.
            GetItems(true);
        }

        // 菜单栏：关于按钮
        private void button_about_Click(object sender, EventArgs e)
        {
            MessageBox.Show("必胜客完美优惠券 1.0" + '\n' +
                            "作者：Demo Dev" + '\n' + 
                            "此为第一版，下一版将加入更多功能，多谢关注！", "关于", MessageBoxButton.OK);
        }


        //获取主页内容
        public void GetItems(bool isRefresh)
        {
            // Hidden again at the end of ParseHTML, or in the download's catch block if the fetch
            // or parse throws.
            progressBar_MainList.Visibility = Visibility.Visible;

            // The cache is used only when isRefresh is false and the key exists. After
            // ClearSettings has emptied the store, even GetItems(false) downloads.
            if (!isRefresh && IsolatedStorageSettings.ApplicationSettings.Contains("HTML"))
            {
                ParseHTML(IsolatedStorageSettings.ApplicationSettings["HTML"] as string);
            }
            else
            {
                WebClient client = new WebClient();
                client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                client.DownloadStringAsync(new Uri("http://coupon.5ikfc.com/bsk/"));
            }
        }

        //完成讀取數據，解析
        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result throws when the download failed. In that case control jumps to
                // the catch before the cached copy is replaced, and an exception thrown inside
                // ParseHTML also lands there.
                string resultHtml = e.Result;
                // Stored so that the next GetItems(false) parses this copy instead of downloading
                // again.
                IsolatedStorageSettings.ApplicationSettings["HTML"] = resultHtml;
                ParseHTML(resultHtml);
            }
            catch
            {
                MessageBox.Show("下载数据失败, 可能网络无法连通，请刷新!！");
                progressBar_MainList.Visibility = Visibility.Collapsed;
            }
        }

        //解析HTML
        private void ParseHTML(string str)
        {
            //**清空 items
            App.Model.FeedItems.Clear();

            //**加載HTML文件
            HtmlDocument doc = new HtmlDocument();
            // The XPath below selects every anchor directly inside the first div of the fifth
            // body-level div. Each anchor's outer HTML must contain an img tag with src, alt and
            // class="thumImg" in exactly that order, or the anchor yields no item.
            doc.LoadHtml(str);

            //**Xpath定位元素（关键分析处）
            HtmlNodeCollection CouponNodes = doc.DocumentNode.SelectNodes("/html[1]/body[1]/div[5]/div[1]/a");
            //**遍历所有有用Node节点
            foreach (HtmlNode node in CouponNodes)
            {
                //**获取Node节点的outerHtml
                var item_html = node.OuterHtml;
                //**正则匹配
                GroupCollection matchProps =
                    Regex.Match(item_html,
                    "<img src=\"(.*?)\" alt=\"(.*?)\" class=\"thumImg\">").Groups;
                // An unmatched node gives Match.Empty, whose Groups.Count is 1, so it is passed
                // over; a match has the whole match and the two capture groups.
                if (matchProps.Count == 3)
                {
                    //**获取优惠券详情
                    // The full-width comma and '+' both become line breaks, so a description such
                    // as "A+B，C" shows as three lines.
                    var itemDetails = matchProps[2].ToString().Trim().Replace('+', '\n').Replace('，', '\n');
                    //**获取图像Url地址
                    string itemUrl = matchProps[1].ToString().Trim();
                    //**根据Url获取图像文件名称
                    var urls = itemUrl.Split('/');
                    // For example, a URL ending in /pics/a1.jpg gives a1.jpg. OpenReadCompleted
                    // derives the same name, so the file it saves is the one found here next time.
                    string itemPicName = urls[urls.Length - 1];


                    //**设置 ItemPic
                    int w = 160;
                    // The placeholder arrow is shown at width 160 until an image is found, either
                    // here in storage or later through a download, which moves the width to 380.
                    BitmapImage bitmapImage = new BitmapImage(new Uri("Resource/Image/Arrow Down.png", UriKind.RelativeOrAbsolute));
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (isoFile.FileExists(itemPicName))
                        {
                            using (IsolatedStorageFileStream isoFileStream = isoFile.OpenFile(itemPicName, FileMode.Open, FileAccess.Read))
                            {
                                // The stream is read while still open inside the using blocks; the
                                // cached file takes the placeholder's place.
                                bitmapImage.SetSource(isoFileStream);
                                w = 380;
                            }
                        }
                    }
                    //**add to App.Model.FeedItems
                    App.Model.FeedItems.Add(new ItemModel { 
                        ItemPic = bitmapImage, 
                        ItemUrl = itemUrl, 
                        ItemDetails = itemDetails,
                        ItemPicWidth = w,
                        ItemTitle = "必胜客优惠券",
                    });
                }
             }

            //下载图像
            Download_Pics();

            //设置 ProgressBar 为隐藏
            progressBar_MainList.Visibility = Visibility.Collapsed;
        }

        //下载图片
        private void Download_Pics()
        {
            // Every item is requested, including those already found in storage, so each parse
            // re-downloads and rewrites every image.
            for (int i = 0; i < App.Model.FeedItems.Count; i++)
            {
                string url = App.Model.FeedItems[i].ItemUrl;
                DownLoadFile(url, i);
            }

        }

        //异步DownLoadFile
        private void DownLoadFile(string Url, int _index)
        {
            WebClient client = new WebClient();
            client.Headers["Host"] = "www.5ikfc.com";
            // The index travels as UserState, so the completion handler knows which item the
            // stream belongs to.
            client.OpenReadAsync(new Uri(Url, UriKind.RelativeOrAbsolute), _index);
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(Client_OpenReadCompleted);
        }

        //Download Completed Event
        private void Client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                // e.Result throws for a failed request, which shows one message box per failed
                // image. On success, the stream and index are queued to run OpenReadCompleted
                // through the page's Dispatcher.
                Dispatcher.BeginInvoke(new ShowDownloadCompleted(this.OpenReadCompleted), new Object[] { e.Result, (int)e.UserState });
            }
            catch
            {
                MessageBox.Show("下载数据失败, 可能网络无法连通！");
            }
        }

        /// <summary>
        /// Signature that matches OpenReadCompleted, so it can be wrapped for
        /// Dispatcher.BeginInvoke with the stream and index as arguments.
        /// </summary>
        private delegate void ShowDownloadCompleted(Stream _Stream, int _index);
        private void OpenReadCompleted(Stream _Stream, int _index)
        {
            if (!_Stream.Equals(null))
            {
                BitmapImage _bImage = new BitmapImage();
                // The image is decoded from the stream before the stream is closed on the next
                // line.
                _bImage.SetSource(_Stream);
                _Stream.Close();

                // The item is looked up by the index given when the request started, and its URL
                // supplies the file name the same way ParseHTML does.
                string url = App.Model.FeedItems[_index].ItemUrl;
                var urls = url.Split('/');
                string fileName = urls[urls.Length - 1];


                // The image is re-encoded as a JPEG at its own pixel size with quality 85,
                // whatever format was downloaded. Any older file of that name is deleted first, so
                // the file is written from scratch.
                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    //如果已存在该文件，则删除该文件
                    if (isolatedStorageFile.FileExists(fileName))
                    {
                        isolatedStorageFile.DeleteFile(fileName);
                    }
                    //创建新文件
                    IsolatedStorageFileStream isolatedStorageFileStream = isolatedStorageFile.CreateFile(fileName);
                    //以只写的方式打开位图
                    WriteableBitmap writeableBitmap = new WriteableBitmap(_bImage);
                    //将输出流保存到此文件中
                    writeableBitmap.SaveJpeg(isolatedStorageFileStream, writeableBitmap.PixelWidth, writeableBitmap.PixelHeight, 0, 85);
                    isolatedStorageFileStream.Close();
                }
                // Both setters raise PropertyChanged, so the bound row swaps the placeholder for
                // this image and widens it to 380, the width a cached image also gets.
                App.Model.FeedItems[_index].ItemPic = _bImage;
                App.Model.FeedItems[_index].ItemPicWidth = 380;
            }
        }
    }
}
