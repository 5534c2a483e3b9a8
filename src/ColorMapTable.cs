using System.Collections.Generic;

namespace Raster2JaldeTix
{
    /// <summary>
    /// 色彩映射表
    /// </summary>
    public class ColorMapTable
    {
        /// <summary>
        /// 颜色数
        /// </summary>
        public int ColorEntityCount { get; set; }

        /// <summary>
        /// 按像素值排列的颜色
        /// </summary>
        public List<ColorMapEntity> ColorMapEntitys { get; set; }
    }

    /// <summary>
    /// 颜色
    /// </summary>
    public class ColorMapEntity
    {
        public int A { get; set; }

        public int R { get; set; }

        public int G { get; set; }

        public int B { get; set; }
    }
}
