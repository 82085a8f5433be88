/*
 * Runs one cover lookup from the command line, step by step. It starts a search for the request
 * with the given link count. It polls request progress every 100 ms until it reads -1 (finished)
 * or -2 (failed). Then it asks for a cover of the given size in Kb and polls download progress the
 * same way. Last, it saves the cover and a thumbnail under the output name. Main returns 1 at the
 * first failed step and 0 when all steps pass.
 */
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
        /// Prints a call's return code, and the error where the call failed.
        /// </summary>
        /// <returns>True if the call returned 1.</returns>
        static bool Failed(string call, int result, string error)
        {
            Console.WriteLine("{0}: {1}", call, result);

            // Only a return code of 1 counts as failure; 0 or any other value lets Main go on.
            if (result == 1)
            {
                Console.WriteLine("Error: " + error);
            }

            return result == 1;
        }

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

            // int.Parse throws on a non-numeric link count or size rather than printing usage.
            if (Failed("Search", search.Search(args[0], int.Parse(args[1])), "the search could not start (no connection?)"))
            {
                return 1;
            }

            do
            {
                Thread.Sleep(100);
                // Only -1 or -2 ends the loop; any other value, including other negatives, keeps
                // it polling with no time limit.
                search.GetRequestProgress(out percent);
            } while (percent != -1 && percent != -2);

            if (percent == -2)
            {
                Console.WriteLine("Error: the search failed");
                return 1;
            }

            if (Failed("DownloadCover", search.DownloadCover(int.Parse(args[2])), "no cover to download"))
            {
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

            // The || short-circuits, so the thumbnail is not saved once the cover save fails; for
            // output name "out" it goes to "out_thumb".
            if (Failed("SaveCover", search.SaveCover(args[3]), "the cover could not be saved") ||
                Failed("SaveThumbnail", search.SaveThumbnail(args[3] + "_thumb"), "the thumbnail could not be saved"))
            {
                return 1;
            }

            return 0;
        }
    }
}
