// Stands in for the coupon web site, on 127.0.0.1, both as an HTTP proxy and directly: /bsk/ is a page built
// from a folder of coupons (coupons.txt: a picture file name, a tab, the details text, a line a coupon),
// /bsk/img/NAME serves that picture from the folder, anything else is 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CouponSite
{
    public class Site
    {
        readonly TcpListener listener;
        readonly string folder;

        public Site(string folder, int port)
        {
            this.folder = folder;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Stop() => listener.Stop();

        // CouponSite FOLDER PORT
        static void Main(string[] args)
        {
            var site = new Site(args[0], int.Parse(args[1]));
            Console.WriteLine("coupon site on http://127.0.0.1:" + site.Port + "/bsk/");
            Thread.Sleep(Timeout.Infinite);
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string target = reader.ReadLine().Split(' ')[1], host = "", line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = line.Substring(5).Trim();
                // A proxy request names an absolute URL; a direct one a path on the Host header's host.
                Uri url = new Uri(new Uri("http://" + host), target);
                string path = Uri.UnescapeDataString(url.AbsolutePath), status = "200 OK", type = "text/html; charset=utf-8";
                string picture = Path.Combine(folder, Path.GetFileName(path));
                byte[] body;
                if (path == "/bsk/")
                    body = Encoding.UTF8.GetBytes(Page(url.Authority));
                else if (path.StartsWith("/bsk/img/") && File.Exists(picture))
                {
                    body = File.ReadAllBytes(picture);
                    type = "image/" + Path.GetExtension(picture).TrimStart('.');
                }
                else
                {
                    status = "404 Not Found";
                    body = Encoding.UTF8.GetBytes("not found");
                }
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                stream.Write(body);
            }
        }

        // The coupons are links in the div inside body's fifth div, each wrapping a picture whose alt is the details.
        string Page(string host) =>
            "<html><head><meta charset=\"utf-8\"><title>coupons</title></head><body>\n<div></div>\n<div></div>\n<div></div>\n<div></div>\n<div><div>\n"
            + string.Concat(File.ReadAllLines(Path.Combine(folder, "coupons.txt")).Where(l => l.Contains('\t')).Select(l => l.Split('\t'))
                .Select(c => $"<a href=\"#\"><img src=\"http://{host}/bsk/img/{c[0]}\" alt=\"{c[1]}\" class=\"thumImg\"></a>\n"))
            + "</div></div>\n</body></html>\n";
    }
}
