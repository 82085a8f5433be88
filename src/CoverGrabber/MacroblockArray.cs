namespace CoverGrabber
{
    /// <summary>
    /// Represents MacroblockArray class.
    /// </summary>
    class MacroblockArray
    {
        private int 	width;
        private int 	height;
        private float[,] array;
        private string 	name;

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        /// <param name="width">Width of array.</param>
        /// <param name="height">Height of array.</param>
        /// <param name="name">Picture name, which correspond to this array.</param>
        public MacroblockArray(int width, int height, string name)
        {
            this.width = width;
            this.height = height;
            this.array = new float[width, height];
            this.name = name;
        }

        /// <summary>
        /// Sets iamge adress to macroblock array.
        /// </summary>
        /// <param name="xValPos">X axis of image.</param>
        /// <param name="yValPos">Y axis of image.</param>
        /// <param name="value">Average brightness.</param>
        public void setValue(int xValPos, int yValPos, float value)
        {
            array[xValPos, yValPos] = value;
        }

        /// <summary>
        /// Retrieves macroblock array.
        /// </summary>
        /// <param name="xValPos">X axis of image.</param>
        /// <param name="yValPos">Y axis of image.</param>
        /// <returns>Average brightness.</returns>
        public float getValue(int xValPos, int yValPos)
        {
            return array[xValPos, yValPos];
        }

        /// <summary>
        /// Retrieves width of macroblock array.
        /// </summary>
        public int getArrayWidth()
        {
            return width;
        }

        /// <summary>
        /// Retrieves height of macroblock array.
        /// </summary>
        public int getArrayHeight()
        {
            return height;
        }

        /// <summary>
        /// Retrieves image name, which correspond to this macroblock array.
        /// </summary>
        /// <returns>Image name.</returns>
        public string getName()
        {
            return name;
        }
    }
}
