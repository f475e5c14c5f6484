using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CouponSite;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriveRix.Tests
{
    // Each test starts the app as the phone does, against the coupon site stand-in serving a copy of its sample.
    public class AppTests : IDisposable
    {
        /// <summary>
        /// The app prints this when a coupon's picture cannot be downloaded; the tests only check
        /// that the captured screen contains it.
        /// </summary>
        const string PictureFailed = "下载数据失败, 可能网络无法连通！";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fresh copy, and
        /// Dispose deletes it.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly Site site;
        readonly StringWriter screen = new StringWriter();
        App app;

        public AppTests()
        {
            // Relative paths such as "sample" here, and the app's placeholder picture, resolve
            // against the test output folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            foreach (string file in Directory.GetFiles("sample")) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            // Port 0 lets the system choose a free port; Site.Port reads the one actually bound.
            site = new Site(folder, 0);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + site.Port);
            // ApplicationSettings is loaded once per process and kept, so an earlier test's values
            // must be cleared in memory. Deleting the store's files removes the saved settings
            // file and the saved pictures.
            IsolatedStorageSettings.ApplicationSettings.Clear();
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (string file in store.GetFileNames()) store.DeleteFile(file);
            // MessageBox writes to standard output, so the screen captures every message the app
            // shows.
            Console.SetOut(screen);
        }

        public void Dispose()
        {
            site.Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Takes the text before the first tab on each line, in file order. A line with no tab
        /// still yields its whole text, whereas Site.Page skips such lines.
        /// </summary>
        string[] Pictures => File.ReadAllLines(Path.Combine(folder, "coupons.txt")).Select(l => l.Split('\t')[0]).ToArray();
        PhoneApplicationService Service => (PhoneApplicationService)app.ApplicationLifetimeObjects[0];
        static ListBox List(PhoneApplicationPage page) => (ListBox)page.FindName("MainList");
        /// <summary>
        /// These helpers assume each row is a panel whose child 0 is the title, child 1 the picture
        /// and child 2 the details.
        /// </summary>
        static TextBlock RowText(ListBox list, int row, int line) => (TextBlock)((Panel)list.Rows[row]).Children[line];
        static Image RowImage(ListBox list, int row) => (Image)((Panel)list.Rows[row]).Children[1];

        /// <summary>
        /// Dispatcher.Run returns only when no work is queued and no WebClient operation is under
        /// way, so the page and every picture download have finished before this returns.
        /// </summary>
        PhoneApplicationPage Start()
        {
            app = new App();
            Service.Launch();
            app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Dispatcher.Run();
            return (PhoneApplicationPage)app.RootFrame.Content;
        }

        /// <summary>
        /// Single fails the test if no button, or more than one, has that text.
        /// </summary>
        static void Tap(PhoneApplicationPage page, string button)
        {
            page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Single(b => b.Text == button).Tap();
            Dispatcher.Run();
        }

        [Fact]
        public void StartsOnMainPageBoundToTheModel()
        {
            app = new App();
            Assert.Empty(App.Model.FeedItems);
            Assert.IsType<PhoneApplicationService>(Assert.Single(app.ApplicationLifetimeObjects));
            Assert.Null(app.RootVisual);
            app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Assert.Same(app.RootFrame, app.RootVisual);
            Assert.Same(App.Model.FeedItems, List(Assert.IsType<MainPage>(app.RootFrame.Content)).ItemsSource);
            // Drains the work this navigation queued; the dispatcher is shared, so leftover work
            // would otherwise run in the next test.
            Dispatcher.Run();
        }

        [Fact]
        public void ListsTheSitesCouponsInOrder()
        {
            var page = Start();
            var list = List(page);
            Assert.Equal(Pictures, App.Model.FeedItems.Select(i => i.ItemUrl.Split('/').Last()));
            Assert.Equal("超级至尊比萨\n饮料两杯\n限堂食", App.Model.FeedItems[0].ItemDetails);
            Assert.Equal(Pictures.Length, list.Rows.Count);
            for (int row = 0; row < list.Rows.Count; row++)
            {
                Assert.Equal(App.Model.FeedItems[row].ItemTitle, RowText(list, row, 0).Text);
                Assert.Equal(App.Model.FeedItems[row].ItemDetails, RowText(list, row, 2).Text);
            }
            // The downloaded page is cached under "HTML"; the cache tests depend on this.
            Assert.Contains(App.Model.FeedItems[0].ItemUrl, (string)IsolatedStorageSettings.ApplicationSettings["HTML"]);
            Assert.Equal(Visibility.Collapsed, ((ProgressBar)page.FindName("progressBar_MainList")).Visibility);
        }

        [Fact]
        public void RefreshOverTheCachedPageListsWhatTheSiteServesNow()
        {
            var page = Start();
            // The new list has one coupon, so a single row proves the refresh downloaded the page
            // again instead of reusing the cached copy.
            File.WriteAllText(Path.Combine(folder, "coupons.txt"), "pasta.png\t新的优惠\n");
            Tap(page, "刷新");
            var list = List(page);
            Assert.Single(list.Rows);
            Assert.Equal("新的优惠", RowText(list, 0, 2).Text);
        }

        [Fact]
        public void SiteDownAtFirstStartShowsTheDownloadFailedMessage()
        {
            // Settings and store were emptied, so with the site down there is no cached page to
            // fall back on.
            site.Stop();
            var page = Start();
            Assert.Contains("下载数据失败, 可能网络无法连通，请刷新!！", screen.ToString());
            Assert.Equal(Visibility.Collapsed, ((ProgressBar)page.FindName("progressBar_MainList")).Visibility);
            Assert.Empty(List(page).Rows);
        }

        [Fact]
        public void SavesEachPictureAsJpegAndShowsItAt380()
        {
            var list = List(Start());
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            for (int row = 0; row < list.Rows.Count; row++)
            {
                using var original = SKBitmap.Decode(Path.Combine(folder, Pictures[row]));
                var shown = (BitmapSource)RowImage(list, row).Source;
                Assert.Equal((original.Width, original.Height), (shown.PixelWidth, shown.PixelHeight));
                Assert.Equal(380, RowImage(list, row).Width);
                // Each picture is saved in the store under its own file name, as a JPEG of the
                // original size.
                using var saved = SKCodec.Create(store.OpenFile(Pictures[row], FileMode.Open));
                Assert.Equal(SKEncodedImageFormat.Jpeg, saved.EncodedFormat);
                Assert.Equal((original.Width, original.Height), (saved.Info.Width, saved.Info.Height));
            }
        }

        [Fact]
        public void CachedPageListsTheSavedPicturesWhileTheSiteIsDown()
        {
            Start();
            site.Stop();
            // A link in the coupons' div that wraps no coupon picture is not listed.
            var settings = IsolatedStorageSettings.ApplicationSettings;
            // Site.Page writes the opening of the coupons' div once, so this inserts exactly one
            // extra link, which holds no picture.
            settings["HTML"] = ((string)settings["HTML"]).Replace("<div><div>\n", "<div><div>\n<a href=\"#\">更多</a>\n");
            // This second start has the site down, so rows come from the cached page. Their
            // pictures come from the store through SetSource, which is why UriSource is null.
            var list = List(Start());
            Assert.Equal(Pictures.Length, list.Rows.Count);
            for (int row = 0; row < list.Rows.Count; row++)
            {
                Assert.Null(((BitmapImage)RowImage(list, row).Source).UriSource);
                Assert.Equal(380, RowImage(list, row).Width);
            }
            Assert.Contains(PictureFailed, screen.ToString());
        }

        [Fact]
        public void PictureTheSiteLacksKeepsThePlaceholderAt160()
        {
            // Without the file the site answers 404 for that picture. Only that row keeps the
            // placeholder at 160, while the others load at 380.
            File.Delete(Path.Combine(folder, Pictures[0]));
            var list = List(Start());
            Assert.Equal("Resource/Image/Arrow Down.png", ((BitmapImage)RowImage(list, 0).Source).UriSource.OriginalString);
            Assert.Equal(160, RowImage(list, 0).Width);
            Assert.Equal(380, RowImage(list, 1).Width);
            Assert.Contains(PictureFailed, screen.ToString());
        }

        [Fact]
        public void TappedRowShowsItsPictureAndBackReturnsToTheList()
        {
            var page = Start();
            // Setting SelectedIndex is what a tap does; Dispatcher.Run then completes the
            // navigation it starts.
            List(page).SelectedIndex = 1;
            Dispatcher.Run();
            var details = Assert.IsType<DetailsView>(app.RootFrame.Content);
            Assert.Same(App.Model.FeedItems[1].ItemPic, ((Image)details.FindName("image1")).Source);
            Tap(details, "返回");
            Assert.Same(page, app.RootFrame.Content);
            Assert.Equal(Pictures.Length, List(page).Rows.Count);
            // SelectedIndex ignores an unchanged value, so this second navigation happens only if
            // the app reset the selection after the first one.
            List(page).SelectedIndex = 1;
            Dispatcher.Run();
            Assert.IsType<DetailsView>(app.RootFrame.Content);
        }

        [Fact]
        public void AboutShowsItsCaptionAndVersion()
        {
            var page = Start();
            Tap(page, "关于");
            // MessageBox prints the caption, a newline and then the text, so this expects the
            // caption line followed by the app title and " 1.0".
            Assert.Contains("关于\n" + ((TextBlock)page.FindName("ApplicationTitle")).Text + " 1.0\n", screen.ToString());
        }

        [Fact]
        public void ClosingAndDeactivatingWipeTheSettings()
        {
            Start();
            Service.Close();
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("HTML"));
            // This restart downloads and caches the page again, so the check after Deactivate does
            // not just see what Close already wiped.
            Start();
            Service.Deactivate();
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("HTML"));
        }
    }
}
