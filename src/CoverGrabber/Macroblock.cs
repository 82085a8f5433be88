namespace CoverGrabber
{
    /// <summary>
    /// Represents Macroblock class.
    /// </summary>
    class Macroblock
    {
        private const int 	MACROBLOCK_WIDTH = 8;
        private const int 	MACROBLOCK_HEIGHT = 8;

        private int 		xMacroPos;
        private int 		yMacroPos;
        private float[,] 	macroValues;

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        /// <param name="xMacroPos">X axis of macroblock(X axis of array).</param>
        /// <param name="yMacroPos">Y axis of macroblock(Y axis of array).</param>
        public Macroblock(int xMacroPos, int yMacroPos)
        {
            this.xMacroPos = xMacroPos;
            this.yMacroPos = yMacroPos;
            this.macroValues = new float[MACROBLOCK_WIDTH, MACROBLOCK_HEIGHT];
        }
        
        /// <summary>
        /// Constructor of this class.
        /// </summary>
        public Macroblock() 
        {
            this.macroValues = new float[MACROBLOCK_WIDTH, MACROBLOCK_HEIGHT];
        }

        /// <summary>
        /// Sets iamge adress to macroblock array.
        /// </summary>
        /// <param name="xValPos">X axis of image adress(X axis of array).</param>
        /// <param name="yValPos">Y axis of image adress(Y axis of array).</param>
        /// <param name="value">Average brightness portion.</param>
        public void addValue(int xValPos, int yValPos, float value)
        {
            macroValues[xValPos, yValPos] = value;
        }

        /// <summary>
        /// Retrieves macroblock array.
        /// </summary>
        /// <param name="xValPos">X axis of image.</param>
        /// <param name="yValPos">Y axis of image.</param>
        /// <returns>Average brightness.</returns>
        public float getValue(int xValPos, int yValPos)
        {
            return macroValues[xValPos, yValPos];
        }

        /// <summary>
        /// Retrieves average brightness of macroblock.
        /// </summary>
        /// <returns>Value of average brightness</returns>
        public float calcAverage()
        {
            float value = 0;

            for (int i = 0; i < MACROBLOCK_HEIGHT; i++)
            {
                for (int j = 0; j < MACROBLOCK_WIDTH; j++)
                {
                    value = value + macroValues[j, i];
                }
            }

            value /= (MACROBLOCK_WIDTH * MACROBLOCK_HEIGHT);

            return value; 
        }
    }
}
