/*
 * Holds an axis-aligned rectangle in map coordinates and combines two of them: the overlap test
 * accepts shared edges, the intersection returns null when the overlap has no area, and the union
 * always gives the bounding box of both.
 */
using System;

namespace Raster2JaldeTix
{
    /// <summary>
    /// 地理范围
    /// </summary>
    public class Envelope
    {
        public double XMin { get; set; }

        public double XMax { get; set; }

        public double YMin { get; set; }

        public double YMax { get; set; }

        /// <summary>
        /// 宽度
        /// </summary>
        public double Width { get { return XMax - XMin; } }

        /// <summary>
        /// 高度
        /// </summary>
        public double Height { get { return YMax - YMin; } }

        /// <summary>
        /// 是否相交，边界相接也算
        /// </summary>
        public bool Intersects(Envelope other)
        {
            // Touching edges count as overlap: with x ranges [0,10] and [10,20], both 0 <= 20 and
            // 10 <= 10 hold, so the result is true.
            return XMin <= other.XMax && other.XMin <= XMax && YMin <= other.YMax && other.YMin <= YMax;
        }

        /// <summary>
        /// 相交的范围，没有共同面积时返回 null
        /// </summary>
        public Envelope Intersection(Envelope other)
        {
            Envelope env = new Envelope()
            {
                XMin = Math.Max(XMin, other.XMin),
                XMax = Math.Min(XMax, other.XMax),
                YMin = Math.Max(YMin, other.YMin),
                YMax = Math.Min(YMax, other.YMax)
            };
            // Unlike Intersects, touching gives null here: [0,10] and [10,20] give XMin 10 and
            // XMax 10, so the width is 0.
            if (env.Width <= 0 || env.Height <= 0) return null;
            return env;
        }

        /// <summary>
        /// 包含两者的范围
        /// </summary>
        public Envelope Union(Envelope other)
        {
            return new Envelope()
            {
                XMin = Math.Min(XMin, other.XMin),
                XMax = Math.Max(XMax, other.XMax),
                YMin = Math.Min(YMin, other.YMin),
                YMax = Math.Max(YMax, other.YMax)
            };
        }
    }
}
