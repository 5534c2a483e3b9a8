// Stands in for GDAL's .NET binding (namespace OSGeo.GDAL), which no package registry here serves.
// It holds only the members that Raster2JaldeTix calls and hands each call on to Debian's GDAL
// library (libgdal.so.32) through P/Invoke, so GDAL itself opens, reads, resamples and rasterises.
using System;
using System.Runtime.InteropServices;
using OSGeo.OGR;

namespace OSGeo.GDAL
{
    /// <summary>
    /// 访问方式
    /// </summary>
    public enum Access
    {
        GA_ReadOnly = 0
    }

    /// <summary>
    /// 像素数据类型
    /// </summary>
    public enum DataType
    {
        GDT_Unknown = 0,
        GDT_Byte = 1,
        GDT_UInt16 = 2,
        GDT_Int16 = 3,
        GDT_UInt32 = 4,
        GDT_Int32 = 5,
        GDT_Float32 = 6,
        GDT_Float64 = 7
    }

    /// <summary>
    /// 错误级别
    /// </summary>
    public enum CPLErr
    {
        CE_None = 0,
        CE_Debug = 1,
        CE_Warning = 2,
        CE_Failure = 3,
        CE_Fatal = 4
    }

    /// <summary>
    /// 颜色表中的一项：c1 红, c2 绿, c3 蓝, c4 透明度
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class ColorEntry
    {
        public short c1;
        public short c2;
        public short c3;
        public short c4;
    }

    /// <summary>
    /// GDAL 的入口
    /// </summary>
    public static class Gdal
    {
        internal const string Lib = "libgdal.so.32";

        /// <summary>
        /// 进度回调，返回 0 时取消
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GDALProgressFuncDelegate(double Complete, IntPtr Message, IntPtr Data);

        [DllImport(Lib)] static extern void GDALAllRegister();
        [DllImport(Lib)] static extern void CPLSetConfigOption(string key, string value);
        [DllImport(Lib)] static extern IntPtr GDALOpen(string fileName, Access access);
        [DllImport(Lib)] static extern IntPtr GDALGetDriverByName(string name);
        [DllImport(Lib)]
        static extern CPLErr GDALRasterizeLayers(IntPtr ds, int bandCount, int[] bandList, int layerCount, IntPtr[] layers,
            IntPtr transformer, IntPtr transformArg, double[] burnValues, string[] options, GDALProgressFuncDelegate progress, IntPtr progressArg);

        public static void AllRegister()
        {
            GDALAllRegister();
        }

        public static void SetConfigOption(string key, string value)
        {
            CPLSetConfigOption(key, value);
        }

        /// <summary>
        /// 打开影像，打不开时返回 null
        /// </summary>
        public static Dataset Open(string fileName, Access access)
        {
            IntPtr handle = GDALOpen(fileName, access);
            return handle == IntPtr.Zero ? null : new Dataset(handle);
        }

        public static Driver GetDriverByName(string name)
        {
            IntPtr handle = GDALGetDriverByName(name);
            return handle == IntPtr.Zero ? null : new Driver(handle);
        }

        /// <summary>
        /// 把图层栅格化到数据集的波段中，返回 CPLErr 的值
        /// </summary>
        public static int RasterizeLayer(Dataset dataset, int bandCount, int[] bandList, Layer layer, IntPtr transformer, IntPtr transformArg,
            int burnValueCount, double[] burnValues, string[] options, GDALProgressFuncDelegate callback, string callbackData)
        {
            // burnValueCount and callbackData are ignored here, and the progress callback always
            // gets a null data pointer, whereas GDAL's binding hands callback_data on to the
            // callback.
            return (int)GDALRasterizeLayers(dataset.Handle, bandCount, bandList, 1, new IntPtr[] { layer.Handle }, transformer, transformArg,
                burnValues, Terminated(options), callback, IntPtr.Zero);
        }

