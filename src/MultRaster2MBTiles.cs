/*
 * Builds tile pyramids from one or more GDAL rasters and stores them in a SQLite tile file that
 * starts as a copy of an embedded template. Each entry point loads the files into Rasters,
 * skipping any that fail or return null. It then takes the union of their extents, pads it to a
 * square and lists a quadtree of tiles over it. The overload with only a file list renders every
 * tile itself through CreateJaldeTix and inserts it inside one transaction. The other entry points
 * split the tile list into contiguous chunks for ReadRaster workers and give a connection to
 * WriteDatabase, passing its Report and Done events on to this class's own events. When TopLayer
 * is set, the vector layer is first burned into a temporary mask raster that the workers receive
 * as TopRasterInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using OSGeo.GDAL;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data;
using OSGeo.OGR;

namespace Raster2JaldeTix
{
    /// <summary>
    /// Instance state is kept across calls: Rasters is only ever added to, so a second run on the
    /// same object tiles the union of every raster loaded so far. readRasterList, pWriteDatabase
    /// and the mask fields are shared by the entry points, the Done handlers and
    /// StopCreateMulFilesJaldeTix.
    /// </summary>
    public class MultRaster2MBTiles
    {
        /// <summary>
        /// 新的影像gdal
        /// </summary>
        List<RasterInfo> Rasters  =new List<RasterInfo>();
        /// <summary>
        /// Mask dataset produced by CreateLayer when TopLayer is set; it stays null otherwise.
        /// topRaster wraps it as a RasterInfo so it can be handed to the workers.
        /// </summary>
        Dataset topRasterDs = null;
        RasterInfo topRaster = null;
        public event CompareTileInfo CompareIntersect=null;
        ///<summary>
        ///构造函数
        ///</summary>
        public MultRaster2MBTiles()
        {
            // JPEG is the default, but ImgFormat is only written to the metadata and passed to
            // ReadRaster. CreateJaldeTix picks its encoder from how much of the tile is covered.
            this.ImgFormat = ImageFormat.Jpeg;
        }

        static MultRaster2MBTiles()
        {
            // GDAL drivers are registered once per process, before any instance opens a dataset
            // through RasterInfo.Create.
            Gdal.AllRegister();
        }

        /// <summary>
        /// 获取对应图像格式的编码器
        /// </summary>
        /// <param name="format">图像格式</param>
        /// <returns>编码器</returns>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Scans the installed codecs and returns the first one whose FormatID equals the
            // format's Guid. Returns null when no codec matches.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// 瓦片图片格式
        /// </summary>
        public ImageFormat ImgFormat { get; set; }
        /// <summary>
        /// 切片的层数
        /// </summary>
        public int Level { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// 保存方式
        /// </summary>
        public EnumSaveType SaveType { get; set; }
        /// <summary>
        /// 切片大小
        /// </summary>
        public int TiledSize { get; set; }
        /// <summary>
        /// 最佳分辨率
        /// </summary>
        public double BestResolution { get; set; }
        /// <summary>
        /// MBTiles路径
        /// </summary>
        public string MBTilesPath { get; set; }
        /// <summary>
        /// When this is non-empty, CreateDataBase writes it as the Projection metadata instead of
        /// the first raster's projection.
        /// </summary>
        public string Projection { get; set; }
        /// <summary>
        /// rasterExtent is the plain union of the raster extents and is stored as Bounds. maxExtent
        /// is that union padded to a square; it defines the tile grid and is stored as Origin.
        /// </summary>
        private Envelope rasterExtent;
        private Envelope maxExtent = null;
        /// <summary>
        /// Holds every worker started by the threaded entry points so that
        /// StopCreateMulFilesJaldeTix can stop them all.
        /// </summary>
        List<ReadRaster> readRasterList = new List<ReadRaster>();
        WriteDatabase pWriteDatabase = null;

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Releases the mask raster and the Datasets in Rasters.
            if (topRasterDs != null) topRasterDs.Dispose();
            // topRasterDs has already been disposed by the line above; topRaster wraps that same
            // mask dataset.
            if (topRaster != null) topRaster.Dispose();
            foreach (var item in Rasters) item.Dispose();
        }

        /// <summary>
        /// 获取所有层瓦片纲要
        /// </summary>
        /// <param name="extent">影像范围</param>
        /// <param name="envelopeCut">裁切范围</param>
        /// <returns>集合</returns>
        private List<TileInfo> GetAllTiles(Envelope extent,Envelope envelopeCut=null)
        {
            // Level i splits the square extent into 2^i by 2^i cells, each extent.Width / 2^i
            // wide, starting from the top-left corner. Levels run from 0 to Level - 1, so Level 0
            // or less yields an empty list. Width is used for both axes, which is why callers pass
            // the squared maxExtent. For example, a width of 1024 at level 2 gives a 4x4 grid of
            // 256-unit cells. Without a cut there are (4^Level - 1) / 3 tiles in total.
            List<TileInfo> tiles = new List<TileInfo>();
            double xMin = extent.XMin;  double yMax = extent.YMax;
            //依次获取每一层的瓦片下标
            for (int i = 0; i < this.Level; i++)
            {
                int divideCount = (int)Math.Pow(2, i);
                double cellSize = extent.Width / divideCount;
                for (int x = 0; x < divideCount; x++)
                {
                    for (int y = 0; y < divideCount; y++)
                    {
                        double xLeft = xMin + (x * cellSize);
                        // y counts rows downward from YMax, so row 0 is the top row of each level.
                        double yTop = yMax - (y * cellSize);
                        Envelope env = new Envelope()
                        {
                            XMin = xLeft,
                            YMin = yTop - cellSize,
                            XMax = xLeft + cellSize,
                            YMax = yTop
                        };
                        // When a cut envelope is given, only cells that intersect it are kept; the
                        // rest of the grid is dropped before any reading happens.
                        if (envelopeCut != null && !env.Intersects(envelopeCut)) continue;
                        tiles.Add(new TileInfo(env, i, y, x));
                    }
                }
            }
            return tiles;
        }

        bool isComplete = false;
        /// <summary>
        /// 图层
        /// </summary>
        public Layer TopLayer { get; set; }
        /// <summary>
        /// 获取新影像像素点
        /// </summary>
        /// <param name="tile">瓦片纲要</param>
        private void CreateJaldeTix(TileInfo tile)
        {
            // The pixel buffer is BGRA, four bytes per pixel. Colour starts as white and alpha as
            // 0, so pixels that no raster writes stay transparent in PNG output.
            byte[] pixels = new byte[TiledSize * TiledSize * 4];
            for (int i = 0; i < TiledSize * TiledSize; i++)
            {       //背景色涂成白色  
                pixels[i*4] = 255;
                pixels[i*4 + 1] = 255;
                pixels[i*4 + 2] = 255;
            }
            // Map units per tile pixel. For example, a 256-unit tile at TiledSize 512 gives 0.5.
            double resolution = tile.Bound.Width / TiledSize;
            int count = 0;
            // Rasters are drawn in list order, so where several cover the same pixel with
            // non-black values, the later raster wins.
            foreach (var item in Rasters)
            {
                // A null intersection means this raster does not touch the tile and is skipped.
                var intersectEnv = tile.Bound.Intersection(item.Extent);
                if (intersectEnv == null) continue;
                // readOffset is the source window in raster pixels, clamped to the raster size.
                // writeOffset is the target window in tile pixels. GDAL resamples the source
                // window to writeOffset's width and height during the read.
                var readOffset = Envelope2Rect(item, intersectEnv);
                var writeOffset = Envelope2Rect(tile.Bound, intersectEnv, resolution);

                // Rasters with three or more bands are read as RGB from bands 1 to 3. One-band and
                // two-band rasters use only band 1, as grey.
                if (item.Bands > 2)
                {
                    byte[] buffer = new byte[writeOffset.Width * writeOffset.Height * 3];
                    // With zero pixel, line and band spacing, GDAL fills the buffer band by band.
                    // Red occupies the first W*H bytes, green the next W*H and blue the last W*H,
                    // which is why the indexes below add multiples of W*H.
                    var err = item.Dataset.ReadRaster(readOffset.X, readOffset.Y, readOffset.Width, readOffset.Height, buffer, writeOffset.Width, writeOffset.Height, 3, new int[] { 1, 2, 3 }, 0, 0, 0);
                    if (err != CPLErr.CE_None)
                    {
                        throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                    }
                    for (int x = 0; x < writeOffset.Width; x++)
                    {
                        for (int y = 0; y < writeOffset.Height; y++)
                        {
                            try
                            {
                                int bufferIndex = x + y * writeOffset.Width;
                                byte r = buffer[bufferIndex];
                                byte g = buffer[bufferIndex + writeOffset.Width * writeOffset.Height];
                                byte b = buffer[bufferIndex + writeOffset.Width * writeOffset.Height * 2];
                                // Pure black (0,0,0) is treated as no data and skipped, so the
                                // background or an earlier raster's pixel stays visible there.
                                if (r == 0 && g == 0 && b == 0) continue;
                                //新像素点的坐标
                                int pixelIndex = writeOffset.X + x + (writeOffset.Y + y) * TiledSize;
                                //应用到新图像
                                pixels[pixelIndex * 4] = b;
                                pixels[pixelIndex * 4 + 1] = g;
                                pixels[pixelIndex * 4 + 2] = r;
                                // count is incremented only the first time a pixel gets alpha 255.
                                // A pixel covered by several rasters therefore counts once.
                                if (pixels[pixelIndex * 4 + 3] == 0) count++;
                                pixels[pixelIndex * 4 + 3] = 255;
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                    }
                }
                else
                {
                    byte[] buffer = new byte[writeOffset.Width * writeOffset.Height];
                    // Single-band read of band 1, resampled into the same target window size. The
                    // value is copied to B, G and R to make grey.
                    var err = item.Dataset.GetRasterBand(1).ReadRaster(readOffset.X, readOffset.Y, readOffset.Width, readOffset.Height, buffer, writeOffset.Width, writeOffset.Height, 0, 0);
                    if (err != CPLErr.CE_None)
                    {
                        throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                    }
                    for (int x = 0; x < writeOffset.Width; x++)
                    {
                        for (int y = 0; y < writeOffset.Height; y++)
                        {
                            try
                            {
                                int bufferIndex = x + y * writeOffset.Width;
                                byte r = buffer[bufferIndex];
                                // A zero value counts as no data here, just as pure black does in
                                // the RGB branch.
                                if (r == 0) continue;
                                //新像素点的坐标
                                int pixelIndex = writeOffset.X + x + (writeOffset.Y + y) * TiledSize;
                                //应用到新图像
                                pixels[pixelIndex * 4] = r;
                                pixels[pixelIndex * 4 + 1] = r;
                                pixels[pixelIndex * 4 + 2] = r;
                                if (pixels[pixelIndex * 4 + 3] == 0) count++;
                                pixels[pixelIndex * 4 + 3] = 255;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

            }
            // If no pixel was drawn, the method returns without setting Data, and the caller skips
            // tiles whose Data is null.
            if (count == 0) return;
            //生成瓦片
            using (MemoryStream ms = new MemoryStream())
            {
                // In memory, Format32bppArgb stores bytes in B, G, R, A order, which matches the
                // buffer layout. Its stride is Width*4 with no padding, so one flat copy fills the
                // whole bitmap.
                Bitmap bitmap = new Bitmap(TiledSize, TiledSize, PixelFormat.Format32bppArgb);
                try
                {
                    var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    try
                    {
                        System.Runtime.InteropServices.Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                    }
                    finally
                    {
                        bitmap.UnlockBits(data);
                    }
                    // count is the number of pixels drawn, each once however many rasters cover it.
                    // When more than TiledSize*(TiledSize-1) are drawn the tile is saved as JPEG,
                    // since almost no transparency would be lost; otherwise it is saved as PNG. The
                    // chosen encoder does not depend on ImgFormat.
                    if (count > TiledSize * (TiledSize - 1))
                        bitmap.Save(ms, ImageFormat.Jpeg);
                    else
                    {
                        bitmap.Save(ms, ImageFormat.Png);
                        // Logs how many pixels were left transparent in a tile saved as PNG.
                        Console.WriteLine("PNG:" + (pixels.Length / 4 - count));
                    }

                }
                finally
                {
                    bitmap.Dispose();
                }
                // The encoded image bytes become the tile payload that the caller inserts.
                tile.Data = ms.ToArray();
            }
        }




        /// <summary>
        /// 地理范围转换为影像位置
        /// </summary>
        /// <param name="rasterInfo">影像信息</param>
        /// <param name="extent">地理范围</param>
        /// <returns>影像矩形</returns>
        public static Rectangle Envelope2Rect(RasterInfo rasterInfo, Envelope extent)
        {
            // Converts using the raster's own extent and its TransScale as pixel size, then
            // shortens the window wherever it runs past XSize or YSize. Only the right and bottom
            // edges are trimmed. For example, with XSize 1000 and a window at X 990 of width 12,
            // Right is 1002 and the width drops to 10.
            Rectangle rect= Envelope2Rect(rasterInfo.Extent, extent, rasterInfo.TransScale);
            if (rect.Right > rasterInfo.XSize)
            {
                rect.Width -= rect.Right - rasterInfo.XSize;
            }
            if (rect.Bottom > rasterInfo.YSize)
            {
                rect.Height -= rect.Bottom - rasterInfo.YSize;
            }
            return rect;
        }

        /// <summary>
        /// 地理范围转换为影像位置
        /// </summary>
        /// <param name="baseExtent">影像范围</param>
        /// <param name="extent">地理范围</param>
        /// <param name="resolution">影像分别率</param>
        /// <returns>影像矩形</returns>
        public static Rectangle Envelope2Rect(Envelope baseExtent, Envelope extent, double resolution)
        {
            //x 是从左向右的偏移，y 是从上向下的偏移
            int x = (int)((extent.XMin - baseExtent.XMin) / resolution + 0.5);
            // y is measured downward from the base's top edge. For example, with base YMax 100,
            // extent YMax 95 and resolution 2, y = (int)(2.5 + 0.5) = 3.
            int y = (int)((baseExtent.YMax - extent.YMax) / resolution + 0.5);
            //四舍五入计算影像矩形的宽高
            // Each edge is rounded to the nearest pixel, so windows touching the same edge line up
            // and a window inside the base stays inside it; e.g. 10.4 px becomes 10 and 10.5 becomes
            // 11.
            int width = (int)((extent.XMax - baseExtent.XMin) / resolution + 0.5) - x;
            // Height is rounded the same way as width, from the bottom edge rounded down the image
            // minus the rounded top.
            int height = (int)((baseExtent.YMax - extent.YMin) / resolution + 0.5) - y;
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// 获取影像的地理范围
        /// </summary>
        /// <returns></returns>
        private Envelope GetExtent()
        {
            return GetExtent(Rasters);
        }

        private static Envelope GetExtent(List<RasterInfo> rasters)
        {
            // Needs at least one raster; an empty list throws an index-out-of-range exception
            // here.
            Envelope preBox = rasters[0].Extent;
            for (int i = 1; i < rasters.Count; i++)
            {
                preBox = preBox.Union(rasters[i].Extent);
            }
            return preBox;
        }

        /// <summary>
        /// 把一个矩形转换成为正方形
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private static Envelope GetExtentZ(Envelope e)
        {
            // Works on a copy so the caller's envelope is not changed. The shorter side is grown
            // equally on both ends until it matches the longer one. For example, a 100 by 60 box
            // gives dTemp 20, so YMax rises by 20 and YMin falls by 20. A taller box makes dTemp
            // negative, so subtracting it widens the X range instead.
            Envelope env = new Envelope() { XMax = e.XMax, XMin = e.XMin, YMax = e.YMax, YMin = e.YMin };
            double dTemp = (env.Width - env.Height) / 2;
            if (dTemp > 0)
            {
                env.YMax += dTemp;
                env.YMin -= dTemp;
            }

            else
            {
                env.XMax -= dTemp;
                env.XMin += dTemp;
            }

            return env;
        }

        /// <summary>
        /// 写入元数据的参数
        /// </summary>
        /// <param name="command">操作对象</param>
        /// <param name="name">名称</param>
        /// <param name="value">值</param>
        private static void SetMetadata(SQLiteCommand command, string name, string value)
        {
            // Only prepares the insert; each caller must run ExecuteNonQuery after every call.
            command.CommandText = "insert into metadata values(@name,@value)";
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@name", name);
            command.Parameters.AddWithValue("@value", value);
        }

        /// <summary>
        /// 创建影像瓦片集
        /// </summary>
        /// <param name="files">影像路径集合</param>
        public void CreateMulFilesJaldeTix(List<string> files)
        {
            // Single-threaded path that renders and writes every tile in this call. Files that
            // throw or yield null are skipped silently.
            foreach (string str in files)
            {
                try
                {
                    RasterInfo info = RasterInfo.Create(str);
                    if (info != null) Rasters.Add(info);
                }
                catch
                {
                }
            }

            // The extent must be computed after loading, from whatever rasters actually opened.
            rasterExtent = GetExtent();
            maxExtent = GetExtentZ(rasterExtent);
            List<TileInfo> tileInfos = GetAllTiles(maxExtent);

            #region 创建MBTiles数据库Jaldetix文件
            string sqliteConn = "Data Source=" + MBTilesPath;
            // Any existing output is replaced by a fresh copy of the Template resource. The
            // inserts below rely on the tiles and metadata tables already being in that template.
            if (File.Exists(MBTilesPath))
            {
                File.Delete(MBTilesPath);
            }

            //创建新文件
            File.WriteAllBytes(MBTilesPath, Properties.Resources.Template);
            #endregion


            //实例化数据库连接对象
            using (SQLiteConnection conn = new SQLiteConnection(sqliteConn))

            {//开启MBTiles数据库连接
                conn.Open();
                try
                {
                    //打开事务处理sql操作
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {   //实例化操作对象
                        SQLiteCommand command = new SQLiteCommand(conn);
                        // One prepared command is reused for every tile; only the four parameter
                        // values change between inserts.
                        command.CommandText = "insert into tiles (zoom_level,tile_column,tile_row,tile_data) values(@zoom_level,@tile_column,@tile_row,@tile_data)";
                        command.Parameters.Add(new SQLiteParameter("@zoom_level", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter("@tile_column", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter("@tile_row", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter("@tile_data", DbType.Binary));


                        //依次创建各层瓦片
                        foreach (TileInfo item in tileInfos)
                        {
                            //创建当前层的瓦片数据
                            try
                            {
                                // An exception while rendering or inserting a tile is caught
                                // below, so that tile is left out and the loop goes on.
                                CreateJaldeTix(item);

                                if (item.Data == null) continue;
                                //写入到数据库
                                command.Parameters[0].Value = item.Level;
                                command.Parameters[1].Value = item.Column;
                                command.Parameters[2].Value = item.Row;
                                command.Parameters[3].Value = item.Data;
                                command.ExecuteNonQuery();
                                // Releases the encoded bytes once they are inserted, so the whole
                                // pyramid is not held in memory.
                                item.Data = null;
                            }
                            catch
                            {
                            }
                        }
                        // The index is built after all inserts, inside the same transaction.
                        command.CommandText = "CREATE INDEX tiles_index ON tiles (zoom_level,tile_column,tile_row);";
                        command.ExecuteNonQuery();
                        //写入元数据
                        SetMetadata(command, "Size", EnCode(TiledSize));
                        command.ExecuteNonQuery();
                        SetMetadata(command, "Format", EnCode(ImgFormat.ToString()));
                        command.ExecuteNonQuery();
                        // Takes the projection from the first loaded raster; the Projection
                        // property is not used on this path.
                        SetMetadata(command, "Projection", EnCode(Rasters[0].Dataset.GetProjection()));
                        command.ExecuteNonQuery();
                        SetMetadata(command, "Bounds", EnCode(string.Format("{0},{1},{2},{3}", rasterExtent.XMin, rasterExtent.YMin, rasterExtent.XMax, rasterExtent.YMax)));
                        command.ExecuteNonQuery();
                        SetMetadata(command, "Origin", EnCode(string.Format("{0},{1}", maxExtent.XMin, maxExtent.YMax)));
                        command.ExecuteNonQuery();

                        // Resolution of level 0, where one tile spans the whole squared extent.
                        double resolution = maxExtent.Width / TiledSize;
                        SetMetadata(command, "Resolution", EnCode(resolution));
                        command.ExecuteNonQuery();
                        // Scale is the resolution multiplied by a fixed factor.
                        double scale = resolution * 3779.527559055118;
                        SetMetadata(command, "Scale", EnCode(scale));
                        command.ExecuteNonQuery();
                        SetMetadata(command, "Level", EnCode(Level));
                        command.ExecuteNonQuery();
                        // This path writes true; CreateDataBase writes false.
                        SetMetadata(command, "Elrozo", "true");
                        command.ExecuteNonQuery();
                        //结束定义被对象
                        command.Dispose();
                        //提交事务
                        transaction.Commit();
                        //释放对象
                        transaction.Dispose();
                    }
                }
                catch (Exception)
                {
                    // If an exception escapes, the transaction is disposed without Commit, so
                    // SQLite rolls back. The finally block always closes the connection.
                    throw;
                }
                finally
                {
                    //关闭连接
                    conn.Close();
                    //gc释放内存
                    GC.Collect();
                }
            }
        }

        #region  DEMO 示例程序
        /// <summary>
        /// 编码
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>编码后的文本</returns>
        private string EnCode(object value)
        {
            // Null becomes an empty string; anything else uses ToString, so numbers are formatted
            // in the current culture.
            if (value == null) return "";
            string v = value.ToString();
            return v;
        }

        

        /// <summary>
        /// 生成影像瓦片集
        /// </summary>
        /// <param name="files">影像文件集合</param>
        /// <param name="threadnumber">线程数量</param>
        public void CreateMulFilesJaldeTix(List<string> files, int threadnumber,Envelope envelopeCut=null)
        {
            // Threaded path. The optional envelopeCut limits the tile list to cells that intersect
            // it.
            foreach (string file in files)
            {
                try
                {
                    RasterInfo info = RasterInfo.Create(file);
                    if (info != null) Rasters.Add(info);
                }
                catch (Exception)
                {
                }
            }
            // The mask is built before the extent is computed, from the rasters loaded above.
            if (TopLayer!=null) CreateLayer();
            rasterExtent = GetExtent();
            maxExtent = GetExtentZ(rasterExtent);
                
            List<TileInfo> allTileInfos = GetAllTiles(maxExtent, envelopeCut);

            int index = 0;
            // Tiles are split into contiguous chunks of Count / threadnumber, and the last chunk
            // also takes the remainder. For example, 10 tiles over 3 workers gives 3, 3 and 4. A
            // threadnumber of 0 throws DivideByZeroException.
            int count = allTileInfos.Count / threadnumber;
            //打开超大插值文件
            if (topRasterDs != null) topRaster = RasterInfo.Create(topRasterDs);
            for (int i = 0; i < threadnumber; i++)
            {
                if (i == threadnumber - 1)
                {
                    count += allTileInfos.Count % threadnumber;
                }
                List<TileInfo> infos = allTileInfos.GetRange(index, count);
                index += count;
                //多线程读取瓦片信息
                ReadRaster rasterFile = new ReadRaster(files) { ImgFormat = this.ImgFormat, TiledSize = this.TiledSize, TileInfos = infos, TopRasterInfo = topRaster };
                // Each worker gets its own copy of the file list paths and its own chunk of tiles.
                rasterFile.Dowork();
                readRasterList.Add(rasterFile);
            }
            SQLiteConnection conn = null;
            // Any other SaveType leaves conn null, and neither writer method below runs.
            if (SaveType == EnumSaveType.Level) conn = CreateDataBase();
            else if (SaveType == EnumSaveType.Resolution) conn = CreateBestDataBase();
            pWriteDatabase = new WriteDatabase() { Conn = conn, TileCount = allTileInfos.Count };
            // On completion the mask and layer are released first, and then CreatDown is raised.
            pWriteDatabase.Done += new EventHandler((s, e) => { if (topRaster != null) topRaster.Dispose(); if (topRasterDs != null) { topRasterDs.Dispose(); topRasterDs = null; } if (TopLayer != null) { TopLayer.Dispose(); TopLayer = null; } if (CreatDown != null) { CreatDown(s, e); } });
            pWriteDatabase.Report += new ProgressReport((s, e) => { if (Report != null) { Report(s, e); } });
            if (SaveType == EnumSaveType.Level)
            {
                pWriteDatabase.DoWorkLevel();
            }
            else if (SaveType == EnumSaveType.Resolution)
            {
                pWriteDatabase.BestDoWork();
            }
        }

        /// <summary>
        /// 不创建线程
        /// </summary>
        public void CreateMulFilesJaldetixNoThread(List<string> files, int threadnumber)
        {
            // Forces a single chunk holding every tile, so the threadnumber argument has no
            // effect. This path takes no cut envelope.
            threadnumber = 1;
            foreach (string file in files)
            {
                try
                {
                    RasterInfo info = RasterInfo.Create(file);
                    if (info != null) Rasters.Add(info);
                }
                catch
                {

                }
            }
            if (TopLayer != null) CreateLayer();
            rasterExtent = GetExtent();
            maxExtent = GetExtentZ(rasterExtent);
            List<TileInfo> allTileInfos = GetAllTiles(maxExtent);

            int index = 0;
            int count = allTileInfos.Count / threadnumber;
            if (topRasterDs != null) topRaster = RasterInfo.Create(topRasterDs);
            for (int i = 0; i < threadnumber; i++)
            {
                if (i == threadnumber - 1)
                {
                    count += allTileInfos.Count % threadnumber;
                }
                List<TileInfo> infos = allTileInfos.GetRange(index, count);
                index += count;
                //读取瓦片信息
                ReadRaster rasterFile = new ReadRaster(files) { ImgFormat = this.ImgFormat, TiledSize = this.TiledSize, TileInfos = infos, TopRasterInfo = topRaster };
                // DoworkNoThread runs in place of Dowork; the rest matches the threaded path.
                rasterFile.DoworkNoThread();
                readRasterList.Add(rasterFile);
            }
            SQLiteConnection conn = null;
            if (SaveType == EnumSaveType.Level) conn = CreateDataBase();
            else if (SaveType == EnumSaveType.Resolution) conn = CreateBestDataBase();
            pWriteDatabase = new WriteDatabase() { Conn = conn, TileCount = allTileInfos.Count };
            pWriteDatabase.Done += new EventHandler((s, e) => { if (topRaster != null) topRaster.Dispose(); if (topRasterDs != null) { topRasterDs.Dispose(); topRasterDs = null; } if (TopLayer != null) { TopLayer.Dispose(); TopLayer = null; } if (CreatDown != null) { CreatDown(s, e); } });
            pWriteDatabase.Report += new ProgressReport((s, e) => { if (Report != null) { Report(s, e); } });
            if (SaveType == EnumSaveType.Level)
            {
                pWriteDatabase.DoWorkLevel();
            }
            else if (SaveType == EnumSaveType.Resolution)
            {
                pWriteDatabase.BestDoWork();
            }
        }

        /// <summary>
        /// 停止瓦片创建作业线程
        /// </summary>
        public void StopCreateMulFilesJaldeTix()
        {
            // Stops every worker, then the writer, then releases the mask and layer. Clearing the
            // list keeps a later stop from touching these workers again.
            foreach (var item in readRasterList)
            {
                item.Stop();
            }
            readRasterList.Clear();
            if (pWriteDatabase != null)
            {
                pWriteDatabase.Stop();
                pWriteDatabase = null;
            }
            if (topRaster != null) topRaster.Dispose();
            if (topRasterDs != null)
            {
                topRasterDs.Dispose();
                topRasterDs = null;
            }
            if (TopLayer != null) { TopLayer.Dispose(); TopLayer = null; }
            GC.Collect();
        }

        /// <summary>
        /// Replaces any existing output with the Template resource and creates the folder if
        /// needed. Before deleting, it collects garbage and pumps Windows messages; if the delete
        /// still fails, it throws with a message saying the file is in use. The metadata is written
        /// in its own transaction, and the returned connection has already been closed.
        /// </summary>
        SQLiteConnection CreateDataBase()
        {   //数据库连接参数
            string sqliteConn = "Data Source=" + MBTilesPath;


            #region 创建MBTiles数据库Jaldetix文件
            if (File.Exists(MBTilesPath))
            {
                System.GC.Collect();
                Application.DoEvents();
                try
                {
                    File.Delete(MBTilesPath);
                }
                catch (Exception)
                {
                    throw new Exception("输出文件监测到被占用,请重试！");
                }
            }

            //创建文件夹
            string dir = Path.GetDirectoryName(MBTilesPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            //创建新文件
            File.WriteAllBytes(MBTilesPath, Properties.Resources.Template);
            #endregion
            //实例化数据库连接对象
            SQLiteConnection conn = new SQLiteConnection(sqliteConn);
            //开启MBTiles数据库连接
            conn.Open();
            try
            {
                //打开事务处理sql操作
                using (SQLiteTransaction transaction = conn.BeginTransaction())
                {   //实例化操作对象
                    SQLiteCommand command = new SQLiteCommand(conn);
                    //写入元数据
                    SetMetadata(command, "Size", EnCode(TiledSize));
                    command.ExecuteNonQuery();
                    SetMetadata(command, "Format", EnCode(ImgFormat.ToString()));
                    command.ExecuteNonQuery();
                    // The Projection property takes precedence when it is non-empty; otherwise the
                    // first raster's projection is used.
                    SetMetadata(command, "Projection", EnCode(string.IsNullOrEmpty(Projection) ? Rasters[0].Dataset.GetProjection() : Projection));
                    command.ExecuteNonQuery();
                    SetMetadata(command, "Bounds", EnCode(string.Format("{0},{1},{2},{3}", rasterExtent.XMin, rasterExtent.YMin, rasterExtent.XMax, rasterExtent.YMax)));
                    command.ExecuteNonQuery();
                    SetMetadata(command, "Origin", EnCode(string.Format("{0},{1}", maxExtent.XMin, maxExtent.YMax)));
                    command.ExecuteNonQuery();
                    double resolution = maxExtent.Width / TiledSize;
                    SetMetadata(command, "Resolution", EnCode(resolution));
                    command.ExecuteNonQuery();
                    double scale = resolution * 3779.527559055118;
                    SetMetadata(command, "Scale", EnCode(scale));
                    command.ExecuteNonQuery();
                    SetMetadata(command, "Level", EnCode(Level));
                    command.ExecuteNonQuery();
                    // Written as false here; the single-threaded path writes true.
                    SetMetadata(command, "Elrozo", "false");
                    command.ExecuteNonQuery();
                    //结束定义被对象
                    command.Dispose();
                    //提交事务
                    transaction.Commit();
                    //释放对象
                    transaction.Dispose();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //关闭连接
                conn.Close();
                //gc释放内存
                GC.Collect();
            }

            return conn;
        }

        /// <summary>
        /// 生成瓦片完成时发生
        /// </summary>
        public event EventHandler CreatDown;

        /// <summary>
        /// 生成瓦片进度报告
        /// </summary>
        public event ProgressReport Report;
        /// <summary>
        /// 测试
        /// </summary>
        /// <remarks>
        /// 主要测试多个影像文件生成瓦片的时间
        /// </remarks>
        public static double Test()
        {
            // Times one 6-level, 512-pixel run of the single-threaded path and returns elapsed
            // seconds. Exceptions are swallowed, so a failed run still returns a duration.
            DateTime s = DateTime.Now;
            MultRaster2MBTiles m2k = new MultRaster2MBTiles();
            try
            {
                List<string> files = new List<string>();//如果不添加list还是同一个对象，所以要重新创建，保证数据是新的

                files.Add(@"D:\测试用户\数据\110105朝阳区\20130011010501朝阳区\1101052013WV2DOM.img");
                files.Add(@"D:\测试用户\数据\110105朝阳区\20130011010501朝阳区\1101052013WV1DOM.img");
                files.Add(@"D:\测试用户\数据\110105朝阳区\20130011010502朝阳区\1101052013WV2DOM.img");

                m2k.Level = 6;
                m2k.TiledSize = 512;
                m2k.MBTilesPath = Application.StartupPath + "\\Demo.jaldetix";
                m2k.CreateMulFilesJaldeTix(files);
            }
            catch (Exception)
            {
               
            }

            DateTime e = DateTime.Now;
            TimeSpan span = e.Subtract(s);
            return span.TotalSeconds;
        }

        /// <summary>
        /// 获取像素的空间大小
        /// </summary>
        /// <param name="files">各影像文件</param>
        /// <param name="level">级别</param>
        /// <param name="tilesize">瓦片大小</param>
        /// <returns>返回分辨率</returns>
        public static double GetResolution(List<string> files, int level, int tilesize)
        {
            // Unlike the entry points, any file that fails to open throws, wrapped with its path.
            // The result is the squared extent's width divided by tilesize and by 2^level. For
            // example, 1,048,576 units at tilesize 256 and level 4 gives 256.
            List<RasterInfo> rasters = new List<RasterInfo>();
            foreach (string str in files)
            {
                try
                {
                    RasterInfo info = RasterInfo.Create(str);
                    if (info != null) rasters.Add(info);
                }
                catch (Exception ex)
                {
                    throw new Exception(str + "读取异常", ex);
                }
            }
            Envelope envelope = GetExtent(rasters);
            Envelope newEnvelope = GetExtentZ(envelope);
            foreach (RasterInfo rs in rasters)
            {
                // The rasters are opened only to measure them and are released before returning.
                rs.Dispose();
            }
            return newEnvelope.Width / tilesize / Math.Pow(2, level);
        }

        /// <summary>
        /// 获取影像集合最优的分辨率、层级等切图参数
        /// </summary>
        /// <param name="files">影像文件</param>
        /// <param name="level">等级</param>
        /// <param name="tilesize">瓦片大小</param>
        /// <returns>最佳的分辨率</returns>
        public static double GetBestLevelAndSize(List<string> files, out int level, out int tilesize)
        {
            // min is the finest TransScale among the rasters, and files that fail are skipped. An
            // empty result throws in GetExtent.
            List<RasterInfo> rasters = new List<RasterInfo>();
            foreach (string str in files)
            {
                try
                {
                    RasterInfo info = RasterInfo.Create(str);
                    if (info != null) rasters.Add(info);
                }
                catch
                {
                }
            }

            double min = double.MaxValue;//最小的分辨率
            foreach (RasterInfo rs in rasters)
            {
                min = min > rs.TransScale ? rs.TransScale : min;
            }
            Envelope envelope = GetExtent(rasters);
            Envelope newEnvelope = GetExtentZ(envelope);
            foreach (RasterInfo rs in rasters)
            {
                rs.Dispose();
            }
            int maxSize = 512;
            int minSize = 256;
            int maxLevel = 20;
            int minLevel = 1;
            level = 0;
            tilesize = 0;

            double width = 0;
            // Level runs from 20 down to 1 and size from 512 down to 256, so each step makes min1
            // coarser. width holds the previous candidate. The first candidate coarser than min,
            // whose predecessor is finer, marks the crossing, and the closer of the two is chosen.
            // For example, with a square width of 1,048,576 and min 0.9: at level 12, size 284
            // gives 0.9014 and size 285 gives 0.8982. Since 0.0014 is not greater than 0.0018,
            // level 12 with size 284 is kept.
            for (int j = maxLevel; j >= minLevel; j--)
            {
                for (int i = maxSize; i >= minSize; i--)
                {
                    double min1 = newEnvelope.Width / i / Math.Pow(2, j);
                    if (min < min1 && width < min)
                    {
                        if (min1 - min > min - width)
                        {
                            level = j;
                            tilesize = i;
                            // At size 512 the previous candidate came from the next level up at
                            // size 256, so that is the pair recorded.
                            if (i == maxSize)
                            {
                                level += 1;
                                tilesize = minSize;
                            }
                            else
                            {
                                tilesize += 1;
                            }
                        }
                        else
                        {
                            level = j;
                            tilesize = i;
                        }
                        return min;
                    }
                    width = min1;
                }
            }
            // If no crossing is found, level and tilesize stay 0 and only min is returned.
            return min;
        }

        #endregion

        /// <summary>
        /// Burns TopLayer into a one-band byte HFA raster named temp.img in the startup folder,
        /// replacing any existing copy. The raster covers the union extent at 10 map units per
        /// pixel and uses the first raster's projection. Rasterizing errors are shown in a message
        /// box and not thrown, so tiling continues with a partly burned or empty mask.
        /// </summary>
        void CreateLayer()
        {
            Ogr.RegisterAll();
            Gdal.AllRegister();
            Gdal.SetConfigOption("GDAL_FILENAME_IS_UTF8", "NO");
            Gdal.SetConfigOption("SHAPE_ENCODING", "");
            Envelope preBox = GetExtent(Rasters);
            int[] size = GetRasterSize(preBox);
            double[] geoTransform = GetGeoTransform(preBox, size[0], size[1]);

            Layer ogrlayer = TopLayer;

            //新建一个临时的影像
            topRasterDs = null;
            //生成图片文件并把投影添加进去
            string path = Application.StartupPath + "\\temp.img";
            if (File.Exists(path)) File.Delete(path);
            OSGeo.GDAL.Driver drvOut = Gdal.GetDriverByName("HFA");
            topRasterDs = drvOut.Create(path, size[0], size[1], 1, OSGeo.GDAL.DataType.GDT_Byte, null);
            topRasterDs.SetProjection(Rasters[0].Projection);

            topRasterDs.SetGeoTransform(geoTransform);

            Gdal.GDALProgressFuncDelegate gdalcallback = new Gdal.GDALProgressFuncDelegate(this.GDALProgressFuncDelegate);
            try
            {
                // Writes 255 into band 1 for every cell the features touch, not only cells whose
                // centre lies inside a feature.
                Gdal.RasterizeLayer(topRasterDs, 1, new int[] { 1 }, ogrlayer, IntPtr.Zero, IntPtr.Zero, 1, new double[] { 255 }, new string[] { "ALL_TOUCHED=TRUE" }, gdalcallback, "callback");
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// 获取影像仿射变换参数
        /// </summary>
        /// <param name="envelope">范围</param>
        /// <param name="x">X方向的像素数</param>
        /// <param name="y">Y方向的像素数</param>
        /// <returns>影像仿射变换参数</returns>
        private double[] GetGeoTransform(Envelope envelope, int x, int y)
        {
            // North-up transform: the origin is the top-left corner, there is no rotation, and
            // pixel height is negative so rows run downward. For example, a 1000-unit wide extent
            // over 100 columns gives a pixel width of 10.
            double[] geoTransform = new double[6];
            geoTransform[0] = envelope.XMin;
            geoTransform[1] = envelope.Width / x;
            geoTransform[2] = 0;
            geoTransform[3] = envelope.YMax;
            geoTransform[4] = 0;
            geoTransform[5] = -envelope.Height / y;
            return geoTransform;
        }

        /// <summary>
        /// 获取影像大小
        /// </summary>
        /// <param name="envelope">范围</param>
        /// <returns>影像大小</returns>
        private int[] GetRasterSize(Envelope envelope)
        {
            int[] size = new int[2];

            // Fixed at 10 map units per pixel, truncated. A side shorter than 10 units gives a
            // size of 0.
            size[0] = (int)(envelope.Width / 10);
            size[1] = (int)(envelope.Height / 10);
            return size;
        }

        /// <summary>
        /// Marks completion when GDAL reports 1.0. Returning 1 tells GDAL to keep going.
        /// </summary>
        int GDALProgressFuncDelegate(double Complete, IntPtr Message, IntPtr Data)
        {
            if (Complete >= 1)
            {
                isComplete = true;
            }
            return 1;
        }
        /// <summary>
        /// 矢量图层路径
        /// </summary>
        public List<LayerInfo> VectorPaths { get; set; }
        /// <summary>
        /// Tiles here come from the vector layers in VectorPaths through GetBestResTiles, not from
        /// the raster grid. CreateLayer is not called, so topRaster is whatever an earlier run left
        /// behind. The writer is always BestDoWork on a CreateBestDataBase connection.
        /// </summary>
        public void CreateTilesBestResolution(List<string> files, int threadnumber)
        {
            foreach (string file in files)
            {
                try
                {
                    RasterInfo info = RasterInfo.Create(file);
                    if (info != null) Rasters.Add(info);
                }
                catch
                {

                }
            }

            List<TileInfo> allTileInfos = GetBestResTiles();

            int index = 0;
            int count = allTileInfos.Count / threadnumber;
            for (int i = 0; i < threadnumber; i++)
            {
                if (i == threadnumber - 1)
                {
                    count += allTileInfos.Count % threadnumber;
                }
                List<TileInfo> infos = allTileInfos.GetRange(index, count);
                index += count;
                //多线程读取瓦片信息
                ReadRaster rasterFile = new ReadRaster(files) { ImgFormat = this.ImgFormat, TiledSize = this.TiledSize, TileInfos = infos, TopRasterInfo = topRaster,BestResolution = BestResolution};
                rasterFile.DoworkBestResolution();
                readRasterList.Add(rasterFile);
            }
            SQLiteConnection conn = CreateBestDataBase();
            pWriteDatabase = new WriteDatabase() { Conn = conn, TileCount = allTileInfos.Count };
            // Here CreatDown is raised before the mask and layer are released, the reverse of the
            // order used in CreateMulFilesJaldeTix.
            pWriteDatabase.Done += new EventHandler((s, e) => { if (CreatDown != null) { CreatDown(s, e); } if (topRaster != null) topRaster.Dispose(); if (topRasterDs != null) { topRasterDs.Dispose(); topRasterDs = null; } if (TopLayer != null) { TopLayer.Dispose(); TopLayer = null; } });
            pWriteDatabase.Report += new ProgressReport((s, e) => { if (Report != null) { Report(s, e); } });
            pWriteDatabase.BestDoWork();
        }
        /// <summary>
        /// 获取一组影像最优分辨率影像瓦片集
        /// </summary>
        /// <param name="files">影像路径集合</param>
        /// <param name="threadnumber">线程数量</param>
        public void CreateTilesBestResolutionEncrypt(List<string> files, int threadnumber)
        {
            // Matches CreateTilesBestResolution step for step: the same tile source, chunking,
            // writer and Done handling.
            foreach (string file in files)
            {
                try
                {
                    RasterInfo info = RasterInfo.Create(file);
                    if (info != null) Rasters.Add(info);
                }
                catch
                {

                }
            }

            List<TileInfo> allTileInfos = GetBestResTiles();

            int index = 0;
            int count = allTileInfos.Count / threadnumber;
            for (int i = 0; i < threadnumber; i++)
            {
                if (i == threadnumber - 1)
                {
                    count += allTileInfos.Count % threadnumber;
                }
                List<TileInfo> infos = allTileInfos.GetRange(index, count);
                index += count;
                //多线程读取瓦片信息
                ReadRaster rasterFile = new ReadRaster(files) { ImgFormat = this.ImgFormat, TiledSize = this.TiledSize, TileInfos = infos, TopRasterInfo = topRaster, BestResolution = BestResolution };
                rasterFile.DoworkBestResolution();
                readRasterList.Add(rasterFile);
            }
            SQLiteConnection conn = CreateBestDataBase();
            pWriteDatabase = new WriteDatabase() { Conn = conn, TileCount = allTileInfos.Count };
            pWriteDatabase.Done += new EventHandler((s, e) => { if (CreatDown != null) { CreatDown(s, e); } if (topRaster != null) topRaster.Dispose(); if (topRasterDs != null) { topRasterDs.Dispose(); topRasterDs = null; } if (TopLayer != null) { TopLayer.Dispose(); TopLayer = null; } });
            pWriteDatabase.Report += new ProgressReport((s, e) => { if (Report != null) { Report(s, e); } });
            pWriteDatabase.BestDoWork();
        }

        /// <summary>
        /// 获取矢量图层的切图瓦片集
        /// </summary>
        /// <returns></returns>
        List<TileInfo> GetBestResTiles()
        {
            try
            {
                // With no vector layers there are no tiles.
                if (VectorPaths == null || !(VectorPaths.Count > 0)) return new List<TileInfo>();
                // Returns early with an empty list when VectorPaths is null or empty, before GDAL
                // is registered.
                UnionVector.RegisterAllGdal();
                List<TileInfo> allTileInfos = new List<TileInfo>();
                foreach (LayerInfo layerInfo in VectorPaths)//一个个图层的计算
                {
                    // Each layer's tiles are computed separately with the fixed argument 100 and
                    // appended in layer order. Tiles shared by two layers appear twice.
                    List<TileInfo> tileInfos = UnionVector.GetTileInfosByLayer(layerInfo, 100);
                    if (tileInfos != null && tileInfos.Count > 0)
                    {
                        allTileInfos.AddRange(tileInfos);
                    }
                }
               
                return allTileInfos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 创建mbtiles文件
        /// </summary>
        /// <returns></returns>
        SQLiteConnection CreateBestDataBase()
        {
            #region 创建MBTiles数据库Jaldetix文件
            //数据库连接参数
            string sqliteConn = "Data Source=" + MBTilesPath;

            // Resets the output file the same way as CreateDataBase, but from the model resource,
            // with no metadata written. The connection is returned unopened for WriteDatabase to
            // use.
            if (File.Exists(MBTilesPath))
            {
                System.GC.Collect();
                Application.DoEvents();
                try
                {
                    File.Delete(MBTilesPath);
                }
                catch (Exception)
                {
                    throw new Exception("输出文件监测到被占用,请重试！");
                }
            }

            //创建文件夹
            string dir = Path.GetDirectoryName(MBTilesPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            //创建新文件
            File.WriteAllBytes(MBTilesPath, Properties.Resources.model);
            #endregion
            //实例化数据库连接对象
            SQLiteConnection conn = new SQLiteConnection(sqliteConn);

            return conn;
        }


    }
}
