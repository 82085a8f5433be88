using System;
using System.Collections;

namespace CoverGrabber
{
    /// <summary>
    /// Represents ResponseParcer class.
    /// </summary>
    class ResponseParcer
    {
        private string response;
        private string matchThumbURL = "<img src=http://";
        private int matchThumbURLLen;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="response">The whole response from Google.</param>
        public ResponseParcer(string response)
        {
            this.response = response;
            this.matchThumbURLLen = matchThumbURL.Length;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ResponseParcer()
        {
            this.matchThumbURLLen = matchThumbURL.Length;
        }

        /// <summary>
        /// Sets response.
        /// </summary>
        /// <param name="response">The whole response from Google.</param>
        public void setResponse(string response)
        {
            this.response = response;
        }

        /// <summary>
        /// Parses response from google and stores information about images.
        /// </summary>
        /// <returns>Information about images.</returns>
        public ImageInfo[] parseResponse()
        {
            if (response == null)
            {
                System.Console.WriteLine("Set the response first...");
                return null;
            }

            ArrayList indArr = getThumbURLIndexes();

            ImageInfo[] iInfoArr = new ImageInfo[indArr.Count];

            for (int i = 0; i < indArr.Count; i++)
            {
                int txtIndex = (int)indArr[i];

                iInfoArr[i] = new ImageInfo(Convert.ToString(i));
                iInfoArr[i].ThumbURL = getThumbURL(txtIndex);
                iInfoArr[i].RealURL = getRealURL(txtIndex);
                iInfoArr[i].ThumbHeight = getThumbHeight(txtIndex);
                iInfoArr[i].ThumbWidth = getThumbWidth(txtIndex);
                iInfoArr[i].RealHeight = getRealHeight(txtIndex);
                iInfoArr[i].RealWidth = getRealWidth(txtIndex);
                iInfoArr[i].RealImageSize = getRealImageSize(txtIndex);
            }

            return iInfoArr;
        }

        /// <summary>
        /// Find all indexes of thumbnail urls and stores them to ArrayList.
        /// </summary>
        /// <returns>Indexes of thumbnail urls.</returns>
        private ArrayList getThumbURLIndexes()
        {
            ArrayList indArr = new ArrayList();

            for (int i = 0; i < response.Length - matchThumbURLLen; i++)
            {
                if (response.Substring(i, matchThumbURLLen).Equals(matchThumbURL))
                {
                    indArr.Add(i + ("<img src=".Length));
                }
            }

            return indArr;
        }

        /// <summary>
        /// Retrieves thumbnail url.
        /// </summary>
        /// <param name="index">Index of thumbnail url's first letter.</param>
        /// <returns>Thumbnail url.</returns>
        private string getThumbURL(int index)
        {
            int right = 0;

            for (int i = index; i < response.Length; i++)
            {
                if (response.Substring(i,
                    " ".Length).Equals(" "))
                {
                    right = i;
                    break;
                }
            }

            return response.Substring(index, right - index);
        }

        /// <summary>
        /// Retrieves real url.
        /// </summary>
        /// <param name="index">Index of real url's first letter.</param>
        /// <returns>Real url.</returns>
        private string getRealURL(int index)
        {
            int left = 0;
            int right = 0;

            for (int i = index; i < response.Length; i++)
            {
                if (response.Substring(i,
                    ":http://".Length).Equals(":http://"))
                {
                    left = i + 1;
                }

                if (response.Substring(i,
                    " ".Length).Equals(" "))
                {
                    right = i;
                    break;
                }
            }

            return response.Substring(left, right - left);
        }

        /// <summary>
        /// Retrieves thumbnail height.
        /// </summary>
        /// <param name="index">Index of first letter of number which means thumbnail's height.</param>
        /// <returns>Thumbnail's height.</returns>
        private int getThumbHeight(int index)
        {
            int left = 0;
            int right = 0;

            for (int i = index; i < response.Length; i++)
            {
                if (response.Substring(i,
                    "height=".Length).Equals("height="))
                {
                    left = i + ("height=".Length);
                }

                if (response.Substring(i,
                    ">".Length).Equals(">"))
                {
                    right = i;
                    break;
                }
            }

            return int.Parse(response.Substring(left, right - left));
        }

        /// <summary>
        /// Retrieves thumbnail width.
        /// </summary>
        /// <param name="index">Index of first letter of number which means thumbnail's width.</param>
        /// <returns>Thumbnail's width.</returns>
        private int getThumbWidth(int index)
        {
            int left = 0;
            int right = 0;

            for (int i = index; i < response.Length; i++)
            {
                if (response.Substring(i,
                    "width=".Length).Equals("width="))
                {
                    left = i + ("width=".Length);
                }

                if (response.Substring(i,
                    " height".Length).Equals(" height"))
                {
                    right = i;
                    break;
                }
            }

            return int.Parse(response.Substring(left, right - left));
        }

        /// <summary>
        /// Retrieves height of real image.
        /// </summary>
        /// <param name="index">Index of first letter of number which means real image's height.</param>
        /// <returns>Real image's height.</returns>
        private int getRealHeight(int index)
        {
            int left = 0;
            int right = 0;

            for (int i = index; i > 0; i--)
            {
                if (response.Substring(i,
                    "&h=".Length).Equals("&h="))
                {
                    left = i + ("&h=".Length);
                    break;
                }
                else if (response.Substring(i, "&".Length).Equals("&"))
                {
                    right = i;
                }
            }

            return int.Parse(response.Substring(left, right - left));
        }

        /// <summary>
        /// Retrieves width of real image.
        /// </summary>
        /// <param name="index">Index of first letter of number which means real image's width.</param>
        /// <returns>Real image's width.</returns>
        private int getRealWidth(int index)
        {
            int left = 0;
            int right = 0;

            for (int i = index; i > 0; i--)
            {
                if (response.Substring(i,
                    "&w=".Length).Equals("&w="))
                {
                    left = i + ("&w=".Length);
                    break;
                }
                else if (response.Substring(i, "&".Length).Equals("&"))
                {
                    right = i;
                }
            }

            return int.Parse(response.Substring(left, right - left));
        }

        /// <summary>
        /// Retrieves size of real image in Kb.
        /// </summary>
        /// <param name="index">Index of first letter of number which means real image's size.</param>
        /// <returns>Real image's size.</returns>
        private int getRealImageSize(int index)
        {
            int left = 0;
            int right = 0;

            for (int i = index; i > 0; i--)
            {
                if (response.Substring(i,
                    "&sz=".Length).Equals("&sz="))
                {
                    left = i + ("&sz=".Length);
                    break;
                }
                else if (response.Substring(i, "&".Length).Equals("&"))
                {
                    right = i;
                }
            }

            return int.Parse(response.Substring(left, right - left));
        }
    }
}
