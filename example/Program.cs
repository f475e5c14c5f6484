// The phone's part: starts the app with the coupon site at the address given as its network's proxy, prints
// the screen, and reads taps: a number taps that list row, a button's text taps that button, an empty line
// or the end of input closes the app.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

WebRequest.DefaultWebProxy = new WebProxy(args[0]);
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
var app = new PriveRix.App();
var service = (PhoneApplicationService)app.ApplicationLifetimeObjects[0];
service.Launch();
app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
while (true)
{
    Dispatcher.Run();
    var page = (PhoneApplicationPage)app.RootFrame.Content;
    var buttons = page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>();
    Console.WriteLine("------------------------------");
    ListBox list = Show(page.Content, "");
    Console.WriteLine(string.Concat(buttons.Select(b => "[" + b.Text + "] ")));
    string line = Console.ReadLine();
    if (string.IsNullOrEmpty(line)) break;
    if (int.TryParse(line, out int row) && row >= 0 && row < (list?.Rows.Count ?? 0)) list.SelectedIndex = row;
    else buttons.FirstOrDefault(b => b.Text == line)?.Tap();
}
service.Close();
Dispatcher.Run();

// Prints the element and what it holds; returns the list it shows, if any.
static ListBox Show(UIElement element, string indent)
{
    ListBox found = null;
    if (element.Visibility == Visibility.Collapsed) return null;
    switch (element)
    {
        case TextBlock text when !string.IsNullOrEmpty(text.Text):
            Console.WriteLine(indent + text.Text.Replace("\n", "\n" + indent));
            break;
        case Image image:
            var picture = image.Source as BitmapSource;
            string shown = picture is BitmapImage { UriSource: not null } file ? file.UriSource.OriginalString
                : picture != null ? picture.PixelWidth + "x" + picture.PixelHeight : "none";
            Console.WriteLine(indent + "[image " + shown + (double.IsNaN(image.Width) ? "" : ", width " + image.Width) + "]");
            break;
        case ProgressBar:
            Console.WriteLine(indent + "[loading...]");
            break;
        case ListBox rows:
            for (int i = 0; i < rows.Rows.Count; i++)
            {
                Console.WriteLine(indent + i + ".");
                Show(rows.Rows[i], indent + "   ");
            }
            found = rows;
            break;
        case Panel panel:
            foreach (UIElement child in panel.Children) found = Show(child, indent) ?? found;
            break;
    }
    return found;
}
