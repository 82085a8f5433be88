using System;
using System.Drawing;

namespace CoverGrabber
{
    /// <summary>
    /// Represents MathProcessor class.
    /// </summary>
    class MathProcessor
    {
        /// <summary>
        /// Images are compared as grids of 8x8 pixel blocks, each reduced to one brightness value.
        /// </summary>
        private const int MACROBLOCK_WIDTH = 8;
        private const int MACROBLOCK_HEIGHT = 8;

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        public MathProcessor() {}

        /// <summary>
        /// Divides each image into the macroblocks and calculates the mean value of
        /// the brightness of each macroblock.
        /// </summary>
        /// <param name="bitImage">Bitmap</param>
        /// <param name="name">Picture name</param>
        public MacroblockArray createMacroblockArray(Bitmap bitImage, string name)
        {
            // Integer division drops edge pixels that do not fill a whole block: a 100 px width
            // gives 12 blocks, and the last 4 columns are ignored.
            int width = bitImage.Width / MACROBLOCK_WIDTH;
            int height = bitImage.Height / MACROBLOCK_HEIGHT;

            MacroblockArray mArr = new MacroblockArray(width, height, name);

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    Macroblock mblock = new Macroblock(j, i);

                    for (int k = 0; k < MACROBLOCK_HEIGHT; k++)
                    {
                        for (int m = 0; m < MACROBLOCK_WIDTH; m++)
                        {
                            // The weights sum to 1.0, so brightness stays within 0..255, the same
                            // range as each channel.
                            float light = (float)(0.2125 * bitImage.GetPixel
                                    (m + MACROBLOCK_WIDTH * j, k + MACROBLOCK_HEIGHT * i).R +
                                    0.7154 * bitImage.GetPixel(m + MACROBLOCK_WIDTH * j, 
                                    k + MACROBLOCK_HEIGHT * i).G + 0.0721 *
                                    bitImage.GetPixel(m + MACROBLOCK_WIDTH * j, 
                                    k + MACROBLOCK_HEIGHT * i).B);

                            mblock.addValue(m, k, light);
                        }
                    }

                    mArr.setValue(j, i, mblock.calcAverage());
                }
            }

