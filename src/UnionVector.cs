/*
 * Builds vector areas and tile lists from OGR layers. The union methods fold every feature
 * geometry into one with UnionGeometry, grow it by a buffer distance, and return it as the only
 * polygon feature of a new in-memory layer. GetVectorLayerFeatures lists each feature with its
 * code and name fields, and GetTileInfosByLayer turns each buffered feature's bounding box into
 * one TileInfo. GetTileInfosByLayer, CreateVectorLayer and UnionVectorLayers over Layer objects do
 * not register drivers themselves, so RegisterAllGdal or another registering method must have run
 * before them.
 */
using OSGeo.GDAL;
using OSGeo.OGR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raster2JaldeTix
{
    /// <summary>
    /// Provides helper methods for extracting the buffer from vector file
    /// </summary>
    public class UnionVector
    {
        /// <summary>
        /// Union all vector features from layers
        /// </summary>
        /// <param name="layers">The arranged clipped layers</param>
        public static Layer UnionVectorLayers(List<Layer> layers, double distance = 100)
        {

            // Each layer is first reduced to one geometry, and then the totals are unioned. Layers
            // without features add nothing, and the method returns null when no layer had any
            // geometry.
            Layer resLayer = null;
            OSGeo.OGR.Geometry geometryTotal = null;
            foreach (Layer layer in layers)
            {
                geometryTotal = UnionGeometry(geometryTotal, UnionVectorLayer(layer));
            }
            if (geometryTotal == null) return null;
            // Buffer grows the union by distance in the layer's coordinate units, using 30
            // segments per quarter circle for the rounded edges. For example, the default 100
            // widens a 1000 by 1000 square to 1200 by 1200.
            geometryTotal = geometryTotal.Buffer(distance, 30);
            // The result lives in an unnamed data source of the OGR Memory driver, as one feature
            // in one polygon layer.
            OSGeo.OGR.Driver poDriver = OSGeo.OGR.Ogr.GetDriverByName("Memory");
            OSGeo.OGR.DataSource poDs = poDriver.CreateDataSource("", null);
            resLayer = poDs.CreateLayer("", null, wkbGeometryType.wkbPolygon, null);
            Feature feature = new Feature(resLayer.GetLayerDefn());
            feature.SetGeometry(geometryTotal);
            resLayer.CreateFeature(feature);
            return resLayer;
        }
        public static Geometry UnionVectorLayer(Layer layer)
        {
            // Reading starts from the layer's current read position and nothing resets it, so only
            // features not yet read are taken.
            Feature feature = layer.GetNextFeature();
            if (feature == null) return null;
            // The first feature's geometry starts the total. If it has none, the next non-null
            // geometry takes its place through UnionGeometry.
            Geometry geometryTotal = feature.GetGeometryRef();
            while ((feature = layer.GetNextFeature()) != null)
            {
                OSGeo.OGR.Geometry geometryThis = feature.GetGeometryRef();
                try
                {
                    // A union that throws is skipped, so that feature is silently left out of the
                    // total; a feature with no geometry adds nothing.
                    geometryTotal = UnionGeometry(geometryTotal, geometryThis);
                }
                catch
                {
                }
            }
            return geometryTotal;
        }

        /// <summary>
        /// Null on the left starts the accumulation; a null right-hand value adds nothing.
        /// </summary>
        public static Geometry UnionGeometry(Geometry geometry1, Geometry geometry2)
        {
            if (geometry1 == null) return geometry2;
            if (geometry2 == null) return geometry1;
            return geometry1.Union(geometry2);
        }


        public static Layer UnionVectorLayers(List<LayerInfo> layerPaths, double distance = 100)
        {
            // Setting GDAL_FILENAME_IS_UTF8 to NO makes file names pass in the local encoding, and
            // an empty SHAPE_ENCODING turns off recoding of shapefile attributes.
            Ogr.RegisterAll();
            Gdal.AllRegister();
            Gdal.SetConfigOption("GDAL_FILENAME_IS_UTF8", "NO");
            Gdal.SetConfigOption("SHAPE_ENCODING", "");
            List<Layer> layers = new List<Layer>();
            List<DataSource> dataSources = new List<DataSource>();
            foreach (LayerInfo layerInfo in layerPaths)
            {
                // Sources are opened read-only. An empty LayerName takes the first layer of the
                // source.
                DataSource dataSource = Ogr.Open(layerInfo.LayerSourcePath, 0);
                dataSources.Add(dataSource);
                if (string.IsNullOrEmpty(layerInfo.LayerName))
                    layers.Add(dataSource.GetLayerByIndex(0));
                else
                    layers.Add(dataSource.GetLayerByName(layerInfo.LayerName));
            }
            Layer resLayer = UnionVectorLayers(layers, distance);
            // The result is a new in-memory layer, so the sources are closed once it is made.
            foreach (DataSource dataSource in dataSources) dataSource.Dispose();
            return resLayer;
        }

        /// <summary>
        /// Does the same union, buffer and in-memory layer as UnionVectorLayers, but from
        /// geometries already in hand. Returns null for an empty list or for geometries that are
        /// all null.
        /// </summary>
        public static Layer CreateLayer(List<OSGeo.OGR.Geometry> geometrys, double distance = 100)
        {
            Ogr.RegisterAll();
            Gdal.AllRegister();
            Gdal.SetConfigOption("GDAL_FILENAME_IS_UTF8", "NO");
            Gdal.SetConfigOption("SHAPE_ENCODING", "");
            OSGeo.OGR.Geometry geometryTotal = null;
            foreach (var geometry in geometrys)
            {
                geometryTotal = UnionGeometry(geometryTotal, geometry);
            }
            if (geometryTotal == null) return null;
            Layer resLayer = null;
            geometryTotal = geometryTotal.Buffer(distance, 30);
            OSGeo.OGR.Driver poDriver = OSGeo.OGR.Ogr.GetDriverByName("Memory");
            OSGeo.OGR.DataSource poDs = poDriver.CreateDataSource("", null);
            resLayer = poDs.CreateLayer("", null, wkbGeometryType.wkbPolygon, null);
            Feature feature = new Feature(resLayer.GetLayerDefn());
            feature.SetGeometry(geometryTotal);
            resLayer.CreateFeature(feature);
            return resLayer;
        }


        /// <summary>
        /// A named layer that is not found is passed over. Every feature of the other layers
        /// becomes one FeatureInfo, in layer order.
        /// </summary>
        public static List<FeatureInfo> GetVectorLayerFeatures(List<LayerInfo> layerPaths)
        {
            Ogr.RegisterAll();
            Gdal.AllRegister();
            Gdal.SetConfigOption("GDAL_FILENAME_IS_UTF8", "NO");
            Gdal.SetConfigOption("SHAPE_ENCODING", "");
            List<FeatureInfo> featureInfos = new List<FeatureInfo>();
            foreach (LayerInfo layerInfo in layerPaths)
            {
                DataSource dataSource = Ogr.Open(layerInfo.LayerSourcePath, 0);
                Layer layer = null; 
                if (string.IsNullOrEmpty(layerInfo.LayerName))
                {
                    layer = dataSource.GetLayerByIndex(0);
                }

                else {
                    layer = dataSource.GetLayerByName(layerInfo.LayerName);
                }
                if (layer != null)
                    featureInfos.AddRange(GetLayerFeatures(layer));
            }
            return featureInfos;
        }

        private static List<FeatureInfo> GetLayerFeatures(Layer layer )
        {
            List<FeatureInfo> features = new List<FeatureInfo>();
            Feature feature = layer.GetNextFeature();
            if (feature == null) return features;
            // Field indexes are looked up once per layer. A layer lacking either field leaves that
            // property unset on all its FeatureInfos.
            int nameIndex = layer.FindFieldIndex("XIJXZQMC", 0);
            int codeIndex = layer.FindFieldIndex("XIJXZQDM", 0);

            do
            {
                FeatureInfo featureInfo = new FeatureInfo();
                if (codeIndex >= 0)
                {
                    featureInfo.Code = feature.GetFieldAsString("XIJXZQDM");
                }
                if (nameIndex >= 0)
                {
                    featureInfo.Name = feature.GetFieldAsString("XIJXZQMC");
                }
                // Shape holds the OGR Feature itself, with geometry and attributes, which
                // CreateVectorLayer later places in a layer.
                featureInfo.Shape = feature;
                features.Add(featureInfo);
            }
            while ((feature = layer.GetNextFeature()) != null);
            return features;
        }


        /// <summary>
        /// Puts one feature into a new in-memory polygon layer, with no union and no buffer.
        /// </summary>
        public static Layer CreateVectorLayer(FeatureInfo featureInfo)
        {
             
                    Layer resLayer = null;
                    OSGeo.OGR.Driver poDriver = OSGeo.OGR.Ogr.GetDriverByName("Memory");
                    OSGeo.OGR.DataSource poDs = poDriver.CreateDataSource("", null);
                    resLayer = poDs.CreateLayer("", null, wkbGeometryType.wkbPolygon, null);
                    resLayer.CreateFeature(featureInfo.Shape);
                    return resLayer;
        }

        public static void RegisterAllGdal()
        {
            Ogr.RegisterAll();
            Gdal.AllRegister();
            Gdal.SetConfigOption("GDAL_FILENAME_IS_UTF8", "NO");
            Gdal.SetConfigOption("SHAPE_ENCODING", "");
        }


        /// <summary>
        /// Each feature with a geometry gives one tile: its geometry buffered by distance, then its
        /// bounding box, with level, row and column all 0. For example, a point at (500, 800) with
        /// the default 100 gives a box of about 400 to 600 by 700 to 900.
        /// </summary>
        public static List<TileInfo> GetTileInfosByLayer(LayerInfo layerInfo, double distance = 100)
        {
            DataSource ds = null;
            Layer resLayer = null;
            try
            {
                List<TileInfo> tileInfos = new List<TileInfo>(); 
                
                ds = Ogr.Open(layerInfo.LayerSourcePath, 0);
                if (string.IsNullOrEmpty(layerInfo.LayerName))
                    resLayer = ds.GetLayerByIndex(0);
                else
                    resLayer = ds.GetLayerByName(layerInfo.LayerName);

                Feature feature = null;
                OSGeo.OGR.Envelope envelope = new OSGeo.OGR.Envelope();
                while ((feature = resLayer.GetNextFeature()) != null)
                {
                    OSGeo.OGR.Geometry geometryThis = feature.GetGeometryRef();
                    // A feature with no geometry has no bounds and gives no tile.
                    if (geometryThis == null) continue;
                    geometryThis = geometryThis.Buffer(distance, 30);
                    geometryThis.GetEnvelope(envelope);
                    if (envelope != null)
                    {
                        // The box is copied into the project's own Envelope type, whose
                        // XMin/YMin/XMax/YMax fields are what TileInfo.Bound holds.
                        var env = new Envelope { XMin = envelope.MinX, YMin = envelope.MinY, XMax = envelope.MaxX, YMax = envelope.MaxY };
                        tileInfos.Add(new TileInfo(env, 0, 0, 0));
                        envelope.Dispose();
                        envelope = new OSGeo.OGR.Envelope();
                    }
                }
                return tileInfos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The data source and the layer are released however the method ends, including
                // when it rethrows.
                if (ds != null)
                {
                    ds.Dispose();
                }
                if (resLayer != null)
                {
                    resLayer.Dispose();
                }
            }
           
        }

    }





    
}
