using System;
using System.Threading;
using CoverGrabber;

namespace CoverGrabberExample
{
    /// <summary>
    /// Plays the part of the COM client: finds, downloads and saves a cover.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Usage: CoverGrabberExample.exe request linkCount sizeKb outputName
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: CoverGrabberExample.exe <request> <link count> <size in Kb> <output name>");
                return 1;
            }

            IAudioCDCoverSearch search = new AudioCDCoverSearch();
            int percent;

            int result = search.Search(args[0], int.Parse(args[1]));
            Console.WriteLine("Search: {0}", result);

            if (result == 1)
            {
                Console.WriteLine("Error: search could not start (no connection?)");
                return 1;
            }

            do
            {
                Thread.Sleep(100);
                search.GetRequestProgress(out percent);
            } while (percent != -1);

            result = search.DownloadCover(int.Parse(args[2]));
            Console.WriteLine("DownloadCover: {0}", result);

            if (result == 1)
            {
                Console.WriteLine("Error: no cover to download");
                return 1;
            }

            do
            {
                Thread.Sleep(100);
                search.GetDownloadingProgress(out percent);
            } while (percent != -1 && percent != -2);

            if (percent == -2)
            {
                Console.WriteLine("Error: the download failed");
                return 1;
            }

            result = search.SaveCover(args[3]);
            Console.WriteLine("SaveCover: {0}", result);

            if (result == 1)
            {
                Console.WriteLine("Error: the cover could not be saved");
                return 1;
            }

            result = search.SaveThumbnail(args[3] + "_thumb");
            Console.WriteLine("SaveThumbnail: {0}", result);

            if (result == 1)
            {
                Console.WriteLine("Error: the thumbnail could not be saved");
                return 1;
            }

            return 0;
        }
    }
}
