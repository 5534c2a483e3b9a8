using System;
using System.Collections.Generic;
using OSGeo.OGR;

namespace Raster2JaldeTix
{
    /// <summary>
    /// 图层信息
    /// </summary>
    public class LayerInfo
    {
        /// <summary>
        /// 图层数据源路径
        /// </summary>
        public string LayerSourcePath { get; set; }
        /// <summary>
        /// 图层名称
        /// </summary>
        public string LayerName { get; set; }
        /// <summary>
        /// 图层中对象的索引
        /// </summary>
        public int LayerIndex { get; set; }

        /// <summary>
        /// 列表中显示的"数据源/图层"文本
        /// </summary>
        public override string ToString()
        {
            return LayerSourcePath + "/" + LayerName;
        }
    }

    /// <summary>
    /// 要素信息
    /// </summary>
    public class FeatureInfo
    {
        /// <summary>
        /// 元素要素名称
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// 元素要素编码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 要素对象
        /// </summary>
        public Feature Shape { get; set; }
    }
    /// <summary>
    /// task是通过创建这个类的对象，从工程文件中读取出来，保存在这些属性中，以便各成员函数调用。
    /// </summary>
    public class TaskDescribeEntity
    {
        /// <summary>
        /// 工程名
        /// </summary>
        public string TaskName { get; set; }
        /// <summary>
        /// 工程路径
        /// </summary>
        public string TaskPath { get; set; }
        /// <summary>
        /// 选择好的影像文件
        /// </summary>
        public List<string> RasterPaths { get; set; }
        /// <summary>
        /// 选择好的图层信息
        /// </summary>
        public List<LayerInfo> LayerInfos { get; set; }

        /// <summary>
        /// 瓦片大小
        /// </summary>
        public int TileSize { get; set; }

        /// <summary>
        /// Level has no setter validation; any int, including zero or negative, is stored as given,
        /// so range checks belong to whatever consumes the job settings.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 线程数
        /// </summary>
        public int ThreadNum { get; set; }

        /// <summary>
        /// 瓦片格式
        /// </summary>
        public string TileType { get; set; }
        /// <summary>
        /// 缓冲区距离
        /// </summary>
        public double Distance { get; set; }
        /// <summary>
        /// 是否有矢量文件
        /// </summary>
        public string IsLayer
        {
            // Returns display text rather than a bool: "存在" only when LayerInfos is non-null and
            // holds at least one entry, so a null list and an empty list both yield "不存在". Callers
            // that compare this value must match these exact strings.
            get { return LayerInfos != null && LayerInfos.Count > 0 ? "存在" : "不存在"; }
        }
    }
}
