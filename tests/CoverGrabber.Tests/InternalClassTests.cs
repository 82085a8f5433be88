/*
 * Tests the internal classes directly, without the web search. ResponseParcer turns a results page
 * into ImageInfo entries. MathProcessor reduces an image to an array of 8x8 luma averages,
 * averages several such arrays and picks the one nearest that average, optionally weighed against
 * a wanted size. PictureReader averages thumbnail sizes. The helpers list an ImageInfo's fields in
 * one fixed order and build one-row MacroblockArrays from plain numbers.
 */
using System.Drawing;
using CoverGrabber;
using Xunit;

namespace CoverGrabber.Tests
{
    /// <summary>
    /// Parsing, macroblocks and the choice of a cover, through the internal classes.
    /// </summary>
    public class InternalClassTests
    {
        /// <summary>
        /// The order here matches the expected arrays: name, thumbnail URL, real URL, thumbnail
        /// width and height, real width and height, size.
        /// </summary>
        private static object[] Fields(ImageInfo info)
        {
            return new object[] { info.getImageName(), info.ThumbURL, info.RealURL, info.ThumbWidth,
                info.ThumbHeight, info.RealWidth, info.RealHeight, info.RealImageSize };
        }

        /// <summary>
        /// Builds a one-row array; Blocks("a", 0, 90) holds 0 at (0,0) and 90 at (1,0).
        /// </summary>
        private static MacroblockArray Blocks(string name, params float[] values)
        {
            MacroblockArray array = new MacroblockArray(values.Length, 1, name);

            for (int i = 0; i < values.Length; i++)
            {
                array.setValue(i, 0, values[i]);
            }

            return array;
        }

        [Fact]
        public void ParseResponseReadsEveryFieldOfEachResult()
        {
            // Each result is a link whose imgurl, h, w and sz give the real image, followed by an
            // img whose src, width and height give the thumbnail.
            string page = "<html><body>" +
                "<a href=/imgres?imgurl=http://a.example/one.jpg&h=300&w=400&sz=25&hl=en>" +
                "<img src=http://images.google.com/images?q=tbn:7:http://a.example/one.jpg width=150 height=113></a>" +
                "<a href=/imgres?imgurl=http://b.example/two.png&h=90&w=80&sz=3&hl=en>" +
                "<img src=http://images.google.com/images?q=tbn:8:http://b.example/two.png width=80 height=90></a>" +
                "</body></html>";

            ImageInfo[] info = new ResponseParcer(page).parseResponse();

            Assert.Equal(2, info.Length);
            // Names are the result's index as a string; w=400 and h=300 map to real width 400 and
            // real height 300.
            Assert.Equal(new object[] { "0", "http://images.google.com/images?q=tbn:7:http://a.example/one.jpg",
                "http://a.example/one.jpg", 150, 113, 400, 300, 25 }, Fields(info[0]));
            Assert.Equal(new object[] { "1", "http://images.google.com/images?q=tbn:8:http://b.example/two.png",
                "http://b.example/two.png", 80, 90, 80, 90, 3 }, Fields(info[1]));
        }

        [Fact]
        public void MacroblockArrayHoldsTheLumaAverageOfEach8x8Block()
        {
            using (Bitmap bitmap = new Bitmap(20, 9))
            {
                for (int y = 0; y < 9; y++)
                {
                    for (int x = 0; x < 20; x++)
                    {
                        // Columns 0 to 7 are white in rows 0 to 3 and blue below; columns 8 to 19
                        // are lime.
                        bitmap.SetPixel(x, y, x >= 8 ? Color.Lime : y < 4 ? Color.White : Color.Blue);
                    }
                }

                MacroblockArray array = new MathProcessor().createMacroblockArray(bitmap, "cover");

                // Partial blocks are dropped: 20 / 8 gives 2 columns and 9 / 8 gives 1 row, so row
                // 8 and columns 16 to 19 are ignored.
                Assert.Equal(2, array.getArrayWidth());
                Assert.Equal(1, array.getArrayHeight());
                // Using the Rec. 709 luma weights, block 0 has four white rows (255) and four blue
                // rows (0.0721 * 255 ≈ 18.4), which average to about 136.7; block 1 is all lime,
                // 0.7154 * 255.
                Assert.Equal((255 + 0.0721 * 255) / 2, array.getValue(0, 0), 3);
                Assert.Equal(0.7154 * 255, array.getValue(1, 0), 3);
            }
        }

        [Fact]
        public void ClosestArrayIsTheOneNearestTheAverage()
        {
            MathProcessor mp = new MathProcessor();
            MacroblockArray[] arrays = { Blocks("a", 0, 90), Blocks("b", 100, 10), Blocks("c", 40, 50) };

            MacroblockArray average = mp.calcAverageMacroblockArray(arrays);

            // Cell averages: (0 + 100 + 40) / 3 ≈ 46.7 and (90 + 10 + 50) / 3 = 50; c differs by
            // about 6.7 and 0, so it is nearest.
            Assert.Equal(140.0 / 3, average.getValue(0, 0), 3);
            Assert.Equal(50, average.getValue(1, 0), 3);
            Assert.Equal("c", mp.calcClosestMacroblockArray(arrays, average).getName());
        }

        [Fact]
        public void ChoiceBySizeTakesTheNearestEnabledCover()
        {
            MathProcessor mp = new MathProcessor();
            MacroblockArray[] arrays = { Blocks("a", 0), Blocks("b", 10), Blocks("c", 20) };
            ImageInfo[] info =
            {
                new ImageInfo { RealURL = "a", RealImageSize = 100 },
                new ImageInfo { RealURL = "b", RealImageSize = 30 },
                new ImageInfo { RealURL = "c", RealImageSize = 90 }
            };
            MacroblockArray average = mp.calcAverageMacroblockArray(arrays);

            // The average is 10, nearest b, yet with a wanted size of 100, a (100) wins over c
            // (90). The size outweighs closeness to the average.
            Assert.Equal("b", mp.calcClosestMacroblockArrayWithSize(arrays, average, info, 30).getName());
            Assert.Equal("a", mp.calcClosestMacroblockArrayWithSize(arrays, average, info, 100).getName());

            info[0].IsEnable = false;

            // Once a is disabled it is skipped, so c, whose size of 90 is nearest 100, is chosen.
            Assert.Equal("c", mp.calcClosestMacroblockArrayWithSize(arrays, average, info, 100).getName());
        }

        [Fact]
        public void AverageThumbnailSizeIsRoundedDownToWholeMacroblocks()
        {
            ImageInfo[] info =
            {
                new ImageInfo { ThumbWidth = 150, ThumbHeight = 100 },
                new ImageInfo { ThumbWidth = 131, ThumbHeight = 91 }
            };
            PictureReader reader = new PictureReader();

            // Average width 140.5 rounds down to 17 blocks of 8, giving 136; average height 95.5
            // gives 11 blocks, 88.
            Assert.Equal(136, reader.calcAverageWidth(info));
            Assert.Equal(88, reader.calcAverageHeight(info));
        }
    }
}
