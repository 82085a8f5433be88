/*
 * Runs xUnit tests on AudioCDCoverSearch through its interface, calling it the way a COM client
 * does. The CoverServer fixture draws covers into a fresh temporary folder and starts
 * ImageSearchServer on it. It points WebRequest.DefaultWebProxy at that server, so the library's
 * web requests, whatever host they name, reach the local files. The fixture is shared by every
 * test in the class and deletes the folder on dispose. The helpers start a search or a download
 * and then poll its progress until it turns negative. A test that swaps the process-wide proxy
 * puts it back in a finally block.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CoverGrabber;
using ImageSearch;
using Xunit;

namespace CoverGrabber.Tests
{
    /// <summary>
    /// Draws covers into a temporary folder and serves them through the search stand-in,
    /// which every web request reaches as its proxy.
    /// </summary>
    public class CoverServer : IDisposable
    {
        /// <summary>
        /// A Guid in the name gives each fixture its own folder, so runs never share or overwrite
        /// files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "covers-" + Guid.NewGuid());
        private readonly ImageSearchServer server;

        public CoverServer()
        {
            Directory.CreateDirectory(Folder);

            // Draws 21 covers, "Abbey Road 00.jpg" to "Abbey Road 20.jpg", each 8 pixels wider
            // than the one before; n = 20 gives 320x160.
            for (int n = 0; n <= 20; n++)
            {
                Draw(string.Format("Abbey Road {0:00}.jpg", n), 160 + 8 * n, 160, n, ImageFormat.Jpeg);
            }

            // Gone.jpg is deleted by one test to make its download fail; Large.bmp is the only
            // BMP.
            Draw("Gone.jpg", 160, 160, 1, ImageFormat.Jpeg);
            Draw("Large.bmp", 100, 100, 2, ImageFormat.Bmp);

            server = new ImageSearchServer(Folder);
            // The port returned by Start goes into the proxy URL, so the server must be running
            // before any test sends a request.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Start(0));
        }

        private void Draw(string name, int width, int height, int seed, ImageFormat format)
        {
            // Seeding with the given number makes the same call draw the same picture on every
            // run.
            Random random = new Random(seed);

            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics gr = Graphics.FromImage(bitmap))
                {
                    gr.Clear(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));

                    for (int i = 0; i < 30; i++)
                    {
                        using (Brush brush = new SolidBrush(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256))))
                        {
                            // Thirty ellipses, each a quarter of the image's width and height, are
                            // placed at random spots over the background.
                            gr.FillEllipse(brush, random.Next(width), random.Next(height), width / 4, height / 4);
                        }
                    }
                }

                bitmap.Save(Path.Combine(Folder, name), format);
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes the files the tests save into the folder, such as
            // "saved.jpg" and "thumb.jpg".
            server.Stop();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The calls of AudioCDCoverSearch, made as a COM client makes them.
    /// </summary>
    public class AudioCDCoverSearchTests : IClassFixture<CoverServer>
    {
        private readonly CoverServer covers;

        public AudioCDCoverSearchTests(CoverServer covers)
        {
            this.covers = covers;
        }

        /// <summary>
        /// The out parameter matches GetRequestProgress and GetDownloadingProgress, so either can
        /// be passed as a method group.
        /// </summary>
        private delegate void Progress(out int percent);

        /// <summary>
        /// Polls every 20 ms until progress turns negative or the time limit passes, and returns
        /// the last value. A non-negative result therefore means it timed out; for example, a
        /// download stuck at 40 returns 40 after 10 seconds.
        /// </summary>
        private static int WaitFor(Progress progress, int seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            int percent;

            do
            {
                Thread.Sleep(20);
                progress(out percent);
            } while (percent >= 0 && watch.Elapsed.TotalSeconds < seconds);

            return percent;
        }

        /// <summary>
        /// Asserts that Search starts (returns 0) and that request progress ends at -1 before the
        /// search is handed back.
        /// </summary>
        private static IAudioCDCoverSearch Searched(string request, int linkCount)
        {
            IAudioCDCoverSearch search = new AudioCDCoverSearch();

            Assert.Equal(0, search.Search(request, linkCount));
            Assert.Equal(-1, WaitFor(search.GetRequestProgress));
            return search;
        }

        /// <summary>
        /// Asserts that the download starts, ends at -1 and that GetCover returns 0 before the
        /// bytes are returned.
        /// </summary>
        private static byte[] Downloaded(IAudioCDCoverSearch search, int size)
        {
            byte[] cover;

            Assert.Equal(0, search.DownloadCover(size));
            Assert.Equal(-1, WaitFor(search.GetDownloadingProgress));
            Assert.Equal(0, search.GetCover(out cover));
            return cover;
        }

        /// <summary>
        /// Lists the first count drawn covers; FoundFiles(6) gives the "Abbey Road 00" to "05"
        /// paths.
        /// </summary>
        private string[] FoundFiles(int count)
        {
            return Enumerable.Range(0, count)
                .Select(n => Path.Combine(covers.Folder, string.Format("Abbey Road {0:00}.jpg", n)))
                .ToArray();
        }

        [Fact]
        public void SearchAsksPageAfterPageUntilItHasAllLinks()
        {
            Searched("Abbey Road", 21);

            // A single page request (page 0) yields 20 results, so asking for 21 links needs a
            // second page.
            StartRequest request = new StartRequest("Abbey Road", 0);
            request.makeRequest().Join();

            Assert.Equal(20, request.getImageInfo().Length);

            IAudioCDCoverSearch search = new AudioCDCoverSearch();

            // Only 21 matching covers are served, so asking for 22 ends in -2 and leaves no cover
            // to download.
            Assert.Equal(0, search.Search("Abbey Road", 22));
            Assert.Equal(-2, WaitFor(search.GetRequestProgress));
            Assert.Equal(1, search.DownloadCover(20));

            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Starting and stopping a listener on port 0 gets a local port that nothing listens
            // on, so requests sent through it fail.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();

            try
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
                Assert.Equal(0, search.Search("Abbey Road", 1));
                Assert.Equal(-2, WaitFor(search.GetRequestProgress));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void DownloadCoverDownloadsOneOfTheFoundCovers()
        {
            IAudioCDCoverSearch search = new AudioCDCoverSearch();
            search.Search("Abbey Road", 6);

            // Called right after Search, with no wait for progress, DownloadCover is expected to
            // return 1.
            Assert.Equal(1, search.DownloadCover(20));

            Assert.Equal(-1, WaitFor(search.GetRequestProgress));
            byte[] cover = Downloaded(search, 20);

            // The downloaded bytes must equal one of the six served files exactly.
            Assert.Contains(FoundFiles(6), f => File.ReadAllBytes(f).SequenceEqual(cover));
        }

        [Fact]
        public void SecondDownloadCoverBringsAnotherCover()
        {
            IAudioCDCoverSearch search = Searched("Abbey Road", 6);

            // With a size of 1 Kb, two downloads in a row must return two different covers, both
            // among the found ones.
            byte[] first = Downloaded(search, 1);
            byte[] second = Downloaded(search, 1);

            Assert.False(first.SequenceEqual(second));
            Assert.Contains(FoundFiles(6), f => File.ReadAllBytes(f).SequenceEqual(second));
        }

        [Fact]
        public void CoverIsTheServedFileUnlessItsDownloadFailed()
        {
            IAudioCDCoverSearch search = Searched("Gone", 1);
            string path = Path.Combine(covers.Folder, "Gone.jpg");
            string name = Path.Combine(covers.Folder, "saved");
            byte[] cover = Downloaded(search, 10);

            Assert.Equal(File.ReadAllBytes(path), cover);
            Assert.Equal(0, search.SaveCover(name));
            // SaveCover adds ".jpg" to the given name.
            Assert.Equal(cover, File.ReadAllBytes(name + ".jpg"));

            // A result without a size.
            Downloader downloader = new Downloader("http://images.example.com/Gone.jpg");
            // Called directly rather than through the search; the asserts that follow expect it to
            // have finished by the time it returns. The example.com host still resolves to the
            // local server through the proxy.
            downloader.downloadImageThread(0);
            Assert.Equal(-1, downloader.getProgress());
            Assert.Equal(cover, downloader.getByteImage());

            // With the served file deleted, the same search's next download must fail, and neither
            // GetCover nor SaveCover has a cover to give.
            File.Delete(path);
            Assert.Equal(0, search.DownloadCover(10));
            Assert.Equal(-2, WaitFor(search.GetDownloadingProgress));
            Assert.Equal(1, search.GetCover(out cover));
            Assert.Equal(1, search.SaveCover(name));
        }

        [Fact]
        public void ThumbnailIsAJpegOfTheChosenCover()
        {
            IAudioCDCoverSearch search = Searched("Abbey Road", 6);
            string name = Path.Combine(covers.Folder, "thumb");
            byte[] thumbnail;

            // Before any cover is downloaded, there is no thumbnail to get or save.
            Assert.Equal(1, search.GetThumbnail(out thumbnail));
            Assert.Equal(1, search.SaveThumbnail(name));

            byte[] cover = Downloaded(search, 20);

            Assert.Equal(0, search.GetThumbnail(out thumbnail));
            Assert.Equal(0, search.SaveThumbnail(name));

            using (Image coverImage = Image.FromStream(new MemoryStream(cover)))
            using (Image thumbImage = Image.FromStream(new MemoryStream(thumbnail)))
            using (Image saved = Image.FromFile(name + ".jpg"))
            {
                Assert.Equal(ImageFormat.Jpeg, thumbImage.RawFormat);
                Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
                Assert.Equal(thumbImage.Size, saved.Size);
                // The thumbnail keeps the cover's aspect ratio to two decimal places; for example,
                // a 240x160 cover needs a thumbnail ratio of 1.50.
                Assert.Equal((double)coverImage.Width / coverImage.Height,
                    (double)thumbImage.Width / thumbImage.Height, 2);
            }
        }

        [Fact]
        public void CancelStopsTheDownload()
        {
            IAudioCDCoverSearch search = Searched("Large", 1);
            byte[] cover;

            Assert.Equal(0, search.DownloadCover(40));
            // Cancel comes right after the download starts; within 10 seconds progress must not
            // reach -1, and no cover can be fetched.
            search.Cancel();

            // Uncancelled, this cover downloads in a few seconds.
            Assert.NotEqual(-1, WaitFor(search.GetDownloadingProgress, 10));
            Assert.Equal(1, search.GetCover(out cover));
        }
    }
}
