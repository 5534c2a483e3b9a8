/*
 * Tests for the MultRaster2MBTiles tiling engine: single-threaded and threaded pyramid cuts,
 * clipping by TopLayer, the Resolution save type, stopping a cut, one tile per vector feature, and
 * the resolution and best-level helpers. They also test UnionVector, RasterInfo and Envelope.
 * Threaded runs go through RunCut, which hooks Report and CreatDown before starting and blocks
 * until CreatDown. Results are read back from the output database with TestData.Query and decoded
 * with TestData.Decode. Most cuts use rgb.tif, 200 by 200 one-metre pixels from 500000,4000000 to
 * 500200,4000200.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using OSGeo.OGR;
using Xunit;

namespace Raster2JaldeTix.Tests
{
    public class EngineTests
    {
        static List<string> Rgb()
        {
            return new List<string> { TestData.Path("rgb.tif") };
        }

        /// <summary>
        /// Runs a threaded cut and waits for CreatDown; returns the last progress reported.
        /// </summary>
        static int[] RunCut(MultRaster2MBTiles cut, Action start)
        {
            var done = new ManualResetEventSlim();
            // Each report overwrites last, so after the wait it holds the final total and count.
            int[] last = null;
            cut.Report += (total, count) => last = new[] { total, count };
            // Both handlers are attached before start runs, so no early event is missed.
            cut.CreatDown += (s, e) => done.Set();
            start();
            // The cut runs on other threads. The 60 s bound turns a hang into a failure.
            Assert.True(done.Wait(60000), "the cut did not finish");
            return last;
        }

        [Fact]
        public void CreateMulFilesJaldeTix_OneThread_WritesEveryLevelAndMetadata()
        {
            string output = TestData.NewOutput();
            var cut = new MultRaster2MBTiles() { Level = 3, TiledSize = 128, MBTilesPath = output };
            // This overload runs on the calling thread, so the database is complete when it
            // returns.
            cut.CreateMulFilesJaldeTix(Rgb());

            var tiles = TestData.Query(output, "select zoom_level, tile_data from tiles");
            // Level 3 writes levels 0, 1 and 2: 1 + 4 + 16 tiles.
            Assert.Equal(1 + 4 + 16, tiles.Count);
            Assert.All(tiles, t => Assert.Equal(128, TestData.Decode(t[1]).Width));
            var meta = TestData.Query(output, "select name, value from metadata").ToDictionary(r => (string)r[0], r => (string)r[1]);
            Assert.Equal(new[] { "Size", "Format", "Projection", "Bounds", "Origin", "Resolution", "Scale", "Level", "Elrozo" }, meta.Keys);
            // Bounds is written as xmin,ymin,xmax,ymax and Origin as the top-left corner.
            Assert.Equal("500000,4000000,500200,4000200", meta["Bounds"]);
            Assert.Equal("500000,4000200", meta["Origin"]);
            // Level-0 resolution is the 200 m extent over 128 pixels: 1.5625 m.
            Assert.Equal(200.0 / 128, double.Parse(meta["Resolution"]), 6);
            Assert.Contains("UTM zone 50N", meta["Projection"]);
            Assert.Single(TestData.Query(output, "select name from sqlite_master where name = 'tiles_index'"));

            // A level-2 tile that edge.tif barely touches keeps its transparency.
            output = TestData.NewOutput();
            // Tiles of 32 pixels, over edge.tif and float1.tif only.
            cut = new MultRaster2MBTiles() { Level = 3, TiledSize = 32, MBTilesPath = output };
            cut.CreateMulFilesJaldeTix(new[] { "edge.tif", "float1.tif" }.Select(TestData.Path).ToList());
            var sliver = TestData.Query(output, "select tile_data from tiles where zoom_level = 2 and tile_column = 2 and tile_row = 3");
            Assert.Equal(0, TestData.Decode(sliver.Single()[0]).GetPixel(0, 0).A);
        }

        [Fact]
        public void CreateMulFilesJaldeTix_Threads_StoresDecodableTilesAndReportsEnd()
        {
            string output = TestData.NewOutput();
            var cut = new MultRaster2MBTiles() { Level = 3, TiledSize = 64, MBTilesPath = output, ImgFormat = System.Drawing.Imaging.ImageFormat.Png };
            // edge.tif's left edge lies half a level-0 pixel inside the tile and its right edge on
            // the tile's; the Float32 rasters cover the top right: float1 a west-east ramp with no
            // stored statistics, float4 four bands of 220, 20, 120 and 60.
            var files = new[] { "rgb.tif", "palette.tif", "edge.tif", "float1.tif", "float4.tif" }.Select(TestData.Path).ToList();
            // Three threads, and null for the last argument.
            int[] last = RunCut(cut, () => cut.CreateMulFilesJaldeTix(files, 3, null));

            // The final report has total and count both 21, the whole level-3 pyramid.
            Assert.Equal(new[] { 21, 21 }, last);
            Assert.Single(TestData.Query(output, "select tile_data from tiles where zoom_level = 0"));
            var tiles = TestData.Query(output, "select zoom_level, tile_column, tile_row, tile_data from tiles where zoom_level = 2");
            Assert.Equal(16, tiles.Count);
            // Decodes the level-2 tile at (col,row) and reads pixel x on row 10.
            Func<long, long, int, Color> pixel = (col, row, x) => TestData.Decode(tiles.Single(t => (long)t[1] == col && (long)t[2] == row)[3]).GetPixel(x, 10);
            // Tiles that are all opaque are stored as JPEG, so colours are compared within 3.
            Func<Color, Color, bool> near = (a, b) => Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) <= 3;
            // The rgb.tif colour in the top-left tile.
            Assert.True(near(Color.FromArgb(200, 100, 50), pixel(0, 0, 10)));
            // The paletted raster covers the bottom right quarter with entry 5: blue.
            Assert.True(near(Color.FromArgb(0, 0, 255), pixel(3, 3, 10)));
            // The first three of float4's four band values give the colour of tile (2,0).
            Assert.True(near(Color.FromArgb(220, 20, 120), pixel(2, 0, 10)));
            // One Float32 band is stretched between its own minimum and maximum into blue.
            Assert.True(pixel(3, 0, 10).B < 100 && pixel(3, 0, 60).B > 200);
            Assert.Equal("false", TestData.Query(output, "select value from metadata where name = 'Elrozo'")[0][0]);
            Assert.Single(TestData.Query(output, "select name from sqlite_master where name = 'tiles_index'"));
        }

        [Fact]
        public void CreateMulFilesJaldeTix_TopLayer_DropsTilesOutsideAndClearsPixels()
        {
            string output = TestData.NewOutput();
            // The shapefile features are grown by 5 m and unioned into the clip layer.
            var layer = UnionVector.UnionVectorLayers(new List<LayerInfo> { new LayerInfo { LayerSourcePath = TestData.Path("shapes.shp") } }, 5);
            // 100-pixel tiles make level 0 exactly 2 m a pixel over the 200 m raster.
            var cut = new MultRaster2MBTiles() { Level = 3, TiledSize = 100, MBTilesPath = output, TopLayer = layer, ImgFormat = System.Drawing.Imaging.ImageFormat.Png };
            int[] last = RunCut(cut, () => cut.CreateMulFilesJaldeTix(Rgb(), 2, null));

            // Every tile is counted, but a tile the shapes do not touch is not stored.
            Assert.Equal(new[] { 21, 21 }, last);
            var tiles = TestData.Query(output, "select zoom_level, tile_column, tile_row, tile_data from tiles");
            Assert.True(tiles.Count < 21);
            // The level-2 tile at column 3, row 0 is absent from the stored tiles.
            Assert.DoesNotContain(tiles, t => (long)t[0] == 2 && (long)t[1] == 3 && (long)t[2] == 0);
            // Level 0 spans the raster at 2 m a pixel: inside the square feature is opaque, the
            // raster's top right corner is transparent.
            Bitmap level0 = TestData.Decode(tiles.Single(t => (long)t[0] == 0)[3]);
            // Pixel (22,78) is 44 m east and 156 m south of the top-left corner. Pixel (95,5) is
            // 190 m east and 10 m south.
            Assert.Equal(255, level0.GetPixel(22, 78).A);
            Assert.Equal(0, level0.GetPixel(95, 5).A);
        }

        [Fact]
        public void CreateMulFilesJaldeTix_SaveTypeResolution_FillsModelDatabase()
        {
            string output = TestData.NewOutput();
            // Level 2 writes levels 0 and 1. In Resolution mode each row stores its xmin, ymax and
            // resolution.
            var cut = new MultRaster2MBTiles() { Level = 2, TiledSize = 64, MBTilesPath = output, SaveType = EnumSaveType.Resolution };
            RunCut(cut, () => cut.CreateMulFilesJaldetixNoThread(Rgb(), 4));

            var rows = TestData.Query(output, "select xmin, ymax, resolution, tile_data from tiles order by resolution desc");
            // 1 + 4 tiles.
            Assert.Equal(5, rows.Count);
            // The coarsest row is level 0: top-left corner 500000,4000200 at 200/64 = 3.125 m.
            Assert.Equal(new object[] { 500000.0, 4000200.0, 200.0 / 64 }, rows[0].Take(3));
            // The finest row is a level-1 tile, still 64 pixels high.
            Assert.Equal(64, TestData.Decode(rows[4][3]).Height);
        }

        [Fact]
        public void StopCreateMulFilesJaldeTix_EndsTheCutWithoutDone()
        {
            string output = TestData.NewOutput();
            // Level 7 at 256 pixels is 1 + 4 + ... + 4^6 = 5461 tiles, so the cut cannot finish
            // before the stop.
            var cut = new MultRaster2MBTiles() { Level = 7, TiledSize = 256, MBTilesPath = output };
            bool finished = false;
            cut.CreatDown += (s, e) => finished = true;
            cut.CreateMulFilesJaldeTix(Rgb(), 2, null);
            // Stop is called right after the threaded start returns.
            cut.StopCreateMulFilesJaldeTix();
            // A second's wait gives a late CreatDown time to be raised.
            Thread.Sleep(1000);
            Assert.False(finished);
            // The count is checked against the 5461 tiles of a complete run.
            Assert.True(TestData.Query(output, "select count(*) from tiles")[0][0] is long n && n < 5461);
        }

        [Fact]
        public void CreateTilesBestResolution_StoresOneTilePerFeature()
        {
            string output = TestData.NewOutput();
            var cut = new MultRaster2MBTiles()
            {
                MBTilesPath = output,
                BestResolution = 2,
                ImgFormat = System.Drawing.Imaging.ImageFormat.Png,
                VectorPaths = new List<LayerInfo> { new LayerInfo { LayerSourcePath = TestData.Path("shapes.shp") } }
            };
            // edge.tif covers a few pixels of the tall feature's tile and none of the others.
            RunCut(cut, () => cut.CreateTilesBestResolution(new List<string> { TestData.Path("edge.tif") }, 2));

            var rows = TestData.Query(output, "select xmin, xmax, ymin, ymax, resolution, tile_data from tiles order by xmin");
            // One row for each of the three shapefile features, even those edge.tif misses.
            Assert.Equal(3, rows.Count);
            Assert.All(rows, r => Assert.Equal(2.0, r[4]));
            // The tall feature, 20 by 90 m grown by 100, gives a 220 by 290 m bound: 145 pixels.
            var tall = rows.Single(r => (double)r[1] == 500270);
            Assert.Equal(145, TestData.Decode(tall[5]).Width);
            // Nearly empty tiles keep their transparency in PNG.
            Assert.All(rows, r => Assert.Equal(0, TestData.Decode(r[5]).GetPixel(5, 5).A));
        }

        [Fact]
        public void GetResolutionAndGetBestLevelAndSize_FollowThePyramid()
        {
            // The 200 m extent over 256 pixels at level 0, halved for each of the two levels.
            Assert.Equal(200.0 / 256 / 4, MultRaster2MBTiles.GetResolution(Rgb(), 2, 256), 9);

            // 1301 m at 1 m a pixel: level 2 at 325 pixels gives 1.0008 m, nearer than 326.
            int level, size;
            // With 326 pixels the value would be 1301 / 1304 = 0.9977, 0.0023 from 1, against
            // 0.0008 for 325.
            double best = MultRaster2MBTiles.GetBestLevelAndSize(new List<string> { TestData.Path("bigimage.tif") }, out level, out size);
            Assert.Equal(new[] { 1.0, 2, 325 }, new[] { best, level, size });
        }

        [Fact]
        public void UnionVector_UnionsBuffersAndListsFeatures()
        {
            var features = UnionVector.GetVectorLayerFeatures(new List<LayerInfo> { new LayerInfo { LayerSourcePath = TestData.Path("shapes.shp") } });
            // Features come back in layer order, with their name and code fields.
            Assert.Equal(new[] { "wide", "tall", "square" }, features.Select(f => f.Name));
            Assert.Equal(new[] { "110105", "110106", "110107" }, features.Select(f => f.Code));

            // A 10 m buffer and a union merge all three features into one. Its envelope runs from
            // 500010 to 500180 on both axes.
            var layer = UnionVector.CreateLayer(features.Select(f => f.Shape.GetGeometryRef()).ToList(), 10);
            var env = new OSGeo.OGR.Envelope();
            layer.GetNextFeature().GetGeometryRef().GetEnvelope(env);
            Assert.Equal(new[] { 500010.0, 500180.0, 4000010.0, 4000180.0 }, new[] { env.MinX, env.MaxX, env.MinY, env.MaxY }.Select(v => Math.Round(v, 3)));
            // The union leaves a single feature.
            Assert.Null(layer.GetNextFeature());

            var one = UnionVector.CreateVectorLayer(features[2]);
            Assert.NotNull(one.GetNextFeature());

            // Buffered by 1 m, the layer "second" gives one tile whose bound starts at 500029.
            var tiles = UnionVector.GetTileInfosByLayer(new LayerInfo { LayerSourcePath = TestData.Path("layers.mdb"), LayerName = "second" }, 1);
            Assert.Equal(500029, Math.Round(tiles.Single().Bound.XMin, 3));
            // A feature with no geometry gives no tile.
            tiles = UnionVector.GetTileInfosByLayer(new LayerInfo { LayerSourcePath = TestData.Path("nullgeom.geojson") }, 1);
            // The feature without geometry is skipped, leaving the single tile of the other
            // feature.
            Assert.Equal(500019, Math.Round(tiles.Single().Bound.XMin, 3));
        }

        [Fact]
        public void UnionVectorLayers_JoinsNamedLayersOfOneSource()
        {
            // Two named layers from one mdb are unioned. The 0.001 m buffer rounds away, leaving
            // the layers' own extent.
            var layer = UnionVector.UnionVectorLayers(new List<LayerInfo>
            {
                new LayerInfo { LayerSourcePath = TestData.Path("layers.mdb"), LayerName = "first" },
                new LayerInfo { LayerSourcePath = TestData.Path("layers.mdb"), LayerName = "second" }
            }, 0.001);
            var env = new OSGeo.OGR.Envelope();
            layer.GetNextFeature().GetGeometryRef().GetEnvelope(env);
            Assert.Equal(new[] { 500020.0, 4000030.0, 500100.0, 4000170.0 }, new[] { env.MinX, env.MinY, env.MaxX, env.MaxY }.Select(v => Math.Round(v)));

            // A layer with no features adds nothing.
            layer = UnionVector.UnionVectorLayers(new List<LayerInfo> { new LayerInfo { LayerSourcePath = TestData.Path("shapes.shp") }, new LayerInfo { LayerSourcePath = TestData.Path("empty.geojson") } }, 10);
            layer.GetNextFeature().GetGeometryRef().GetEnvelope(env);
            Assert.Equal(new[] { 500010.0, 500180.0 }, new[] { env.MinX, env.MaxX }.Select(v => Math.Round(v, 3)));
        }

        [Fact]
        public void RasterInfo_ReadsSizeExtentAndPalette()
        {
            using (var info = RasterInfo.Create(TestData.Path("rgb.tif")))
            {
                // 200 by 200 pixels and three bands, with TransScale 1 and no colour map for a
                // non-paletted raster.
                Assert.Equal(new[] { 200, 200, 3 }, new[] { info.XSize, info.YSize, info.Bands });
                Assert.Equal(new[] { 500000.0, 4000000.0, 500200.0, 4000200.0 }, new[] { info.Extent.XMin, info.Extent.YMin, info.Extent.XMax, info.Extent.YMax });
                Assert.Equal(1.0, info.TransScale);
                Assert.Null(info.ColorMap);
            }
            using (var info = RasterInfo.Create(TestData.Path("palette.tif")))
            {
                // The palette has 256 entries. Entry 5 is opaque blue, the colour the threaded cut
                // shows for palette.tif.
                Assert.Equal(256, info.ColorMap.ColorEntityCount);
                var blue = info.ColorMap.ColorMapEntitys[5];
                Assert.Equal(new[] { 255, 0, 0, 255 }, new[] { blue.A, blue.R, blue.G, blue.B });
            }
        }

        [Fact]
        public void RasterInfo_RefusesNonSquarePixels()
        {
            // Assert.Throws needs exactly Exception, not a derived type.
            var ex = Assert.Throws<Exception>(() => RasterInfo.Create(TestData.Path("nonsquare.tif")));
            Assert.Equal("栅格对象被压缩", ex.Message);
        }

        [Fact]
        public void Test_ReturnsSecondsWithoutItsFiles()
        {
            // Test returns a count of seconds, which must not be negative.
            Assert.True(MultRaster2MBTiles.Test() >= 0);
        }

        [Fact]
        public void Envelope_IntersectionNeedsSharedArea()
        {
            var a = new Envelope { XMin = 0, XMax = 10, YMin = 0, YMax = 10 };
            var touching = new Envelope { XMin = 10, XMax = 20, YMin = 0, YMax = 10 };
            // Shared edges count for Intersects, but Intersection gives null when the shared area
            // is zero.
            Assert.True(a.Intersects(touching));
            Assert.Null(a.Intersection(touching));
            // The result is clipped to both: x 5 to 10, y 0 to 4.
            var part = a.Intersection(new Envelope { XMin = 5, XMax = 20, YMin = -5, YMax = 4 });
            Assert.Equal(new[] { 5.0, 10.0, 0.0, 4.0 }, new[] { part.XMin, part.XMax, part.YMin, part.YMax });
            // A gap of one unit between 10 and 11 means no intersection.
            Assert.False(a.Intersects(new Envelope { XMin = 11, XMax = 20, YMin = 0, YMax = 10 }));
        }
    }
}
