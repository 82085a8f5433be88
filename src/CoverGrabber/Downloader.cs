/*
 * Downloads one image URL on a background thread and keeps the bytes and a progress value in
 * fields that other threads poll. The constructor takes the file extension from the URL, and
 * downloadImage starts the transfer. getProgress reports 0 to 100 while reading, -1 once bImage is
 * filled, or -2 after a web or I/O failure. writeImageToFile then saves the bytes under that
 * extension.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Threading;

namespace CoverGrabber
{
    /// <summary>
    /// Represents Downloader class.
    /// </summary>
    class Downloader
    {
        private string url;
        private string extension;
        private int percent;
        private byte[] bImage;

        public Downloader(string url)
        {
            this.url = url;
            this.extension = getFileFormat();
        }
        
        public byte[] getByteImage()
        {
            return bImage;
        }

        public int getProgress()
        {
            return percent;
        }

        /// <summary>
        /// The returned thread is the handle a caller can abort to cancel the transfer; percent is
        /// reset first so a reused instance does not report the previous result.
        /// </summary>
        public Thread downloadImage(int size)
        {
            percent = 0;
            
            Thread thrd = new Thread(() => { downloadImageThread(size); });
            thrd.Name = "Uploading";
            thrd.IsBackground = true;
            thrd.Start();

            return thrd;
        }

        public void downloadImageThread(int size)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

            try
            {
                using (HttpWebResponse resp =
                       (HttpWebResponse)req.GetResponse())
                {
                    using (System.IO.Stream stream = resp.GetResponseStream())
                    {
                        ArrayList tmpArr = new ArrayList();
                        bool isByteNotDone = true;

                        int tmpByte = 0;
                        int counter = 0;

                        do
                        {
                            tmpByte = stream.ReadByte();
                            // size is taken as kilobytes times 1000 bytes, and Math.Max stops a
                            // zero size from dividing by zero; with size 100, 50000 bytes read
                            // gives 50.
                            percent = counter * 100 / (Math.Max(size, 1) * 1000);
                            if (percent > 100)
                            {
                                percent = 100;
                            }

                            counter++;

                            if (tmpByte != -1)
                            {
                                tmpArr.Add((byte)tmpByte);
                            }
                            else
                            {
                                isByteNotDone = false;
                            }

                        } while (isByteNotDone);

                        bImage = new byte[tmpArr.Count];

                        for (int i = 0; i < tmpArr.Count; i++)
                        {
                            bImage[i] = (byte)tmpArr[i];
                        }

                        stream.Close();

                        // Set only after bImage is filled, so a poller that sees -1 can read the
                        // complete bytes.
                        percent = -1;
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException)
            {
                System.Console.WriteLine(ex.Message);
                bImage = null;
                percent = -2;
            }
        }

        public bool writeImageToFile(byte[] bImage, string fileName)
        {
            bool flag = false;

            try
            {
                // The name gets the extension found from the URL, and FileMode.Create replaces any
                // file already there.
                FileStream fst = new FileStream(fileName + extension, FileMode.Create,
                    FileAccess.ReadWrite);

                BinaryWriter bw = new BinaryWriter(fst);

                bw.Write(bImage);

                bw.Close();

                flag = true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
            
            return flag;
        }

        /// <summary>
        /// Checks at most the last six characters for a dot; "c.jpeg" gives ".jpeg", and a URL with
        /// no dot that near the end gives an empty extension.
        /// </summary>
        private string getFileFormat()
        {
            int left = 0;
            int right = url.Length - 1;

            while (!url.Substring(right, ".".Length).Equals("."))
            {
                right--;
                left++;

                if (left > 5)
                {
                    return "";
                }
            }

            return url.Substring(right);
        }
    }
}
