using OSGeo.GDAL;
using System;

namespace Raster2JaldeTix
{
    public class RasterInfo : IDisposable
    {
        public int XSize { get; set; }

        public int YSize { get; set; }

        public double TransScale { get; set; }

        public Envelope Extent { get; set; }//对数据集坐标环境进行赋值


        #region 构造影像信息类
        /// <summary>
        /// 根据影像文件构造
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static RasterInfo Create(string fileName)
        {
            #region 解决中文路径GDAL的问题

            //只需要加载这一句：
            //GDAL同时支持UTF8和GBK的编码。
            //配套的windows include文件，添加这样一句C++代码即可：
            //CPLSetConfigOption("GDAL_FILENAME_IS_UTF8", "NO");
            Gdal.SetConfigOption("GDAL_FILENAME_IS_UTF8", "NO");

            #endregion 解决中文路径GDAL的问题

            // The filename encoding option set above has to take effect before this open, so paths
            // are passed in the local encoding rather than as UTF-8.
            Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly);
            try
            {
                return Create(ds);
            }
            catch
            {
                // A raster that is refused is closed here, as no RasterInfo owns it.
                if (ds != null) ds.Dispose();
                throw;
            }
        }

        /// <summary>
        /// gdal Dataset类
        /// </summary>
        /// <param name="dataset"></param>
        /// <returns></returns>
        public static RasterInfo Create(Dataset dataset)
        {
            RasterInfo info = new RasterInfo();

            info.Dataset = dataset;

            #region 先解决行列号
            info.XSize = info.Dataset.RasterXSize;//列数
            info.YSize = info.Dataset.RasterYSize;

            info.Geotransform = new double[6];  //  放射变换参数, 得到变换矩阵 

            //Dataset对象 返回Geotransform参考信息
            info.Dataset.GetGeoTransform(info.Geotransform);//得到仿射变换系数
            #endregion 先解决行列号

            #region 解决地理配准问题
            // Geotransform[3] is the Y of the image's top edge, which is why it becomes YMax in
            // Extent.
            double ytop = info.Geotransform[3];//  放射变换的Y方向位置向量
            // With a negative Geotransform[5] this gives the lower edge. For example, 1000 + (-2 ×
            // 500 rows) = 0, which becomes YMin.
            double ybottom = info.Geotransform[3] + info.Geotransform[5] * info.YSize;//Y方向长度 加 Y起始点 = Y结束点

            // For example, an origin of 100 with 2-unit pixels across 300 columns gives 100 + 2 ×
            // 300 = 700.
            double xright = info.Geotransform[0] + info.Geotransform[1] * info.XSize;//X方向长度 加 X起始点 = X结束点
            double xleft = info.Geotransform[0];//  放射变化的X方向位置向量

            //判断是否为压缩分辨率
            if ((Math.Round(info.Geotransform[1] + info.Geotransform[5], 1) != 0) || Math.Round((info.Geotransform[1] + info.Geotransform[5]) / info.Geotransform[1], 1) != 0)
            {
                // Pixels must be square. North-up images have a negative Geotransform[5], so a
                // square pixel makes the sum zero. For example, 0.5 + -0.5 rounds to 0 and passes,
                // while 0.5 + -0.4 rounds to 0.1 and throws. The sum is also taken relative to the
                // pixel width, so 0.0001 + -0.00008 (0.2 of it) throws too.
                throw new Exception("栅格对象被压缩");
            }
            // After the check above, this single value is the ground size of one pixel in both
            // directions.
            info.TransScale = info.Geotransform[1];

            //  是单通道影像，是一个栅格(若是真彩色是三个波段)
            info.Bands = info.Dataset.RasterCount;
            // A palette is read only for single-band images. Multi-band images and bands without a
            // colour table leave ColorMap null.
            if (info.Dataset.RasterCount == 1)
            {
                Band tmpBand = info.Dataset.GetRasterBand(1);
                ColorTable ct = tmpBand.GetColorTable();//1. 首先获取颜色表
                if (ct != null && ct.GetCount() > 0)
                {
                    int level = ct.GetCount();
                    info.ColorMap = new ColorMapTable();
                    info.ColorMap.ColorEntityCount = level;
                    info.ColorMap.ColorMapEntitys = new System.Collections.Generic.List<ColorMapEntity>();
                    for (int i = 0; i < level; i++)
                    {
                        ColorEntry colorEntry = ct.GetColorEntry(i);
                        info.ColorMap.ColorMapEntitys.Add(new ColorMapEntity()
                        {
                            A = colorEntry.c4,//Alpha通道值
                            R = colorEntry.c1,//第一通道值
                            G = colorEntry.c2,//第二通道值
                            B = colorEntry.c3//第三通道值
                        });
                    }
                }
            }
            #endregion 解决地理配准问题

            info.Projection = info.Dataset.GetProjection();

            info.Extent = new Envelope
            {
                XMax = xright,
                XMin = xleft,
                YMax = ytop,
                YMin = ybottom
            };

            return info;
        }
        #endregion 构造影像信息类

        #region 系统属性

        /// <summary>
        /// 参考坐标系统
        /// </summary>
        public string Projection { get; private set; }
        /// <summary>
        /// 注意：在读取数据集（DataSet）的时候，存在矢量数据DataSet或者栅格数据DataSet。
        /// </summary>
        public Dataset Dataset { get; private set; }

        public double[] Geotransform { get; private set; }
        public int Bands { get; private set; }

        /// <summary>
        /// 色彩映射表
        /// </summary>
        public ColorMapTable ColorMap { get; set; }

        private RasterInfo()
        {
        }

        /// <summary>
        /// This instance owns the dataset and closes it, including one that was handed to
        /// Create(Dataset).
        /// </summary>
        public void Dispose()
        {
            this.Dataset.Dispose();
        }

        #endregion 系统属性
    }
}
