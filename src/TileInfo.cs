/*
 * Holds one output tile: its bounds, level, row and column, fixed at construction, plus the
 * encoded image and pixel size that ReadRaster fills in after drawing it.
 */
using OSGeo.OGR;

namespace Raster2JaldeTix
{
    public class TileInfo
    {
        public Envelope Bound { get; private set; }

        /// <summary>
        /// 等级
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// 行号
        /// </summary>
        public int Row { get; private set; }

        /// <summary>
        /// 列号
        /// </summary>
        public int Column { get; private set; }

        /// <summary>
        /// 数据
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Ground units per pixel the image was drawn at, set together with Data.
        /// </summary>
        public double Resolution { get; set; }

        public TileInfo(Envelope bound, int level, int row, int col)
        {
            Bound = bound;
            Level = level;
            Row = row;
            Column = col;
        }
    }
}
