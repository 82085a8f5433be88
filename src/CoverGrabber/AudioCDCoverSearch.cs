using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace CoverGrabber
{
    /// <summary>
    /// Exposed COM API to search, download images.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IAudioCDCoverSearch))]
    [Guid("BD10E515-9883-4786-98C8-EFFF083D0512")]
    [ProgId("CoverGrabber.AudioCDCoverSearch")]
    [ComVisible(true)]
    public class AudioCDCoverSearch : IAudioCDCoverSearch
    {
        /// <summary>
        /// Checks if connected to Internet.
        /// </summary>
        /// <param name="lpdwFlags">Constants, which describe connections.</param>
        /// <param name="dwReserved">Usually should be 0.</param>
        /// <returns>Returns true if connected.</returns>
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private extern static bool InternetGetConnectedState(ref ConnectionState lpdwFlags, int dwReserved);

        /// <summary>
        /// Internet connection constants.
        /// </summary>
        [Flags]
        private enum ConnectionState : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40,
        }

        private int pictureSize;
        private bool isFirst = true;
        private StartRequest sr;
        private ImageInfo[] ii;
        private MacroblockArray finalArr;
        private Downloader d;
        private int size;
        private MathProcessor mp;
        private Thread thrd;
        private byte[] bImage;
        private MacroblockArray[] mArrArr;
        private Bitmap[] bitImageArr;
        private int ind;
        private bool isProcessed;

        /// <summary>
        /// Main function to start search request to google, it parse reply.
        /// </summary>
        /// <param name="Request">Request or title of CD</param>
        /// <param name="LinkCount">Number of images (0 for default)</param>
        /// <returns>0 - Success, 1 - Exception caught</returns>
        public int Search(string Request, int LinkCount)
        {
            ConnectionState flags = ConnectionState.INTERNET_CONNECTION_CONFIGURED;

            if (!InternetGetConnectedState(ref flags, 0))
            {
                return 1;
            }

            pictureSize = 0;
            sr = null;
            ii = null;
            finalArr = null;
            isFirst = true;
            d = null;
            size = 0;
            mp = null;
            thrd = null;
            bImage = null;
            mArrArr = null;
            bitImageArr = null;
            ind = 0;
            isProcessed = false;

            sr = new StartRequest(Request, LinkCount);

            if (sr == null)
            {
                return 1;
            }

            sr.makeRequest();
            return 0;
        }

        /// <summary>
        /// Main function to download cover.
        /// </summary>
        /// <param name="Size">Image file size in Kb. 100Kb - default</param>
        /// <returns>0 - Success, 1 - Exception caught</returns>
        public int DownloadCover(int Size)
        {
            pictureSize = Size;

            if (!isProcessed)
            {
                ii = sr.getImageInfo();

                if (ii == null)
                {
                    return 1;
                }

                string[] urls = new string[ii.Length];

                for (int i = 0; i < ii.Length; i++)
                {
                    urls[i] = ii[i].RealURL;
                }

                PictureReader pReader = new PictureReader();

                bitImageArr = pReader.createBitmapArray(ii);

                int width = pReader.calcAverageWidth(ii);
                int height = pReader.calcAverageHeight(ii);

                Bitmap[] tmpBitImageArr = pReader.resizeBitmapArray(bitImageArr, width, height);

                mp = new MathProcessor();
                mArrArr = mp.createMacroblockArrays(tmpBitImageArr, urls);

                MacroblockArray averArr = mp.calcAverageMacroblockArray(mArrArr);

                finalArr = mp.calcClosestMacroblockArrayWithSize(mArrArr, averArr, ii, pictureSize);

                for (int i = 0; i < ii.Length; i++)
                {
                    if (ii[i].RealURL.Equals(finalArr.getName()))
                    {
                        ind = i;
                        size = ii[i].RealImageSize;
                        break;
                    }
                }

                isProcessed = true;
            }

            if (isFirst)
            {
                d = new Downloader(finalArr.getName());
                thrd = d.downloadImage(size);
                isFirst = false;
            }
            else
            {
                for (int i = 0; i < ii.Length; i++)
                {
                    if (ii[i].RealURL.Equals(finalArr.getName()))
                    {
                        ii[i].IsEnable = false;
                        break;
                    }
                }

                finalArr = mp.calcClosestMacroblockArrayWithSize(mArrArr, finalArr, ii, pictureSize);

                for (int i = 0; i < ii.Length; i++)
                {
                    if (ii[i].RealURL.Equals(finalArr.getName()))
                    {
                        ind = i;
                        size = ii[i].RealImageSize;
                        break;
                    }
                }

                d = new Downloader(finalArr.getName());
                thrd = d.downloadImage(size);
            }

            return 0;
        }

        /// <summary>
        /// Retrieves request progress.
        /// </summary>
        /// <param name="percent">Returns percents (-1 means 100%)</param>
        public void GetRequestProgress(out int percent)
        {
            percent = sr.getProgress();
        }

        /// <summary>
        /// Retrieves downloading progress.
        /// </summary>
        /// <param name="percent">Returns percents (-1 means 100%)</param>
        public void GetDownloadingProgress(out int percent)
        {
            percent = d.getProgress();
        }

        /// <summary>
        /// Retrieves downloaded image
        /// </summary>
        /// <param name="pArray">Returns byte stream.</param>
        /// <returns>Returns 0 if Success.</returns>
        public int GetCover(out byte[] pArray)
        {
            bImage = d.getByteImage();

            if (bImage == null)
            {
                pArray = null;
                return 1;
            }

            pArray = bImage;
            return 0;
        }

        /// <summary>
        /// Saves downloaded image to file.
        /// </summary>
        /// <param name="FileName">File name.</param>
        /// <returns>Returns 0 if Success.</returns>
        public int SaveCover(string FileName)
        {
            bImage = d.getByteImage();

            if (bImage == null)
            {
                return 1;
            }

            bool result = d.writeImageToFile(bImage, FileName);

            if (!result)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Retrieves thumbnail image.
        /// </summary>
        /// <param name="pArray">Returns image in byte stream.</param>
        /// <returns>Returns 0 if Success.</returns>
        public int GetThumbnail(out byte[] pArray)
        {
            if (bitImageArr == null)
            {
                pArray = null;
                return 1;
            }

            MemoryStream stream = new MemoryStream();
            bitImageArr[ind].Save(stream, ImageFormat.Jpeg);
            byte[] bytes = stream.ToArray();
            stream.Close();

            if (bytes == null)
            {
                pArray = null;
                return 1;
            }

            pArray = bytes;
            return 0;
        }

        /// <summary>
        /// Saves thumbnail to file.
        /// </summary>
        /// <param name="FileName">File name.</param>
        /// <returns>Returns 0 if Success.</returns>
        public int SaveThumbnail(string FileName)
        {
            if (bitImageArr == null)
            {
                return 1;
            }

            bitImageArr[ind].Save(FileName + ".jpg", ImageFormat.Jpeg);

            return 0;
        }

        /// <summary>
        /// Stops downloading a cover immediately.
        /// </summary>
        public void Cancel()
        {
            thrd.Abort();
        }
    }
}
