// Stands in for the phone's Silverlight runtime: the application, its elements and controls, bindings,
// the message box and the one UI dispatcher, with the members that the app and its host call.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class Application
    {
        internal static Application Current;

        public Application()
        {
            Current = this;
            SynchronizationContext.SetSynchronizationContext(new Dispatcher.Context());
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        internal bool Handle()
        {
            var args = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }

        // Builds the component from its XAML, embedded in the component's assembly under its file name.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string name = resourceLocator.OriginalString.Split(";component/")[1];
            using var xaml = component.GetType().Assembly.GetManifestResourceStream(name);
            Xaml.Apply(component, component, XElement.Load(xaml));
        }
    }

    public class UIElement
    {
        object dataContext;
        bool ownDataContext;
        Dictionary<string, object> names;
        internal readonly List<Binding> Bindings = new List<Binding>();

        internal UIElement Parent;
        public Visibility Visibility { get; set; }
        public double Width { get; set; } = double.NaN;
        public Dispatcher Dispatcher => Dispatcher.UI;
        public event RoutedEventHandler Loaded;

        // Inherited from the parents unless set here; setting it updates the bindings below.
        public object DataContext
        {
            get => ownDataContext ? dataContext : Parent?.DataContext;
            set { dataContext = value; ownDataContext = true; Refresh(); }
        }

        internal virtual IEnumerable<UIElement> Elements => Enumerable.Empty<UIElement>();

        void Refresh()
        {
            foreach (Binding binding in Bindings) binding.Update();
            foreach (UIElement element in Elements)
                if (!element.ownDataContext) element.Refresh();
        }

        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
        internal void Register(string name, object element) => (names ??= new Dictionary<string, object>())[name] = element;
        public object FindName(string name) => names != null && names.TryGetValue(name, out object element) ? element : null;
    }

    // {Binding Path}: reads Path from the element's DataContext, again when its source raises PropertyChanged for it.
    internal class Binding
    {
        readonly UIElement target;
        readonly PropertyInfo property;
        readonly string path;
        INotifyPropertyChanged source;

        internal Binding(UIElement target, PropertyInfo property, string path)
        {
            this.target = target;
            this.property = property;
            this.path = path;
        }

        internal void Update()
        {
            object context = target.DataContext;
            if (source != context)
            {
                if (source != null) source.PropertyChanged -= Changed;
                source = context as INotifyPropertyChanged;
                if (source != null) source.PropertyChanged += Changed;
            }
            // Only a single property name is looked up, so a dotted path finds nothing and gives
            // null here; Silverlight follows each step of a property path.
            object value = context?.GetType().GetProperty(path)?.GetValue(context);
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
                value = Convert.ChangeType(value, property.PropertyType);
            property.SetValue(target, value);
        }

        void Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == path) Update();
        }
    }

    public enum MessageBoxButton { OK }

    public enum MessageBoxResult { OK }

    // Shows its caption and text on standard output, the host's screen.
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Returns OK at once without waiting, whereas the phone's message box blocks until it
            // is dismissed.
            Console.WriteLine(caption + "\n" + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        readonly Queue<Action> queue = new Queue<Action>();
        int operations;

        public void BeginInvoke(Delegate d, params object[] args) => Post(() => d.DynamicInvoke(args));

        void Post(Action work)
        {
            lock (queue)
            {
                queue.Enqueue(work);
                Monitor.PulseAll(queue);
            }
        }

        // The host's loop: runs queued work until the queue is empty and no async operation is under way.
        public static void Run()
        {
            while (true)
            {
                Action work;
                lock (UI.queue)
                {
                    while (UI.queue.Count == 0 && UI.operations > 0) Monitor.Wait(UI.queue);
                    if (UI.queue.Count == 0) return;
                    work = UI.queue.Dequeue();
                }
                try { work(); }
                catch (Exception) when (Application.Current.Handle()) { }
            }
        }

        // Posts to the UI dispatcher, and counts the async operations under way (WebClient's).
        internal class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UI.Post(() => d(state));

            public override void OperationStarted()
            {
                lock (UI.queue) UI.operations++;
            }

            public override void OperationCompleted()
            {
                lock (UI.queue)
                {
                    UI.operations--;
                    Monitor.PulseAll(UI.queue);
                }
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class ContentControl : UIElement
    {
        UIElement content;

        public UIElement Content
        {
            get => content;
            // Setting null throws here, because the value's Parent is set; the phone's
            // ContentControl accepts null content.
            set { content = value; value.Parent = this; }
        }

        internal override IEnumerable<UIElement> Elements => new[] { content };
    }

    public class Panel : UIElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        internal override IEnumerable<UIElement> Elements => Children;
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class TextBlock : UIElement
    {
        public string Text { get; set; }
    }

    public class Image : UIElement
    {
        public ImageSource Source { get; set; }
    }

    public class ProgressBar : UIElement { }

    // Keeps its content unbuilt; each list row is built from it.
    public class DataTemplate
    {
        internal XElement Content;
        internal UIElement LoadContent() => (UIElement)Xaml.Create(null, Content);
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class ListBox : UIElement
    {
        IEnumerable itemsSource;
        int selectedIndex = -1;

        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        // One row a item, built from ItemTemplate with the item as its DataContext.
        public List<UIElement> Rows { get; private set; } = new List<UIElement>();

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (value == itemsSource) return;
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= ItemsChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged items) items.CollectionChanged += ItemsChanged;
                ItemsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        // A tap sets it; as on the phone, SelectionChanged is raised only when the selection changes.
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public IList SelectedItems => selectedIndex < 0 ? new List<object>() : new List<object> { itemsSource.Cast<object>().ElementAt(selectedIndex) };

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add) Rows.Insert(e.NewStartingIndex, Row(e.NewItems[0]));
            else Rows = itemsSource.Cast<object>().Select(Row).ToList();
            if (e.Action == NotifyCollectionChangedAction.Reset) SelectedIndex = -1;
        }

        UIElement Row(object item)
        {
            // With no ItemTemplate this throws, whereas the phone's ListBox shows each item's text
            // instead.
            UIElement row = ItemTemplate.LoadContent();
            row.Parent = this;
            row.DataContext = item;
            return row;
        }
    }
}
