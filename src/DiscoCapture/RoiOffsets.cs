/*
 * A serializable set of fractional factors in low and high pairs, plus a flag for whether the
 * values came from a server. The field initializers are the local defaults, and loaded data can
 * replace them. ToString puts all nine fields on separate lines for logging.
 */
using System;

namespace DiscoCapture
{
    [Serializable]
    public class RoiOffsets
    {
        /// <summary>
        /// False by default. Nothing here sets it, so only loaded data marks an instance as coming
        /// from the server.
        /// </summary>
        public bool initializedFromServer = false;
        
        public float blankFirstIndexFactor = 0.25f;
        public float blankLastIndexFactor = 0.75f;
        
        public float whiteFirstIndexFactor = 0.5f;
        /// <summary>
        /// With the defaults, every low factor sits below its high factor. For example, white runs
        /// from 0.5 to about five sixths.
        /// </summary>
        public float whiteLastIndexFactor = 0.8333333f;

        public float blankColLowFactor = 0.475f;
        public float blankColHighFactor = 0.525f;

        /// <summary>
        /// By default the white column range covers the whole span, 0 to 1.
        /// </summary>
        public float whiteColLowFactor = 0;
        public float whiteColHighFactor = 1;
        
        public override string ToString() 
        {
            return String.Format(
                "From server? {0}\nBlank First Index Factor = {1}\nBlank Last Index Factor = {2}\nWhite First Index Factor = {3}\nWhite Last Index Factor = {4}\nBlank Col Low Factor = {5}\nBlank Col High Factor = {6}\nWhite Col Low Factor = {7}\nWhite Col High Factor = {8}",
                initializedFromServer,
                blankFirstIndexFactor,
                blankLastIndexFactor,
                whiteFirstIndexFactor,
                whiteLastIndexFactor,
                blankColLowFactor,
                blankColHighFactor,
                whiteColLowFactor,
                whiteColHighFactor
            );
		}
    }
}
