// Stand-in for Google Images and the image sites that its results point to,
// for running CoverGrabber where there is no internet. It serves the image files
// of one folder, on 127.0.0.1 only, to clients that use it as their HTTP proxy:
//   /images?q=<words>&start=<n>&gbv=1   a search page in the layout that ResponseParcer reads;
//   /images?q=tbn:<id>:<real url>       the thumbnail of that image, as JPEG;
//   <real url>                          the image file itself (404 where the folder has no such file).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ImageSearch
{
    /// <summary>
    /// Search engine and web site over the image files of one folder.
    /// </summary>
    public class ImageSearchServer
    {
        private const int RESULTS_PER_PAGE = 20;
        private const int THUMBNAIL_SIZE = 150;
        private const string SITE = "http://images.example.com/";

        private static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        private string folder;
        private TcpListener listener;

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        /// <param name="folder">Folder of the image files to serve.</param>
        public ImageSearchServer(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 in the background.
        /// </summary>
        /// <param name="port">Port to listen on, 0 for any free one.</param>
        /// <returns>Port listened on.</returns>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();

            Thread thrd = new Thread(acceptClients);
            thrd.IsBackground = true;
            thrd.Start();

            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
        }

        private void acceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => serve(client));
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
            catch (ObjectDisposedException)
            {
                // Stopped.
            }
        }

        private void serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? "").Split(' ');

                // Every header is read and thrown away, the Host header included, so an
                // origin-form request resolves against localhost, whereas a real web server picks
                // the site from the Host header.
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                    // Headers are not needed.
                }

                if (requestLine.Length < 2)
                {
                    return;
                }

                // Proxy form (http://host/path?query) or origin form (/path?query).
                Uri uri = new Uri(new Uri("http://localhost/"), requestLine[1]);
                string query = getQueryValue(uri.Query, "q");

                try
                {
                    if (uri.AbsolutePath == "/images" && query.StartsWith("tbn:"))
                    {
                        string realURL = query.Substring(query.IndexOf(':', "tbn:".Length) + 1);
                        reply(stream, "200 OK", "image/jpeg", makeThumbnail(findFile(new Uri(realURL))));
                    }
                    else if (uri.AbsolutePath == "/images")
                    {
                        int start;
                        int.TryParse(getQueryValue(uri.Query, "start"), out start);
                        reply(stream, "200 OK", "text/html", Encoding.UTF8.GetBytes(makeSearchPage(query, start)));
                    }
                    else
                    {
                        string path = findFile(uri);
                        reply(stream, "200 OK", "image/" + Path.GetExtension(path).TrimStart('.'), File.ReadAllBytes(path));
                    }
                }
                catch (FileNotFoundException)
                {
                    reply(stream, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("Not found"));
                }
                catch (IOException)
                {
                    // The client went away, as a cancelled download does.
                }
            }
        }

        private static void reply(NetworkStream stream, string status, string contentType, byte[] body)
        {
            // Each reply closes the connection after one request, with no keep-alive as a real web
            // server can offer, so a client opens a new connection for every page, thumbnail and
            // image.
            string head = "HTTP/1.1 " + status + "\r\nContent-Type: " + contentType +
                "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);

            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
        }

        private static string getQueryValue(string query, string name)
        {
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                if (pair.StartsWith(name + "="))
                {
                    return Uri.UnescapeDataString(pair.Substring(name.Length + 1).Replace('+', ' '));
                }
            }

            return "";
        }

        private string[] listImages()
        {
            return Directory.GetFiles(folder)
                .Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();
        }

        private string findFile(Uri url)
        {
            // Only the last path segment is used, so the same file comes back for any host or
            // directory that ends in that file name, whereas a real site picks the file by its
            // host and full path.
            string name = Uri.UnescapeDataString(url.Segments.Last());
            string path = listImages().FirstOrDefault(f => Path.GetFileName(f) == name);

            if (path == null)
            {
                throw new FileNotFoundException(name);
            }

            return path;
        }

        private static Size getThumbnailSize(Image image)
        {
            double scale = Math.Min(1.0, (double)THUMBNAIL_SIZE / Math.Max(image.Width, image.Height));

            return new Size(Math.Max(1, (int)Math.Round(image.Width * scale)),
                Math.Max(1, (int)Math.Round(image.Height * scale)));
        }

        private string makeSearchPage(string query, int start)
        {
            string[] words = query.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] images = listImages();
            StringBuilder page = new StringBuilder("<html><body>\n");

            // A file matches when any query word is part of its name, ignoring case, and the
            // results keep the ordinal file-name order instead of being ranked by relevance as on
            // a real search engine.
            var found = images
                .Where(f => words.Any(w => Path.GetFileNameWithoutExtension(f).ToLowerInvariant().Contains(w)))
                .Skip(start)
                .Take(RESULTS_PER_PAGE);

            foreach (string path in found)
            {
                string realURL = SITE + Uri.EscapeDataString(Path.GetFileName(path));
                long sizeKb = (new FileInfo(path).Length + 1023) / 1024;

                using (Image image = Image.FromFile(path))
                {
                    Size thumb = getThumbnailSize(image);

                    page.AppendFormat("<a href=/imgres?imgurl={0}&h={1}&w={2}&sz={3}&hl=en>" +
                        "<img src=http://images.google.com/images?q=tbn:{4}:{0} width={5} height={6}></a>\n",
                        realURL, image.Height, image.Width, sizeKb, Array.IndexOf(images, path),
                        thumb.Width, thumb.Height);
                }
            }

            return page.Append("</body></html>\n").ToString();
        }

        private static byte[] makeThumbnail(string path)
        {
            using (Image image = Image.FromFile(path))
            {
                Size size = getThumbnailSize(image);

                using (Bitmap thumb = new Bitmap(size.Width, size.Height))
                using (MemoryStream stream = new MemoryStream())
                {
                    using (Graphics gr = Graphics.FromImage(thumb))
                    {
                        gr.DrawImage(image, 0, 0, size.Width, size.Height);
                    }

                    thumb.Save(stream, ImageFormat.Jpeg);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Runs the stand-in: ImageSearch.exe port folder.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: mono ImageSearch.exe <port> <folder>");
                Environment.Exit(1);
            }

            int port = new ImageSearchServer(args[1]).Start(int.Parse(args[0]));
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}; set http_proxy=http://127.0.0.1:{1}", args[1], port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
