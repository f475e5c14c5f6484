/*
 * Creates the state every page shares before any page exists. Topics is loaded from the bundled
 * XML file, and Model gets an empty FeedItems collection, so bindings and MainPage's parser never
 * meet a null list. The root frame is built once, guarded by a flag, and becomes RootVisual only
 * after its first navigation; that handler then unhooks itself. Deactivation and closing both wipe
 * all application settings, including the HTML copy MainPage caches there. So a start that builds
 * MainPage again finds no cached page and downloads it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PriveRix.ViewModel;
using System.Xml.Linq;

namespace PriveRix
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        //**静态的全局Model
        public static MainModel Model;
        //**静态的全局Xml-Datas
        public static XElement Topics;

        /// <summary>
        /// Set at the end of InitializePhoneApplication, so a second call returns at once instead
        /// of creating another frame and subscribing its handlers twice.
        /// </summary>
        private bool phoneApplicationInitialized;

        //構造函数；Construct App
        public App()
        {
            // XML ファイルからのデータ読取の処理:
            Topics = XElement.Load("Resource/Topics.xml");

            // Created here, ahead of InitializeComponent and any navigation, because MainPage
            // clears and fills Model.FeedItems and DetailsView indexes into it without checking
            // for null.
            Model = new MainModel();
            Model.FeedItems = new ObservableCollection<ItemModel>();
            
            // ハンドルされていない例外のグローバル ハンドラー
            UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Application_UnhandledException);

            // 標準の Silverlight 初期化
            InitializeComponent();

            // 電話固有の初期化
            InitializePhoneApplication();
        }

        // 启动、关闭与激活
        private void Application_Launching(object sender, LaunchingEventArgs e) { }
        private void Application_Activated(object sender, ActivatedEventArgs e) { }
        /// <summary>
        /// Launching and Activated keep nothing, while Deactivated and Closing drop the whole
        /// settings store rather than only the cached page.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e) { ClearSettings(); }
        private void Application_Closing(object sender, ClosingEventArgs e) { ClearSettings(); }

        // ナビゲーション障害が発生すると code を実行します
        void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // ナビゲーションに失敗しました。ブレークしてデバッガーを実行してください 
                System.Diagnostics.Debugger.Break();
            }
        }

        // ハンドルされていない例外が発生すると code を実行します
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Only breaks into an attached debugger; e.Handled is left unset here.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // ハンドルされていない例外が発生しました。ブレークしてデバッガーを実行してください 
                System.Diagnostics.Debugger.Break();
            }
        }

        // 電話アプリケーションの初期化
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // RootFrame を作成します。ただし、これは Visual が生成されるまで CompleteInitializePhoneApplication() 内では割り当てないでください
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is assigned in the Navigated handler, so the frame goes on screen only
            // once it holds the first page.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // ナビゲーション時のエラー処理を処理します
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            //必要に応じて、初期化を再度実行しないことをマークします
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // ナビゲーションフレームが RootVisual 内に配置されていることを確認します
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // RootFrame_Navigated ハンドラーを削除して、後で発生する不要なナビゲーションを防ぎます
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        /// <summary>
        /// Clear removes every key, not just HTML, and Save writes the emptied store out straight
        /// away.
        /// </summary>
        private void ClearSettings()
        {
            IsolatedStorageSettings.ApplicationSettings.Clear();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
}