            return mArr;
        }

        /// <summary>
        /// Divides each Bitmap images into the macroblocks(creates a Macroblock array for
        /// each Bitmap image) and calculates the mean value of the brightness
        /// of each macroblock.
        /// </summary>
        /// <param name="bitImages">Bitmap array</param>
        /// <returns>Array of Macroblock arrays</returns>
        public MacroblockArray[] createMacroblockArrays(Bitmap[] bitImages, string[] names)
        {
            MacroblockArray[] mArrArr = new MacroblockArray[bitImages.Length];

            for (int i = 0; i < bitImages.Length; i++)
            {
                // names must run parallel to bitImages and be at least as long.
                mArrArr[i] = createMacroblockArray(bitImages[i], names[i]);
            }

            return mArrArr;
        }

        /// <summary>
        /// Averages the Macroblock arrays.
        /// </summary>
        /// <param name="mArrArr">Array of macroblock arrays.</param>
        /// <returns>Averaged macroblock array.</returns>
        public MacroblockArray calcAverageMacroblockArray(MacroblockArray[] mArrArr)
        {
            // Every array is assumed to have the first one's dimensions; an empty input throws
            // here.
            int width = mArrArr[0].getArrayWidth();
            int height = mArrArr[0].getArrayHeight();

            // The sums below build on what a fresh array holds before any setValue.
            MacroblockArray averArr = new MacroblockArray(width, height, "average");
            
            for (int k = 0; k < mArrArr.Length; k++ )
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        float tmp = averArr.getValue(j, i);
                        averArr.setValue(j, i, mArrArr[k].getValue(j, i) + tmp);
                    }
                }
            }

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    float tmp = averArr.getValue(j, i);
                    // Dividing once after all sums: block values 30, 60 and 90 average to 60.
                    averArr.setValue(j, i, tmp / mArrArr.Length);
                }
            }

            return averArr;
        }

        /// <summary>
        /// Gets an image with an optimum average brightness level.
        /// Compares each result of Macroblock array to average Macroblock array,
        /// sums absolute differences of pixel intensity 
        /// </summary>
        /// <param name="mArrArr">Array of macroblock arrays.</param>
        /// <param name="averArr">Averaged macroblock array.</param>
        /// <returns>Macroblock array with average pixel intensity.</returns>
        public MacroblockArray calcClosestMacroblockArray
            (MacroblockArray[] mArrArr, MacroblockArray averArr)
        {
            int width = mArrArr[0].getArrayWidth();
            int height = mArrArr[0].getArrayHeight();

            float[] tmpArr = new float[mArrArr.Length];
            float min = 0;
            int index = 0;

            for (int k = 0; k < mArrArr.Length; k++)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Sum of absolute differences
                        tmpArr[k] +=
                            (float)Math.Sqrt((mArrArr[k].getValue(j, i) - averArr.getValue(j, i)) *
                                (mArrArr[k].getValue(j, i) - averArr.getValue(j, i)));
                    }
                }

                // The first image seeds the minimum. Because the test below uses >=, a tie goes to
                // the later image.
                if (k == 0)
                {
                    min = tmpArr[k];
                    index = k;
                }

                if (min >= tmpArr[k])
                {
                    min = tmpArr[k];
                    index = k;
                }
            }

            return mArrArr[index];    
        }

        /// <summary>
        /// Gets an image with an optimum average brightness level and size.
        /// </summary>
        /// <param name="mArrArr">Array of macroblock arrays.</param>
        /// <param name="averArr">Averaged macroblock array.</param>
        /// <returns>Macroblock array with average pixel intensity.</returns>
        public MacroblockArray calcClosestMacroblockArrayWithSize
            (MacroblockArray[] mArrArr, MacroblockArray averArr, ImageInfo[] iInfo, 
                int size)
        {
            int expIndex = 0;

            // First pick the image closest to the average, then search for an enabled alternative
            // close to that pick.
            MacroblockArray resultMblockArr = 
                calcClosestMacroblockArray(mArrArr, averArr);

            int width = mArrArr[0].getArrayWidth();
            int height = mArrArr[0].getArrayHeight();

            float[] tmpArr = new float[mArrArr.Length];
            // A fixed upper bound that any real distance must not exceed to be chosen.
            float min = 1000000;
            int index = 0;

            int minVal = iInfo[0].RealImageSize;

            for (int k = 0; k < mArrArr.Length; k++)
            {
                // expIndex matches only when array names are the images' RealURL; otherwise it
                // stays 0.
                if (resultMblockArr.getName().Equals(iInfo[k].RealURL))
                {
                    expIndex = k;
                }

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Sum of absolute differences
                        tmpArr[k] +=
                            (float)Math.Sqrt((mArrArr[k].getValue(j, i) - resultMblockArr.getValue(j, i)) *
                                (mArrArr[k].getValue(j, i) - resultMblockArr.getValue(j, i)));
                    }
                }

                // A candidate must be enabled, not the first pick, and no further from it than the
                // best so far. It must also be closer to the requested size, unless the current
                // best is disabled.
                if (iInfo[k].IsEnable &&
                    !resultMblockArr.getName().Equals(mArrArr[k].getName()) &&
                    tmpArr[k] <= min &&
                    (!iInfo[index].IsEnable ||
                    Math.Sqrt((minVal - size) * (minVal - size)) >
                    Math.Sqrt((iInfo[k].RealImageSize - size) * (iInfo[k].RealImageSize - size))))
                {
                    min = tmpArr[k];
                    index = k;
                    minVal = iInfo[k].RealImageSize;
                }
            }

            // The alternative wins only if the first pick is disabled or strictly further from
            // size. With size 100, a pick of 180 loses to 120, since 80 > 20.
            if (!iInfo[expIndex].IsEnable ||
                Math.Sqrt((iInfo[expIndex].RealImageSize - size) * (iInfo[expIndex].RealImageSize - size)) >
                Math.Sqrt((iInfo[index].RealImageSize - size) * (iInfo[index].RealImageSize - size)))
            {
                return mArrArr[index];
            }
            else
            {
                return resultMblockArr;
            }
        }
    }
}