        /// <summary>
        /// GDAL 的字符串列表以 null 结尾
        /// </summary>
        internal static string[] Terminated(string[] list)
        {
            if (list == null) return null;
            string[] res = new string[list.Length + 1];
            list.CopyTo(res, 0);
            return res;
        }
    }

    /// <summary>
    /// 栅格驱动
    /// </summary>
    public class Driver
    {
        [DllImport(Gdal.Lib)]
        static extern IntPtr GDALCreate(IntPtr driver, string fileName, int xSize, int ySize, int bands, DataType type, string[] options);

        private readonly IntPtr handle;

        internal Driver(IntPtr handle)
        {
            this.handle = handle;
        }

        public Dataset Create(string fileName, int xSize, int ySize, int bands, DataType type, string[] options)
        {
            IntPtr ds = GDALCreate(handle, fileName, xSize, ySize, bands, type, Gdal.Terminated(options));
            return ds == IntPtr.Zero ? null : new Dataset(ds);
        }
    }

    /// <summary>
    /// 栅格数据集；Dispose 关闭它，可重复调用
    /// </summary>
    public class Dataset : IDisposable
    {
        [DllImport(Gdal.Lib)] static extern void GDALClose(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern int GDALGetRasterXSize(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern int GDALGetRasterYSize(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern int GDALGetRasterCount(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern IntPtr GDALGetRasterBand(IntPtr ds, int band);
        [DllImport(Gdal.Lib)] static extern IntPtr GDALGetProjectionRef(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern CPLErr GDALSetProjection(IntPtr ds, string projection);
        [DllImport(Gdal.Lib)] static extern CPLErr GDALGetGeoTransform(IntPtr ds, [Out] double[] transform);
        [DllImport(Gdal.Lib)] static extern CPLErr GDALSetGeoTransform(IntPtr ds, double[] transform);
        [DllImport(Gdal.Lib)]
        static extern CPLErr GDALDatasetRasterIO(IntPtr ds, int rwFlag, int xOff, int yOff, int xSize, int ySize, [Out] byte[] buffer,
            int bufXSize, int bufYSize, DataType bufType, int bandCount, int[] bandMap, int pixelSpace, int lineSpace, int bandSpace);

        internal IntPtr Handle { get; private set; }

        internal Dataset(IntPtr handle)
        {
            Handle = handle;
        }

        public int RasterXSize { get { return GDALGetRasterXSize(Handle); } }

        public int RasterYSize { get { return GDALGetRasterYSize(Handle); } }

        public int RasterCount { get { return GDALGetRasterCount(Handle); } }

        public Band GetRasterBand(int band)
        {
            IntPtr h = GDALGetRasterBand(Handle, band);
            return h == IntPtr.Zero ? null : new Band(h, this);
        }

        public string GetProjection()
        {
            return Marshal.PtrToStringAnsi(GDALGetProjectionRef(Handle));
        }

        public CPLErr SetProjection(string projection)
        {
            return GDALSetProjection(Handle, projection);
        }

        public void GetGeoTransform(double[] transform)
        {
            GDALGetGeoTransform(Handle, transform);
        }

        public CPLErr SetGeoTransform(double[] transform)
        {
            return GDALSetGeoTransform(Handle, transform);
        }

        /// <summary>
        /// 读取并重采样多个波段的窗口；一个数据集同一时间只读一个窗口
        /// </summary>
        public CPLErr ReadRaster(int xOff, int yOff, int xSize, int ySize, byte[] buffer, int bufXSize, int bufYSize,
            int bandCount, int[] bandMap, int pixelSpace, int lineSpace, int bandSpace)
        {
            // This lock exists only here: the binding calls GDAL without one. Here, reads of one
            // dataset from several threads run one at a time, and Band reads and
            // ComputeRasterMinMax take the same lock through their dataset.
            lock (this)
            {
                return GDALDatasetRasterIO(Handle, 0, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Byte,
                    bandCount, bandMap, pixelSpace, lineSpace, bandSpace);
            }
        }

        public void Dispose()
        {
            if (Handle == IntPtr.Zero) return;
            GDALClose(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// 栅格波段，属于它的数据集
    /// </summary>
    public class Band
    {
        [DllImport(Gdal.Lib)] static extern DataType GDALGetRasterDataType(IntPtr band);
        [DllImport(Gdal.Lib)] static extern IntPtr GDALGetRasterColorTable(IntPtr band);
        [DllImport(Gdal.Lib)] static extern double GDALGetRasterMinimum(IntPtr band, out int success);
        [DllImport(Gdal.Lib)] static extern double GDALGetRasterMaximum(IntPtr band, out int success);
        [DllImport(Gdal.Lib)] static extern CPLErr GDALComputeRasterMinMax(IntPtr band, int approxOK, [Out] double[] minMax);
        [DllImport(Gdal.Lib)]
        static extern CPLErr GDALRasterIO(IntPtr band, int rwFlag, int xOff, int yOff, int xSize, int ySize, [Out] byte[] buffer,
            int bufXSize, int bufYSize, DataType bufType, int pixelSpace, int lineSpace);
        [DllImport(Gdal.Lib)]
        static extern CPLErr GDALRasterIO(IntPtr band, int rwFlag, int xOff, int yOff, int xSize, int ySize, [Out] int[] buffer,
            int bufXSize, int bufYSize, DataType bufType, int pixelSpace, int lineSpace);

        private readonly IntPtr handle;
        private readonly Dataset dataset;

        internal Band(IntPtr handle, Dataset dataset)
        {
            this.handle = handle;
            this.dataset = dataset;
        }

        public DataType DataType { get { return GDALGetRasterDataType(handle); } }

        /// <summary>
        /// 颜色表，没有时返回 null
        /// </summary>
        public ColorTable GetColorTable()
        {
            IntPtr h = GDALGetRasterColorTable(handle);
            return h == IntPtr.Zero ? null : new ColorTable(h);
        }

        public void GetMinimum(out double val, out int hasval)
        {
            val = GDALGetRasterMinimum(handle, out hasval);
        }

        public void GetMaximum(out double val, out int hasval)
        {
            val = GDALGetRasterMaximum(handle, out hasval);
        }

        /// <summary>
        /// 由像元计算最小值和最大值，approx_ok 非 0 时允许抽样
        /// </summary>
        public void ComputeRasterMinMax(double[] argout, int approx_ok)
        {
            lock (dataset)
            {
                GDALComputeRasterMinMax(handle, approx_ok, argout);
            }
        }

        public CPLErr ReadRaster(int xOff, int yOff, int xSize, int ySize, byte[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            lock (dataset)
            {
                return GDALRasterIO(handle, 0, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Byte, pixelSpace, lineSpace);
            }
        }

        public CPLErr ReadRaster(int xOff, int yOff, int xSize, int ySize, int[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            lock (dataset)
            {
                return GDALRasterIO(handle, 0, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Int32, pixelSpace, lineSpace);
            }
        }
    }

    /// <summary>
    /// 波段的颜色表，属于它的波段
    /// </summary>
    public class ColorTable
    {
        [DllImport(Gdal.Lib)] static extern int GDALGetColorEntryCount(IntPtr table);
        [DllImport(Gdal.Lib)] static extern IntPtr GDALGetColorEntry(IntPtr table, int index);

        private readonly IntPtr handle;

        internal ColorTable(IntPtr handle)
        {
            this.handle = handle;
        }

        public int GetCount()
        {
            return GDALGetColorEntryCount(handle);
        }

        public ColorEntry GetColorEntry(int index)
        {
            IntPtr h = GDALGetColorEntry(handle, index);
            return h == IntPtr.Zero ? null : (ColorEntry)Marshal.PtrToStructure(h, typeof(ColorEntry));
        }
    }
}
