/*
 * Describes the three tile sizes offered to parameters on a grid up to four units per side,
 * converting unit counts into pixel sizes and ordering sizes by area. The constructor is private,
 * so only the three static instances exist.
 */
using System;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamTileSize : IComparable<ParamTileSize>
    {
        private const int _maxSizeInPixels = 256;

        private const int _maxSize = 4;

        private const int _marginInPixels = 2;

        /// <summary>
        /// Example for 2 by 1: vertical count 4/1=4, margin 8, height (256-16)/4=60; horizontal
        /// count 2, margin 4, width (256-8)/2=124. 4 by 2 gives 252 by 124.
        /// </summary>
        private ParamTileSize(int width, int height)
        {
            var numberOfMarginsVertical = _maxSize / height;
            var numberOfMarginsHorizontal = _maxSize / width;
            var marginInPixelsVertical = _marginInPixels * numberOfMarginsVertical;
            var marginInPixelsHorizontal = _marginInPixels * numberOfMarginsHorizontal;

            HeightInPixels = (_maxSizeInPixels - marginInPixelsVertical * 2) / numberOfMarginsVertical;
            WidthInPixels = (_maxSizeInPixels - marginInPixelsHorizontal * 2) / numberOfMarginsHorizontal;
            Area = width * height;
        }

        public static readonly ParamTileSize Width2Height1 = new ParamTileSize(2, 1);
        public static readonly ParamTileSize Width2Height2 = new ParamTileSize(2, 2);
        public static readonly ParamTileSize Width4Height2 = new ParamTileSize(4, 2);

        public int WidthInPixels { get; private set; }

        public int HeightInPixels { get; private set; }

        private int Area { get; }

        /// <summary>
        /// The areas are 2, 4 and 8, so the result is -1, 0 or 1 by area alone.
        /// </summary>
        public int CompareTo(ParamTileSize other)
        {
            return Math.Sign(Area - other.Area);
        }
    }
}
