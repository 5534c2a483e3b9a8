// Stands in for GDAL's .NET binding (namespaces OSGeo.OGR and OSGeo.OSR), which no package
// registry here serves. It holds only the members that Raster2JaldeTix calls and hands each call
// on to Debian's GDAL library (libgdal.so.32) through P/Invoke, so GDAL itself opens vector files,
// makes Memory layers, unions, buffers and measures geometries. It frees nothing that GDAL owns:
// a layer belongs to its data source, a feature's geometry to its feature.
using System;
using System.Runtime.InteropServices;
using OSGeo.GDAL;

namespace OSGeo.OSR
{
    /// <summary>
    /// 空间参考；这里只作为参数的类型
    /// </summary>
    public class SpatialReference
    {
    }
}

namespace OSGeo.OGR
{
    /// <summary>
    /// 几何类型
    /// </summary>
    public enum wkbGeometryType
    {
        wkbPolygon = 3
    }

    /// <summary>
    /// OGR 的入口
    /// </summary>
    public static class Ogr
    {
        [DllImport(Gdal.Lib)] static extern void OGRRegisterAll();
        [DllImport(Gdal.Lib)] static extern IntPtr OGROpen(string fileName, int update, IntPtr driver);
        [DllImport(Gdal.Lib)] static extern IntPtr OGRGetDriverByName(string name);

        public static void RegisterAll()
        {
            OGRRegisterAll();
        }

        /// <summary>
        /// 打开矢量数据源，打不开时返回 null
        /// </summary>
        public static DataSource Open(string fileName, int update)
        {
            IntPtr h = OGROpen(fileName, update, IntPtr.Zero);
            return h == IntPtr.Zero ? null : new DataSource(h);
        }

        public static Driver GetDriverByName(string name)
        {
            IntPtr h = OGRGetDriverByName(name);
            return h == IntPtr.Zero ? null : new Driver(h);
        }
    }

    /// <summary>
    /// 矢量驱动
    /// </summary>
    public class Driver
    {
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_Dr_CreateDataSource(IntPtr driver, string name, string[] options);

        private readonly IntPtr handle;

        internal Driver(IntPtr handle)
        {
            this.handle = handle;
        }

        public DataSource CreateDataSource(string name, string[] options)
        {
            IntPtr h = OGR_Dr_CreateDataSource(handle, name, Gdal.Terminated(options));
            return h == IntPtr.Zero ? null : new DataSource(h);
        }
    }

