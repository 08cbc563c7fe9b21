/*
 * Maps each AspectRatio value to a fixed pixel size built around a 3840×2160 frame, with the table
 * filled once in the constructor.
 */
using System.Collections.Generic;

namespace AspectRatio
{
    public class AspectRatioData
    {
        private const int BaseWidth4K = 3840;
        private const int BaseHeight4K = 2160;

        private readonly Dictionary<AspectRatio, (int width, int height)> Resolutions;

        /// <summary>
        /// Uses the indexer, so a ratio missing from the table throws KeyNotFoundException.
        /// </summary>
        public (int width, int height) GetResolution(AspectRatio ratio) => Resolutions[ratio];
        public AspectRatioData()
        {
            // 4:3 keeps the 2160 height: 2160 × 4 / 3 = 2880 wide.
            Resolutions = new()
            {
                { AspectRatio.Ratio16x9, (BaseWidth4K, BaseHeight4K) },
                { AspectRatio.Ratio9x16, (BaseHeight4K, BaseWidth4K) },
                { AspectRatio.Ratio1x1, (BaseHeight4K, BaseHeight4K) },
                { AspectRatio.Ratio4x3, (2880, BaseHeight4K) },
                { AspectRatio.Ratio21x9, (BaseWidth4K, 1600) }
            };
        }
    }
}
