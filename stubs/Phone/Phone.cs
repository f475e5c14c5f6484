// Stands in for the phone's runtime: pages, the frame and its navigation (Microsoft.Phone.Controls,
// System.Windows.Navigation), and the shell's app bar and lifetime service (Microsoft.Phone.Shell).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Nothing here reads or passes navigation details; the phone runtime's NavigationEventArgs
    /// also carries the target Uri and content, which this stub leaves out.
    /// </summary>
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool Navigate(Uri source) => frame.Navigate(source);

        public void GoBack() => frame.GoBack();
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public NavigationService NavigationService { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // "/Page.xaml?k=v": the page class is the x:Class of that XAML, embedded in the app's assembly.
        public bool Navigate(Uri source)
        {
            // Navigation finishes before Navigate returns: the page is built, shown and given
            // Navigated, OnNavigatedTo and Loaded at once. The phone's frame navigates
            // asynchronously instead.
            string[] parts = source.OriginalString.Split('?');
            Assembly app = Application.Current.GetType().Assembly;
            using Stream xaml = app.GetManifestResourceStream(parts[0].TrimStart('/'));
            string type = xaml == null ? null : (string)XElement.Load(xaml).Attribute(Xaml.X + "Class");
            if (type == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(type));
            page.NavigationService = new NavigationService(this);
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                string[] keyValue = pair.Split('=');
                page.NavigationContext.QueryString[Uri.UnescapeDataString(keyValue[0])] = Uri.UnescapeDataString(keyValue[1]);
            }
            if (Content is PhoneApplicationPage left) backStack.Push(left);
            Show(page);
            return true;
        }

        public void GoBack() => Show(backStack.Pop());

        /// <summary>
        /// The page being left gets no OnNavigatedFrom call here, unlike the phone's frame.
        /// </summary>
        void Show(PhoneApplicationPage page)
        {
            Content = page;
            var e = new NavigationEventArgs();
            Navigated?.Invoke(this, e);
            page.OnNavigatedTo(e);
            page.OnLoaded();
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    // App.xaml's lifetime object: the host raises its events.
    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Nothing in this stub raises Activated, whereas the phone raises it when the app returns
        /// after being deactivated.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        public void Deactivate() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        public void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public event EventHandler Click;

        // The host's tap.
        public void Tap() => Click?.Invoke(this, EventArgs.Empty);
    }
}