    /// <summary>
    /// 矢量数据源；Dispose 关闭它和它的图层，可重复调用
    /// </summary>
    public class DataSource : IDisposable
    {
        [DllImport(Gdal.Lib)] static extern void OGR_DS_Destroy(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern int OGR_DS_GetLayerCount(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_DS_GetLayer(IntPtr ds, int index);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_DS_GetLayerByName(IntPtr ds, string name);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_DS_CreateLayer(IntPtr ds, string name, IntPtr srs, wkbGeometryType type, string[] options);

        private IntPtr handle;

        internal DataSource(IntPtr handle)
        {
            this.handle = handle;
        }

        public int GetLayerCount()
        {
            return OGR_DS_GetLayerCount(handle);
        }

        public Layer GetLayerByIndex(int index)
        {
            return Wrap(OGR_DS_GetLayer(handle, index));
        }

        public Layer GetLayerByName(string name)
        {
            return Wrap(OGR_DS_GetLayerByName(handle, name));
        }

        public Layer CreateLayer(string name, OSGeo.OSR.SpatialReference srs, wkbGeometryType type, string[] options)
        {
            // The srs argument is ignored, so the layer is always created without a spatial
            // reference, whereas the binding passes the reference on to GDAL.
            return Wrap(OGR_DS_CreateLayer(handle, name, IntPtr.Zero, type, Gdal.Terminated(options)));
        }

        private Layer Wrap(IntPtr layer)
        {
            return layer == IntPtr.Zero ? null : new Layer(layer, this);
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            OGR_DS_Destroy(handle);
            handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// 图层，属于它的数据源；Dispose 不释放任何东西
    /// </summary>
    public class Layer : IDisposable
    {
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_L_GetName(IntPtr layer);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_L_GetLayerDefn(IntPtr layer);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_L_GetNextFeature(IntPtr layer);
        [DllImport(Gdal.Lib)] static extern int OGR_L_CreateFeature(IntPtr layer, IntPtr feature);
        [DllImport(Gdal.Lib)] static extern int OGR_L_FindFieldIndex(IntPtr layer, string name, int exactMatch);

        /// <summary>
        /// 数据源，图层在用时不被回收
        /// </summary>
        private readonly DataSource dataSource;

        internal IntPtr Handle { get; private set; }

        internal Layer(IntPtr handle, DataSource dataSource)
        {
            Handle = handle;
            this.dataSource = dataSource;
        }

        public string GetName()
        {
            return Marshal.PtrToStringAnsi(OGR_L_GetName(Handle));
        }

        public FeatureDefn GetLayerDefn()
        {
            return new FeatureDefn(OGR_L_GetLayerDefn(Handle));
        }

        /// <summary>
        /// 下一个要素，读完时返回 null
        /// </summary>
        public Feature GetNextFeature()
        {
            IntPtr h = OGR_L_GetNextFeature(Handle);
            return h == IntPtr.Zero ? null : new Feature(h);
        }

        public int CreateFeature(Feature feature)
        {
            return OGR_L_CreateFeature(Handle, feature.Handle);
        }

        public int FindFieldIndex(string name, int exactMatch)
        {
            return OGR_L_FindFieldIndex(Handle, name, exactMatch);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 图层的要素定义，属于它的图层
    /// </summary>
    public class FeatureDefn
    {
        internal IntPtr Handle { get; private set; }

        internal FeatureDefn(IntPtr handle)
        {
            Handle = handle;
        }
    }

    /// <summary>
    /// 要素
    /// </summary>
    public class Feature
    {
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_F_Create(IntPtr defn);
        [DllImport(Gdal.Lib)] static extern int OGR_F_SetGeometry(IntPtr feature, IntPtr geometry);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_F_GetGeometryRef(IntPtr feature);
        [DllImport(Gdal.Lib)] static extern int OGR_F_GetFieldIndex(IntPtr feature, string name);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_F_GetFieldAsString(IntPtr feature, int index);

        internal IntPtr Handle { get; private set; }

        internal Feature(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// Feature and Geometry have no Dispose here, so features that are created or read, and the
        /// geometries returned by Buffer and Union, are never destroyed. In the binding, both
        /// classes are IDisposable and free their GDAL objects.
        /// </summary>
        public Feature(FeatureDefn defn) : this(OGR_F_Create(defn.Handle))
        {
        }

        /// <summary>
        /// 设置几何，要素保存它的副本
        /// </summary>
        public int SetGeometry(Geometry geometry)
        {
            return OGR_F_SetGeometry(Handle, geometry == null ? IntPtr.Zero : geometry.Handle);
        }

        /// <summary>
        /// 要素自己的几何，没有时返回 null
        /// </summary>
        public Geometry GetGeometryRef()
        {
            IntPtr h = OGR_F_GetGeometryRef(Handle);
            return h == IntPtr.Zero ? null : new Geometry(h);
        }

        public string GetFieldAsString(string name)
        {
            return Marshal.PtrToStringAnsi(OGR_F_GetFieldAsString(Handle, OGR_F_GetFieldIndex(Handle, name)));
        }
    }

    /// <summary>
    /// 几何对象
    /// </summary>
    public class Geometry
    {
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_G_Buffer(IntPtr geometry, double distance, int quadSegs);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_G_Union(IntPtr geometry, IntPtr other);
        [DllImport(Gdal.Lib)] static extern void OGR_G_GetEnvelope(IntPtr geometry, [Out] Envelope envelope);

        internal IntPtr Handle { get; private set; }

        internal Geometry(IntPtr handle)
        {
            Handle = handle;
        }

        public Geometry Buffer(double distance, int quadSegs)
        {
            return Wrap(OGR_G_Buffer(Handle, distance, quadSegs));
        }

        public Geometry Union(Geometry other)
        {
            return Wrap(OGR_G_Union(Handle, other == null ? IntPtr.Zero : other.Handle));
        }

        public void GetEnvelope(Envelope envelope)
        {
            OGR_G_GetEnvelope(Handle, envelope);
        }

        private static Geometry Wrap(IntPtr geometry)
        {
            return geometry == IntPtr.Zero ? null : new Geometry(geometry);
        }
    }

    /// <summary>
    /// 几何的外包矩形
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Envelope : IDisposable
    {
        public double MinX;
        public double MaxX;
        public double MinY;
        public double MaxY;

        public void Dispose()
        {
        }
    }
}
