namespace CoverGrabber
{
    /// <summary>
    /// Represents ImageInfo class.
    /// </summary>
    class ImageInfo
    {
        private bool 	isEnable = true;
        private string  thumbURL;
        private string  realURL;
        private int     thumbHeight;
        private int     thumbWidth;
        private int     realHeight;
        private int     realWidth;
        private int     realImageSize;
        private string 	name;

        /// <summary>
        /// IsEnable property.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                return isEnable;
            }
            set
            {
                isEnable = value;
            }
        }

        /// <summary>
        /// ThumbURL property.
        /// </summary>
        public string ThumbURL
        {
            get
            {
                return thumbURL;
            }
            set
            {
                thumbURL = value;
            }
        }

        /// <summary>
        /// RealURL property.
        /// </summary>
        public string RealURL
        {
            get
            {
                return realURL;
            }
            set
            {
                realURL = value;
            }
        }

        /// <summary>
        /// ThumbHeight property.
        /// </summary>
        public int ThumbHeight
        {
            get
            {
                return thumbHeight;
            }
            set
            {
                thumbHeight = value;
            }
        }

        /// <summary>
        /// ThumbWidth property.
        /// </summary>
        public int ThumbWidth
        {
            get
            {
                return thumbWidth;
            }
            set
            {
                thumbWidth = value;
            }
        }

        /// <summary>
        /// RealHeight property.
        /// </summary>
        public int RealHeight
        {
            get
            {
                return realHeight;
            }
            set
            {
                realHeight = value;
            }
        }

        /// <summary>
        /// RealWidth property.
        /// </summary>
        public int RealWidth
        {
            get
            {
                return realWidth;
            }
            set
            {
                realWidth = value;
            }
        }

        /// <summary>
        /// RealImageSize property in Kb.
        /// </summary>
        public int RealImageSize
        {
            get
            {
                return realImageSize;
            }
            set
            {
                realImageSize = value;
            }
        }

        /// <summary>
        /// Constructor of this class.
        /// Sets name of image.
        /// </summary>
        /// <param name="name">Name of image.</param>
        public ImageInfo(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        public ImageInfo()
        {
        }

        /// <summary>
        /// Sets name of image.
        /// </summary>
        /// <param name="name">Name of image.</param>
        public void setImageName(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Retrieves name of image.
        /// </summary>
        /// <returns>Name of image.</returns>
        public string getImageName()
        {
            return name;
        }
    }
}
