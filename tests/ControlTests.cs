/*
 * Tests for the cutting control and the example window. Most tests drive MainForm through Host:
 * Host queues paths for file dialogs, clicks buttons asynchronously and polls the UI thread until
 * a label, list or title changes. The last three tests call UCMultCut directly and wait on its
 * DownTime event. Results are checked by querying the written tile database with TestData. That
 * database is queried after the host or control is disposed. The helpers LoadRgb, Level2 and Task
 * share one setup: rgb.tif, 200 m square, cut to level 3, which gives 1 + 4 + 16 = 21 tiles when
 * nothing clips it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Raster2JaldeTix.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Lists rgb.tif, sets level and tile size with two threads and PNG, and the output.
        /// </summary>
        static void LoadRgb(Host host, string output, int level, int size)
        {
            // All three setters run in one call on the UI thread, so they are all done before the
            // test's next click is posted.
            host.Ui(() =>
            {
                host.Cut.SetRasterFiles(new List<string> { TestData.Path("rgb.tif") });
                // The second argument is the thread count, fixed at 2 for every caller.
                host.Cut.SetParams(level, 2, size, "png");
                host.Cut.SetSaveFilePath(output);
            });
        }

        [Fact]
        public void AddRasters_FillsParametersAndEditsTheList()
        {
            using (var host = new Host())
            {
                // The path must be queued before the click. Host's timer answers the dialog that
                // the click opens with the next queued path.
                host.Files.Enqueue(TestData.Path("bigimage.tif"));
                host.Click("btnAdd");
                // Adding a raster fills in the parameters, so the test waits for the level first
                // and then reads the rest. For bigimage.tif that is level 2, size 325 and 1.00,
                // the same best fit that EngineTests gets from GetBestLevelAndSize.
                host.WaitFor(() => host.Find<TextBox>("txtLevel").Text == "2");
                Assert.Equal("bigima", host.Ui(() => host.Form.Text));
                Assert.Equal(new[] { "325", "1.00" }, host.Ui(() => new[] { host.Find<TextBox>("txtPicSize").Text, host.Find<Label>("txtResolution").Text }));

                host.Files.Enqueue(TestData.Path("rgb.tif"));
                host.Click("btnAdd");
                host.WaitFor(() => host.Find<ListBox>("listBoxFileList").Items.Count == 2);
                // Selecting rgb.tif at index 1 lets Up move it to index 0 and Down move it back.
                // Delete then removes rgb.tif, which shows that the selection follows the moved
                // item.
                host.Ui(() => host.Find<ListBox>("listBoxFileList").SelectedIndex = 1);
                host.Click("btnUp");
                host.WaitFor(() => host.Items("listBoxFileList")[0].EndsWith("rgb.tif"));
                host.Click("btnDown");
                host.WaitFor(() => host.Items("listBoxFileList")[1].EndsWith("rgb.tif"));
                host.Click("btnDelete");
                host.WaitFor(() => host.Items("listBoxFileList").Length == 1);
                Assert.EndsWith("bigimage.tif", host.Items("listBoxFileList")[0]);
            }
        }

        [Fact]
        public void GetResolution_ShowsTheResolutionOfLevelAndSize()
        {
            using (var host = new Host())
            {
                host.Ui(() =>
                {
                    host.Cut.SetRasterFiles(new List<string> { TestData.Path("rgb.tif") });
                    host.Cut.SetParams(2, 1, 256, "png");
                });
                // The label rounds to two decimals: 200 m over 256 pixels is 0.78 m at level 0,
                // and halving it twice for level 2 gives 0.195, shown as "0.20".
                host.Click("btnGetResolution");
                host.WaitFor(() => host.Find<Label>("txtResolution").Text == "0.20");
            }
        }

        [Fact]
        public void Browser_SetsTheSavePath()
        {
            string output = TestData.NewOutput();
            using (var host = new Host())
            {
                // The queued path answers the save dialog that btnBrowser opens.
                host.Files.Enqueue(output);
                host.Click("btnBrowser");
                host.WaitFor(() => host.Find<TextBox>("txtSaveFilePath").Text == output);
                // A later SetSaveFilePath call is expected to leave the text box showing the
                // browsed path.
                host.Ui(() => host.Cut.SetSaveFilePath("other.txt"));
                Assert.Equal(output, host.Ui(() => host.Find<TextBox>("txtSaveFilePath").Text));
            }
        }

        [Fact]
        public void StartCut_WritesTheTilesAndReportsTheTime()
        {
            string output = TestData.NewOutput();
            using (var host = new Host())
            {
                // A click with no save path, then one with a listed file that is no raster, fails
                // with a message and leaves the inputs usable for the next click.
                host.Ui(() => { host.Cut.SetParams(3, 2, 64, "png"); host.Find<ListBox>("listBoxFileList").Items.Add(TestData.Path("shapes.dbf")); });
                // First failing click: no save path is set yet. The listed file is the dbf that
                // was added straight into the list box.
                host.Click("btnOk");
                host.WaitFor(() => host.Messages.Count == 1);
                host.Ui(() => host.Cut.SetSaveFilePath(output));
                host.Click("btnOk");
                // Second failing click: the save path is now set, but the listed file is no
                // raster. The test allows 10 s for this failure.
                host.WaitFor(() => host.Messages.Count == 2, 10000);
                // LoadRgb replaces the raster list with rgb.tif, so the third click succeeds and
                // writes level 3.
                LoadRgb(host, output, 3, 64);
                host.Click("btnOk");
                host.WaitFor(() => host.Find<Label>("lbTips").Text.StartsWith("耗时"), 10000);
                // The two failures give the first two titles. A third box comes with the
                // successful run.
                Assert.Equal(new[] { "参数设置异常", "提示", "系统提示：" }, host.Messages);
                // The window title reports the elapsed time and ends in "s".
                Assert.EndsWith("s", host.Ui(() => host.Form.Text));
                Assert.False(host.Ui(() => host.Cut.IsProcessing));
            }
            // Level 3 means levels 0 to 2: 1 + 4 + 16 = 21 tiles.
            Assert.Equal(21L, TestData.Query(output, "select count(*) from tiles")[0][0]);
        }

        [Fact]
        public void Closing_DuringACut_AsksFirst()
        {
            string output = TestData.NewOutput();
            using (var host = new Host())
            {
                // Level 8 at 256 pixels is large enough that the cut is still running when the
                // form is closed.
                LoadRgb(host, output, 8, 256);
                host.Click("btnOk");
                host.WaitFor(() => host.Cut.IsProcessing);

                // Answering No cancels the close, so the form stays visible. Answering Yes lets it
                // close and be disposed. Each attempt shows one confirmation box.
                host.MessageAnswer = "No";
                host.Ui(() => host.Form.Close());
                Assert.True(host.Ui(() => host.Form.Visible));
                host.MessageAnswer = "Yes";
                host.Ui(() => host.Form.Close());
                Assert.True(host.Ui(() => host.Form.IsDisposed));
                Assert.Equal(new[] { "提示", "提示" }, host.Messages);
            }
        }

        /// <summary>
        /// Level-2 tiles (50 m) present in a cut of rgb.tif clipped at 5 m around the given
        /// features: wide touches column 0 row 0, square column 0 row 3, tall column 3 row 2.
        /// </summary>
        static Func<long, long, bool> Level2(string output)
        {
            // All level-2 coordinates are read once. SQLite integers come back as long, so the
            // predicate compares longs.
            var tiles = TestData.Query(output, "select tile_column, tile_row from tiles where zoom_level = 2");
            return (col, row) => tiles.Any(t => (long)t[0] == col && (long)t[1] == row);
        }

        /// <summary>
        /// A level-3, 64-pixel, two-thread task on rgb.tif with a 5 m buffer. Unclipped, it writes
        /// 21 tiles.
        /// </summary>
        static TaskDescribeEntity Task(string output, params LayerInfo[] layers)
        {
            return new TaskDescribeEntity
            {
                TaskPath = output,
                RasterPaths = new List<string> { TestData.Path("rgb.tif") },
                LayerInfos = layers.ToList(),
                Level = 3,
                TileSize = 64,
                ThreadNum = 2,
                TileType = "0",
                Distance = 5
            };
        }

        [Fact]
        public void VectorList_ShapefileAndMdbLayers_ClipTheCut()
        {
            string output = TestData.NewOutput(), whole = TestData.NewOutput();
            string shp = TestData.Path("shapes.shp"), mdb = TestData.Path("layers.mdb");
            using (var host = new Host())
            {
                LoadRgb(host, output, 3, 64);
                // The buffer in metres that the listed vector layers are grown by before clipping.
                host.Ui(() => host.Find<TextBox>("txtBuffer").Text = "5");
                host.Files.Enqueue(shp);
                // A shapefile adds one entry to the list.
                host.Click("btnAddVector");
                host.WaitFor(() => host.Find<ListBox>("listBoxVector").Items.Count == 1);
                host.Files.Enqueue(mdb);
                // The mdb holds two layers. Host checks both in FrmSelectLayer, so two entries
                // named path/layer are added.
                host.Click("btnAddVector");
                host.WaitFor(() => host.Find<ListBox>("listBoxVector").Items.Count == 3);
                Assert.Equal(new[] { shp, mdb + "/first", mdb + "/second" }, host.Items("listBoxVector"));
                // Deleting index 0 removes the shapefile and leaves only the two mdb layers to
                // clip the cut.
                host.Ui(() => host.Find<ListBox>("listBoxVector").SelectedIndex = 0);
                host.Click("btnDelVector");
                host.WaitFor(() => host.Find<ListBox>("listBoxVector").Items.Count == 2);

                host.Click("btnOk");
                host.WaitFor(() => host.Find<Label>("lbTips").Text.StartsWith("耗时"));

                // Two deletes with one selection empty the list, because the selection moves on to
                // the remaining item.
                host.Ui(() => host.Find<ListBox>("listBoxVector").SelectedIndex = 0);
                host.Click("btnDelVector");
                host.Click("btnDelVector");
                host.WaitFor(() => host.Find<ListBox>("listBoxVector").Items.Count == 0);
                // A new output path, so the unclipped cut does not write into the clipped
                // database.
                host.Ui(() => host.Cut.SetSaveFilePath(whole));
                host.Click("btnOk");
                host.WaitFor(() => host.Find<Label>("lbTips").Text.StartsWith("耗时"));
            }
            Assert.Equal(21L, TestData.Query(whole, "select count(*) from tiles")[0][0]);
            // The clip by the two mdb layers keeps the tiles at (0,0) and (0,3) and drops (3,2).
            var present = Level2(output);
            Assert.True(present(0, 0) && present(0, 3));
            Assert.False(present(3, 2));
            // Level 0 is 64 pixels over 200 m, 3.125 m a pixel. Pixel (60,50) lies about 188 m
            // east and 156 m south of the top-left corner, outside the clip, so it is transparent.
            var level0 = TestData.Decode(TestData.Query(output, "select tile_data from tiles where zoom_level = 0")[0][0]);
            Assert.Equal(0, level0.GetPixel(60, 50).A);
        }

        [Fact]
        public void SetParams_TaskParams_GivesTheTaskBack()
        {
            var shp = new LayerInfo { LayerSourcePath = TestData.Path("shapes.shp") };
            var mdb = new LayerInfo { LayerSourcePath = TestData.Path("layers.mdb"), LayerName = "second" };
            var task = Task(TestData.NewOutput(), shp, mdb);
            using (var cut = new UCMultCut())
            {
                // A round trip: TaskParams reads back what SetParams(task) set.
                cut.SetParams(task);
                var back = cut.TaskParams;
                Assert.Equal(task.RasterPaths, back.RasterPaths);
                Assert.Equal(new[] { shp.ToString(), mdb.ToString() }, back.LayerInfos.Select(l => l.ToString()));
                // The shapefile layer was given no LayerName and gets none back.
                Assert.Null(back.LayerInfos[0].LayerName);
                // Boxed values are compared with Equals, so Distance must come back as the double
                // 5.0.
                Assert.Equal(new object[] { 3, 64, 2, "0", 5.0 }, new object[] { back.Level, back.TileSize, back.ThreadNum, back.TileType, back.Distance });

                // After clearing, RasterPaths is null, and SetLayerInfos alone sets the layers,
                // keeping the mdb layer name.
                cut.ClearTaskParams();
                Assert.Null(cut.TaskParams.RasterPaths);
                cut.SetLayerInfos(new List<LayerInfo> { mdb });
                Assert.Equal("second", cut.TaskParams.LayerInfos.Single().LayerName);
            }
        }

        [Fact]
        public void CutRasterMul_ClipsByTheTaskLayersAndRaisesDownTime()
        {
            string output = TestData.NewOutput();
            var done = new System.Threading.ManualResetEventSlim();
            using (var cut = new UCMultCut())
            {
                // CutRasterMul returns before the cut ends. DownTime signals the end.
                cut.DownTime += (time, seconds) => done.Set();
                // Only the mdb layer "first" clips this run. Of the three level-2 tiles checked,
                // it keeps only (0,0).
                cut.CutRasterMul(Task(output, new LayerInfo { LayerSourcePath = TestData.Path("layers.mdb"), LayerName = "first" }));
                Assert.True(done.Wait(60000));
            }
            var present = Level2(output);
            Assert.True(present(0, 0));
            Assert.False(present(0, 3) || present(3, 2));
        }

        [Fact]
        public void CutRasterToJaldetix_KeepsTheTilesThatTouchTheGeometries()
        {
            // Feature index 2 is "square", following the order wide, tall, square that EngineTests
            // asserts.
            var square = UnionVector.GetVectorLayerFeatures(new List<LayerInfo> { new LayerInfo { LayerSourcePath = TestData.Path("shapes.shp") } })[2];
            string clipped = TestData.NewOutput(), plain = TestData.NewOutput();
            var done = new System.Threading.ManualResetEventSlim();
            using (var cut = new UCMultCut())
            {
                cut.DownTime += (time, seconds) => done.Set();
                // The first pass clips to the square into the clipped output. The second passes
                // null and writes the plain output.
                foreach (var geometries in new[] { new List<OSGeo.OGR.Geometry> { square.Shape.GetGeometryRef() }, null })
                {
                    // Reset before each run so that each wait ends only on that run's DownTime.
                    done.Reset();
                    cut.CutRasterToJaldetix(geometries, Task(geometries == null ? plain : clipped));
                    Assert.True(done.Wait(60000));
                }
            }
            // Level 0, level 1's top left and the four level-2 tiles around the square.
            Assert.Equal(6L, TestData.Query(clipped, "select count(*) from tiles")[0][0]);
            // Column 1, row 3 is one of the four level-2 tiles around the square.
            Assert.True(Level2(clipped)(1, 3));
            // Null geometries mean no clipping: all 21 tiles.
            Assert.Equal(21L, TestData.Query(plain, "select count(*) from tiles")[0][0]);
        }
    }
}
