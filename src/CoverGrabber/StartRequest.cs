using System;
using System.IO;
using System.Net;
using System.Threading;

namespace CoverGrabber
{
    /// <summary>
    /// Represents StartRequest class.
    /// </summary>
    class StartRequest
    {
        private const int IS_JAVASCRIPT_ENABLE = 1;

        private string 		searchWords;  
        private int			imgNumber; 
        private int         percent;
        private ImageInfo[]	iInfoArr;

        /// <summary>
        /// Constructor of this class.
        /// Sets searchWords and imgNumber.
        /// </summary>
        /// <param name="searchWords">String for search.</param>
        /// <param name="imgNumber">Number of images.</param>
        public StartRequest(string searchWords, int imgNumber) 
        {
            this.searchWords = searchWords;
            this.imgNumber = imgNumber;
        }

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        public StartRequest() {}

        /// <summary>
        /// Retrieves current progress in percents.
        /// </summary>
        /// <returns>Percents.</returns>
        public int getProgress()
        {
            return percent;
        }

        /// <summary>
        /// Retrieves information about images.
        /// </summary>
        /// <returns>Information about images.</returns>
        public ImageInfo[] getImageInfo()
        {
            return iInfoArr;
        }

        /// <summary>
        /// Sets searchWrods.
        /// </summary>
        /// <param name="searchWords">String for searching.</param>
        public void setSearchWords(string searchWords)
        {
            this.searchWords = searchWords;
        }

        /// <summary>
        /// Sets imgNumber.
        /// </summary>
        /// <param name="imgNumber">Number of images.</param>
        public void setImgNumber(int imgNumber)
        {
            this.imgNumber = imgNumber;
        }

        
        /// <summary>
        /// Retrieves thread object for search.
        /// </summary>
        /// <returns>Thread object.</returns>
        public Thread makeRequest()
        {
            percent = 0;

            Thread thrd = new Thread(() => { makeRequestThread(); });
            thrd.Name = "Uploading";
            thrd.IsBackground = true;
            thrd.Start();

            return thrd;
        }

        /// <summary>
        /// Make request to Google Images and saves information about images.
        /// </summary>
        public void makeRequestThread()
        {
            // This only logs; the request goes on with the current searchWords.
            if (searchWords == null)
            {
                System.Console.WriteLine("Set the search words first...");
            }

            // Zero is taken to mean the default of 20 images.
            if (imgNumber == 0)
            {
                System.Console.WriteLine("20 images search is default...");
                imgNumber = 20;
            }

            int i = 0;
            ImageInfo[] tmpArr = new ImageInfo[imgNumber];

            while(i < imgNumber)
            {                
                // The start offset equals the number of results already collected, so each page
                // picks up after the previous one. After 20 results, the next request uses
                // start=20.
                string urlToSearch = makeRequestString(Convert.ToString(i));
                HttpWebRequest req = (HttpWebRequest) WebRequest.Create(urlToSearch);
                string response = string.Empty;

                try
                {
                    using (HttpWebResponse resp = 
                        (HttpWebResponse) req.GetResponse())
                    {
                        using (Stream stream = resp.GetResponseStream()) 
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                response = sr.ReadToEnd();
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is WebException || ex is IOException)
                {
                    // On failure the method stops with -2, and iInfoArr keeps its previous value.
                    System.Console.WriteLine(ex.Message);
                    percent = -2;
                    return;
                }

                ResponseParcer rp = new ResponseParcer(response);
                ImageInfo[] tmpInfo = rp.parseResponse();

                // The results ran out before imgNumber images were found.
                if (tmpInfo.Length == 0)
                {
                    percent = -2;
                    return;
                }

                for (int j = 0; j < tmpInfo.Length; j++)
                {
                    // Once imgNumber results are held, the rest of the page is dropped.
                    if (i >= imgNumber)
                    {
                        break;
                    }

                    tmpArr[i] = tmpInfo[j];

                    i++;
                    // Worked example: with imgNumber 20, five results give 25.
                    percent = i * 100 / imgNumber;
                }
            }

            // Published only after the loop fills every slot, so pollers see either the old array
            // or a full one.
            iInfoArr = tmpArr;

            if (iInfoArr.Length != imgNumber)
            {
                percent = -2;    
            }

            percent = -1;
        }
   
        /// <summary>
        /// Makes string for request to Google Images.
        /// </summary>
        /// <returns>Url string.</returns>
        private string makeRequestString()
        {
            string reqString = "http://images.google.com/images?q={0}&start={1}&gbv={2}";

            string outString = String.Format
                (reqString, searchWords, 0, IS_JAVASCRIPT_ENABLE);

            return outString;
        }

        /// <summary>
        /// Makes string for request to Google Images.
        /// </summary>
        /// <param name="startImgN">With which image to start.</param>
        /// <returns>Url string.</returns>
        private string makeRequestString(string startImgN)
        {
            string reqString = "http://images.google.com/images?q={0}&start={1}&gbv={2}";

            string outString = String.Format
                (reqString, searchWords, startImgN, IS_JAVASCRIPT_ENABLE);

            return outString;
        }
    }
}
