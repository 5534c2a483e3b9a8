/*
 * Renders map tiles from a set of GDAL rasters and passes them to WriteDatabase in batches. The
 * constructor opens the input files. The caller then sets TileInfos, ImgFormat, TiledSize or
 * BestResolution, and optionally TopRasterInfo, before starting Dowork, DoworkNoThread or
 * DoworkBestResolution. For each tile the renderer reads every raster's overlap with the tile into
 * one BGRA buffer, blanks the pixels the top mask hides, and encodes the buffer as JPEG or PNG
 * into the tile's Data. Handled tiles collect in doneList and go to WriteDatabase.InsertDataRange
 * 21 at a time, with the rest sent at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Drawing;
using OSGeo.GDAL;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

namespace Raster2JaldeTix
{
    internal class ReadRaster : System.IDisposable
    {
        /// <summary>
        /// Worker thread started by Dowork or DoworkBestResolution and aborted by Dispose.
        /// DoworkNoThread does not set it, which is why read checks it for null before printing its
        /// name.
        /// </summary>
        private Thread doThread;
        /// <summary>
        /// JPEG makes every rendered tile JPEG. Any other value gives PNG unless the tile is nearly
        /// opaque, as tested at the encoding step.
        /// </summary>
        public ImageFormat ImgFormat { get; set; }
        /// <summary>
        /// Side in pixels of the square tiles CreateJaldeTix draws. The tile's ground size per
        /// pixel is its bound width divided by this.
        /// </summary>
        public int TiledSize { get; set; }
        /// <summary>
        /// Tiles to render, in list order. The list must be set before any Dowork method, because
        /// read and ReadBestResolution iterate it directly.
        /// </summary>
        public List<TileInfo> TileInfos { get; set; }
        /// <summary>
        /// Ground units per pixel for CreateJaldeTixBestResolution. The pixel size of each tile
        /// there follows from this value instead of TiledSize.
        /// </summary>
        public double BestResolution { get; set; }
        /// <summary>
        /// Optional mask raster. Band 1 values above 250 mark visible area, and every other value
        /// is blanked to transparent white.
        /// </summary>
        public RasterInfo TopRasterInfo { get; set; }
        /// <summary>
        /// Source rasters in the order the files were given. Where several cover the same pixel,
        /// the last one that writes it decides its colour.
        /// </summary>
        private List<RasterInfo> Rasters = new List<RasterInfo>();
        private Dictionary<string, List<ColorMapTable>> ColorMapSource = null;
        /// <summary>
        /// Tiles handled but not yet passed to WriteDatabase. Both read and ReadBestResolution fill
        /// it.
        /// </summary>
        private List<TileInfo> doneList = new List<TileInfo>();
        /// <summary>
        /// Each path goes through RasterInfo.Create. A file for which it returns null or throws is
        /// left out without notice, so Rasters can be shorter than files, or empty.
        /// </summary>
        public ReadRaster(List<string> files)
        {
            foreach (var item in files)
            {
                try
                {
                    RasterInfo info = RasterInfo.Create(item);
                    if (info != null)
                        Rasters.Add(info);
                }
                catch 
                {
                      
                }
            }
        }

        private void CreateJaldeTix(TileInfo tile)
        {
            // Bytes are in the memory order of Format32bppArgb: blue, green, red, alpha per pixel,
            // row after row. Colour starts white and alpha stays 0, so every pixel no raster
            // writes ends up transparent.
            byte[] bgrValues = new byte[TiledSize * TiledSize * 4];
            for (int i = 0; i < TiledSize * TiledSize; i++)
            {
                bgrValues[i * 4] = 255;
                bgrValues[i * 4 + 1] = 255;
                bgrValues[i * 4 + 2] = 255;
            }
            // Ground size of one pixel. For example, a bound 2560 units wide at TiledSize 256
            // gives 10 units per pixel, and Envelope2Rect uses this value to place each overlap
            // inside the tile.
            double res = tile.Bound.Width / TiledSize;
            bool isVisible = false;
            byte[] mask = null;
            System.Drawing.Rectangle maskRect = new System.Drawing.Rectangle();
            // With a mask raster, the tile is drawn only if its overlap with the mask holds at
            // least one value above 250. With no overlap, or no such value, the method returns
            // before any source is read, and tile.Data is left as it was.
            if (TopRasterInfo != null)
            {
                var env = tile.Bound.Intersection(TopRasterInfo.Extent);
                if (env != null)
                {
                    // sRect is the overlap in the mask's own pixels and dRect the same overlap in
                    // tile pixels. GDAL resamples the sRect window to dRect's size as it reads.
                    var sRect = MultRaster2MBTiles.Envelope2Rect(TopRasterInfo, env);
                    var dRect = MultRaster2MBTiles.Envelope2Rect(tile.Bound, env, res);
                    maskRect = dRect;
                    // The mask is kept after this test, because the same buffer blanks hidden
                    // pixels once all rasters are drawn.
                    mask = new byte[dRect.Width * dRect.Height];
                    CPLErr rr = TopRasterInfo.Dataset.GetRasterBand(1).ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, mask,
                        dRect.Width, dRect.Height, 0, 0);
                    if (rr != CPLErr.CE_None)
                    {
                        throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                    }

                    for (int i = 0; i < dRect.Width; i++)
                    {
                        for (int j = 0; j < dRect.Height; j++)
                        {
                            try
                            {
                                int idx = (i + j * dRect.Width);
                                byte pixel = mask[idx];
                                if (pixel > 250)
                                {
                                    isVisible = true;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                if (!isVisible)
                    return;
            }


            foreach (RasterInfo rasterInfo in Rasters)
            {
                // A raster that does not overlap the tile adds nothing to it.
                var env = tile.Bound.Intersection(rasterInfo.Extent);
                if (env == null) continue;
                var sRect = MultRaster2MBTiles.Envelope2Rect(rasterInfo, env);
                var dRect = MultRaster2MBTiles.Envelope2Rect(tile.Bound, env, res);
                Band band = rasterInfo.Dataset.GetRasterBand(1);
                // Band 1 decides the path: Float32 data goes through the three-band read (three
                // or more bands, as RGB from bands 1-3) or the per-band stretch, any other type
                // through the byte reads.
                if (band.DataType == DataType.GDT_Float32)
                {
                    if (rasterInfo.Bands > 2)
                    {
                        // GDAL fills buf band after band: the first Width*Height bytes hold band
                        // 1, then band 2, then band 3. That is why g and b are read one and two
                        // band sizes further on. Reading into a byte buffer makes GDAL convert the
                        // Float32 values to bytes.
                        byte[] buf = new byte[dRect.Width * dRect.Height * 3];
                        CPLErr rr = rasterInfo.Dataset.ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, buf,
                           dRect.Width, dRect.Height, 3, new int[] { 1, 2, 3 }, 0, 0, 0);
                        if (rr != CPLErr.CE_None)
                        {
                            throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                        }

                        for (int i = 0; i < dRect.Width; i++)
                        {
                            for (int j = 0; j < dRect.Height; j++)
                            {
                                try
                                {
                                    int idx = (i + j * dRect.Width);

                                    var r = buf[idx];
                                    var g = buf[idx + dRect.Width * dRect.Height];
                                    var b = buf[idx + dRect.Width * dRect.Height * 2];
                                    byte a = 255;
                                    // Pure black and pure white count as empty. The colour is
                                    // still written but with alpha 0, so such a pixel also hides
                                    // whatever an earlier raster drew there.
                                    if ((r == 0 && g == 0 && b == 0) || (r == 255 && g == 255 && b == 255))
                                    {
                                        a = 0;
                                    }

                                    // Index of the pixel in the whole tile: dRect's offset plus
                                    // the position inside the overlap, with TiledSize as the row
                                    // length. For example, dRect.X 10, dRect.Y 20, i 3 and j 4 at
                                    // size 256 give 13 + 24*256 = 6157.
                                    int i1 = dRect.X + i + (dRect.Y + j) * TiledSize;
                                    bgrValues[i1 * 4] = b;
                                    bgrValues[i1 * 4 + 1] = g;
                                    bgrValues[i1 * 4 + 2] = r;
                                    bgrValues[i1 * 4 + 3] = a;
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
                        // Bands go from last to first, and each fills colour slot Bands - y. With
                        // two bands, band 2 lands in blue and band 1 in green. With one band, band
                        // 1 lands in blue only, and green and red keep their earlier values.
                        for (int y = rasterInfo.Bands; y > 0; y--)
                        {
                            byte[] b = null;
                            Band b1 = rasterInfo.Dataset.GetRasterBand(y);
                            // Float32 bands are stretched from their minimum and maximum to 0-255.
                            // Other types are read straight into bytes.
                            if (b1.DataType == DataType.GDT_Float32)
                            {
                                b = GetRasterByBand16bit(b1, sRect, dRect);
                            }
                            else
                            {
                                b = GetRasterByBand8bit(b1, sRect, dRect);

                            }
                            for (int i = 0; i < dRect.Width; i++)
                            {
                                for (int j = 0; j < dRect.Height; j++)
                                {
                                    try
                                    {
                                        int idx = (i + j * dRect.Width);
                                        byte pixel = b[idx];
                                        // Values below 5 are treated as background and keep
                                        // whatever is already in the tile. A written value makes
                                        // the pixel opaque.
                                        if (pixel < 5)
                                            continue;
                                        int i1 = dRect.X + i + (dRect.Y + j) * TiledSize;
                                        bgrValues[i1 * 4 + rasterInfo.Bands - y] = pixel;
                                        bgrValues[i1 * 4 + 3] = 255;
                                    }
                                    catch (Exception ex)
                                    {
                                        throw ex;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-Float32 sources with three or more bands are read as bytes from bands 1
                    // to 3, in the same band-after-band layout as above.
                    if (rasterInfo.Bands > 2)
                    {
                        byte[] buf = new byte[dRect.Width * dRect.Height * 3];
                        CPLErr rr = rasterInfo.Dataset.ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, buf,
                            dRect.Width, dRect.Height, 3, new int[] { 1, 2, 3 }, 0, 0, 0);
                        if (rr != CPLErr.CE_None)
                        {
                            throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                        }
                        for (int i = 0; i < dRect.Width; i++)
                        {
                            for (int j = 0; j < dRect.Height; j++)
                            {
                                try
                                {
                                    int idx = (i + j * dRect.Width);

                                    var r = buf[idx];
                                    var g = buf[idx + dRect.Width * dRect.Height];
                                    var b = buf[idx + dRect.Width * dRect.Height * 2];
                                    byte a = 255;
                                    // Pure black becomes a transparent near-black (1,1,1). Unlike
                                    // the Float32 path, pure white stays opaque here.
                                    if (r == 0 && g == 0 && b == 0)
                                    {
                                        r = 1;
                                        g = 1;
                                        b = 1;
                                        a = 0;
                                    }

                                    int i1 = dRect.X + i + (dRect.Y + j) * TiledSize;
                                    bgrValues[i1 * 4] = b;
                                    bgrValues[i1 * 4 + 1] = g;
                                    bgrValues[i1 * 4 + 2] = r;
                                    bgrValues[i1 * 4 + 3] = a;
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
                        // Sources with one or two bands use band 1 only.
                        byte[] b = new byte[dRect.Width * dRect.Height];
                        // With a colour map, each byte value is replaced by its entry's B, G, R
                        // and A. Without one, the value is written as opaque grey.
                        bool isColorMap = rasterInfo.ColorMap != null;
                        Band b1 = rasterInfo.Dataset.GetRasterBand(1);
                        CPLErr rr = b1.ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, b,
                            dRect.Width, dRect.Height, 0, 0);
                        if (rr != CPLErr.CE_None)
                        {
                            throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                        }

                        for (int i = 0; i < dRect.Width; i++)
                        {
                            for (int j = 0; j < dRect.Height; j++)
                            {
                                try
                                {
                                    int idx = (i + j * dRect.Width);
                                    byte pixel = b[idx];
                                    if (pixel < 5)
                                        continue;
                                    int i1 = dRect.X + i + (dRect.Y + j) * TiledSize;
                                    if (isColorMap)
                                    {
                                        // The raw byte is the index, so the map needs an entry for
                                        // every value from 5 up to the largest value that occurs.
                                        var idxColor = rasterInfo.ColorMap.ColorMapEntitys[pixel];
                                        bgrValues[i1 * 4] = (byte)idxColor.B;
                                        bgrValues[i1 * 4 + 1] = (byte)idxColor.G;
                                        bgrValues[i1 * 4 + 2] = (byte)idxColor.R;
                                        bgrValues[i1 * 4 + 3] = (byte)idxColor.A;
                                    }
                                    else
                                    {
                                        bgrValues[i1 * 4] = pixel;
                                        bgrValues[i1 * 4 + 1] = pixel;
                                        bgrValues[i1 * 4 + 2] = pixel;
                                        bgrValues[i1 * 4 + 3] = 255;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    throw ex;
                                }
                            }
                        }
                    }

                }

            }
            int bg = 0;
            // The mask is applied after all rasters, so hidden pixels end up transparent white
            // whatever a raster drew there. mask is null only when there is no mask raster.
            if (mask != null)
            {
                for (int i = 0; i < maskRect.Width; i++)
                {
                    for (int j = 0; j < maskRect.Height; j++)
                    {
                        try
                        {
                            int idx = (i + j * maskRect.Width);
                            byte pixel = mask[idx];
                            if (pixel > 250) continue;
                            int i1 = maskRect.X + i + (maskRect.Y + j) * TiledSize;
                            bgrValues[i1 * 4] = 255;
                            bgrValues[i1 * 4 + 1] = 255;
                            bgrValues[i1 * 4 + 2] = 255;
                            bgrValues[i1 * 4 + 3] = 0;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // bg counts pixels with nonzero alpha. When there are none, the method returns without
            // setting Data, so empty tiles carry no image.
            for (int i = 0; i < TiledSize * TiledSize; i++)
            {
                if (bgrValues[i * 4 + 3] != 0)
                {
                    bg++;
                }
            }
            if (bg < 1) return;
            using (MemoryStream s = new MemoryStream())
            {
                Bitmap bitmap = new Bitmap(TiledSize, TiledSize,
                               PixelFormat.Format32bppArgb);
                try
                {
                    // A 32-bit row of TiledSize pixels is exactly TiledSize*4 bytes, so the locked
                    // bitmap has the same layout as bgrValues and one copy fills it.
                    BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    try
                    {
                        System.Runtime.InteropServices.Marshal.Copy(bgrValues, 0, bmpData.Scan0, bgrValues.Length);
                    }
                    finally
                    {
                        bitmap.UnlockBits(bmpData);
                    }
                    // Nearly opaque tiles go to JPEG even when PNG was asked for. At TiledSize 256
                    // the limit is 256*255 = 65280, so a tile with at most 255 transparent pixels
                    // out of 65536 is saved as JPEG, which has no alpha channel.
                    if (ImageFormat.Jpeg.Equals(ImgFormat) || bg > TiledSize * (TiledSize - 1))
                    {
                        EncoderParameters encoderParameters;
                        encoderParameters = new EncoderParameters(1);
                        // Quality 75 on the encoder's 0-100 scale.
                        EncoderParameter qualityParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)75);
                        encoderParameters.Param[0] = qualityParameter;
                        ImageCodecInfo encoder = GetEncoder(ImageFormat.Jpeg);
                        bitmap.Save(s, encoder, encoderParameters);
                    }
                    else
                    {
                        bitmap.Save(s, ImageFormat.Png);
                    }
                }
                finally
                {
                    bitmap.Dispose();
                }


                // Data and Resolution are set only here, so a tile that returned early keeps
                // whatever values it had before.
                tile.Data = s.ToArray();
                tile.Resolution = res;
            }

        }

        /// <summary>
        /// 读取LIdar影像16位值的数据
        /// </summary>
        /// <param name="band"></param>
        /// <param name="sRect"></param>
        /// <param name="dRect"></param>
        /// <returns></returns>
        private byte[] GetRasterByBand16bit(Band band, System.Drawing.Rectangle sRect, System.Drawing.Rectangle dRect)
        {
            try
            {
                int min = 0;
                int max = 0;
                double minD = 0;
                double maxD = 0;
                // Uses the band's stored minimum and maximum; when either is not stored, both are
                // computed from the band.
                band.GetMinimum(out minD, out min);

                band.GetMaximum(out maxD, out max);
                if (min == 0 || max == 0)
                {
                    double[] minMax = new double[2];
                    // The second argument 1 lets GDAL compute an approximate minimum and maximum.
                    band.ComputeRasterMinMax(minMax, 1);
                    minD = minMax[0];
                    maxD = minMax[1];
                }

                byte[] buf = new byte[dRect.Width * dRect.Height];
                // The band is read into ints, so GDAL converts Float32 values to integers before
                // the stretch.
                int[] pafScanline = new int[dRect.Width * dRect.Height];
                CPLErr rr = band.ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, pafScanline, dRect.Width,
                    dRect.Height, 0, 0);
                if (rr != CPLErr.CE_None)
                {
                    throw new Exception("读取数据为空");
                }
                // Maps minD..maxD onto 0..255 in buf, which then takes the place of a plain byte
                // read of this band.
                MinMaxStretchNew(pafScanline, buf, dRect.Width, dRect.Height, minD, maxD);
                return buf;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// 读取栅格图片数据信息
        /// </summary>
        /// <param name="band"></param>
        /// <param name="sRect"></param>
        /// <param name="dRect"></param>
        private byte[] GetRasterByBand8bit(Band band, System.Drawing.Rectangle sRect, System.Drawing.Rectangle dRect)
        {
            // GDAL converts the band's values to bytes as it reads them at dRect size.
            byte[] buf = new byte[dRect.Width * dRect.Height];
            CPLErr rr = band.ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, buf, dRect.Width, dRect.Height, 0, 0);
            if (rr != CPLErr.CE_None)
            {
                throw new Exception("读取数据为空");
            }
            return buf;
        }

        /// <summary>
        /// Lidar影像颜色处理
        /// </summary>
        /// <param name="pBuf">原始数据数组</param>
        /// <param name="dstBuf">处理后的数据数组</param>
        /// <param name="bufWidth">IDC:image data Cell图象数据单元 x轴坐标</param>
        /// <param name="bufHeight">IDC:y轴坐标</param>
        /// <param name="minVal">像素最小值</param>
        /// <param name="maxVal">像素最大值</param>
        /// <returns></returns>
        private void MinMaxStretchNew(int[] pBuf, byte[] dstBuf, int bufWidth, int bufHeight, double minVal, double maxVal)
        {
            // Linear stretch: values above maxVal become 255, values below minVal become 0, and
            // values in between are scaled and truncated. For example, with 100..300 a value of
            // 200 gives (100/200)*255 = 127.5, stored as 127. Input and output use the same index,
            // so each output byte stays at its input's position.
            int pixel;
            byte dst;
            for (int i = 0; i < bufWidth; i++)
            {
                for (int j = 0; j < bufHeight; j++)
                {
                    pixel = pBuf[i * bufHeight + j];
                    if (pixel > maxVal)
                        dst = 255;
                    else if (pixel < minVal)
                        dst = 0;
                    else
                        dst = (byte)(((pixel - minVal) / (maxVal - minVal)) * 255);
                    dstBuf[i * bufHeight + j] = dst;
                }
            }
        }

        /// <summary>
        /// Returns the first codec from ImageCodecInfo.GetImageDecoders whose FormatID equals the
        /// format's Guid, or null when none matches. CreateJaldeTix uses it to save JPEG with a set
        /// quality.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {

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
        /// Same rendering at BestResolution instead of a fixed size: the square tile's side covers
        /// the bound's longer side, rounded as Envelope2Rect rounds, so a 100 m by 40 m bound at
        /// 0.3 m gives 333 pixels. The mask here only blanks pixels; it never skips the tile.
        /// </summary>
        private void CreateJaldeTixBestResolution(TileInfo tile)
        {
            int tileSize = Math.Max((int)(tile.Bound.Width / BestResolution + 0.5), (int)(tile.Bound.Height / BestResolution + 0.5));
            // Same layout and starting state as in CreateJaldeTix: white colour, alpha 0, with
            // tileSize as the row length.
            byte[] bgrValues = new byte[tileSize * tileSize * 4];
            for (int i = 0; i < tileSize * tileSize; i++)
            {
                bgrValues[i * 4] = 255;
                bgrValues[i * 4 + 1] = 255;
                bgrValues[i * 4 + 2] = 255;
            }

            double res = BestResolution;
            foreach (RasterInfo rasterInfo in Rasters)
            {
                var env = tile.Bound.Intersection(rasterInfo.Extent);
                if (env == null) continue;
                var sRect = MultRaster2MBTiles.Envelope2Rect(rasterInfo, env);
                var dRect = MultRaster2MBTiles.Envelope2Rect(tile.Bound, env, res);
                // There is no Float32 split here. Sources with three or more bands are read as
                // bytes from bands 1 to 3, and the rest as grey from band 1, with no colour map.
                if (rasterInfo.Bands > 2)
                {
                    byte[] buf = new byte[dRect.Width * dRect.Height * 3];
                    CPLErr rr = rasterInfo.Dataset.ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, buf,
                        dRect.Width, dRect.Height, 3, new int[] { 1, 2, 3 }, 0, 0, 0);
                    if (rr != CPLErr.CE_None)
                    {
                        throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                    }
                    for (int i = 0; i < dRect.Width; i++)
                    {
                        for (int j = 0; j < dRect.Height; j++)
                        {
                            try
                            {
                                int idx = (i + j * dRect.Width);

                                var r = buf[idx];
                                var g = buf[idx + dRect.Width * dRect.Height];
                                var b = buf[idx + dRect.Width * dRect.Height * 2];
                                // A pixel is skipped only when all three channels are below 5,
                                // which keeps what an earlier raster drew. Every written pixel is
                                // opaque, including pure white.
                                if (r < 5 && g < 5 && b < 5)
                                    continue;
                                int i1 = dRect.X + i + (dRect.Y + j) * tileSize;
                                bgrValues[i1 * 4] = b;
                                bgrValues[i1 * 4 + 1] = g;
                                bgrValues[i1 * 4 + 2] = r;
                                bgrValues[i1 * 4 + 3] = 255;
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
                    byte[] b = new byte[dRect.Width * dRect.Height];
                    Band b1 = rasterInfo.Dataset.GetRasterBand(1);
                    CPLErr rr = b1.ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, b,
                        dRect.Width, dRect.Height, 0, 0);
                    if (rr != CPLErr.CE_None)
                    {
                        throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                    }
                    for (int i = 0; i < dRect.Width; i++)
                    {
                        for (int j = 0; j < dRect.Height; j++)
                        {
                            try
                            {
                                int idx = (i + j * dRect.Width);
                                byte pixel = b[idx];
                                if (pixel < 5)
                                    continue;
                                int i1 = dRect.X + i + (dRect.Y + j) * tileSize;
                                {
                                    bgrValues[i1 * 4] = pixel;
                                    bgrValues[i1 * 4 + 1] = pixel;
                                    bgrValues[i1 * 4 + 2] = pixel;
                                    bgrValues[i1 * 4 + 3] = 255;
                                }

                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                    }
                }
            }
            // As in CreateJaldeTix, bg counts pixels that are not transparent, and every such
            // pixel the mask blanks lowers it again.
            int bg = 0;
            for (int i = 0; i < tileSize * tileSize; i++)
            {
                if (bgrValues[i * 4 + 3] != 0)
                {
                    bg++;
                }
            }
            // Unlike CreateJaldeTix, bg is never checked for zero, so every tile gets Data here,
            // even one that is fully transparent.
            if (TopRasterInfo != null)
            {
                var env = tile.Bound.Intersection(TopRasterInfo.Extent);
                if (env != null)
                {
                    var sRect = MultRaster2MBTiles.Envelope2Rect(TopRasterInfo, env);
                    var dRect = MultRaster2MBTiles.Envelope2Rect(tile.Bound, env, res);
                    byte[] mask = new byte[dRect.Width * dRect.Height];
                    CPLErr rr = TopRasterInfo.Dataset.GetRasterBand(1).ReadRaster(sRect.X, sRect.Y, sRect.Width, sRect.Height, mask,
                        dRect.Width, dRect.Height, 0, 0);
                    if (rr != CPLErr.CE_None)
                    {
                        throw new Exception(string.Format("读取Level:{0},Column:{1},Row:{2}的瓦片出错！", tile.Level, tile.Column, tile.Row));
                    }

                    for (int i = 0; i < dRect.Width; i++)
                    {
                        for (int j = 0; j < dRect.Height; j++)
                        {
                            try
                            {
                                int idx = (i + j * dRect.Width);
                                byte pixel = mask[idx];
                                if (pixel > 250) continue;
                                int i1 = dRect.X + i + (dRect.Y + j) * tileSize;
                                if (bgrValues[i1 * 4 + 3] != 0) bg--;
                                bgrValues[i1 * 4] = 255;
                                bgrValues[i1 * 4 + 1] = 255;
                                bgrValues[i1 * 4 + 2] = 255;
                                bgrValues[i1 * 4 + 3] = 0;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            using (MemoryStream s = new MemoryStream())
            {
                Bitmap bitmap = new Bitmap(tileSize, tileSize,
                               PixelFormat.Format32bppArgb);
                try
                {
                    BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    try
                    {
                        System.Runtime.InteropServices.Marshal.Copy(bgrValues, 0, bmpData.Scan0, bgrValues.Length);
                    }
                    finally
                    {
                        bitmap.UnlockBits(bmpData);
                    }
                    // Saved with the default JPEG encoder settings, not the quality 75 used by
                    // CreateJaldeTix.
                    if (ImageFormat.Jpeg.Equals(ImgFormat) || bg > tileSize * (tileSize - 1))
                    {
                        bitmap.Save(s, ImageFormat.Jpeg);
                    }
                    else
                    {
                        bitmap.Save(s, ImageFormat.Png);
                    }
                }
                finally
                {
                    bitmap.Dispose();
                }


                tile.Data = s.ToArray();
                tile.Resolution = res;
            }

        }
        /// <summary>
        /// Runs read on a new background thread, so the thread does not keep the process alive, and
        /// returns at once. The thread is kept in doThread for Dispose to abort.
        /// </summary>
        public void Dowork()
        {
            doThread = new Thread(read);
            doThread.IsBackground = true;
            doThread.Name = "读取图片线程" + Guid.NewGuid().ToString();
            doThread.Priority = ThreadPriority.Highest;
            doThread.Start();
        }
        /// <summary>
        /// Runs read on the caller's thread and returns only after the last batch has been sent to
        /// WriteDatabase.
        /// </summary>
        public void DoworkNoThread()
        {
            read();
        }
        /// <summary>
        /// Each tile goes into doneList whether it was drawn, skipped or threw. Errors are only
        /// printed, so a failed tile still reaches InsertDataRange with whatever Data it had.
        /// </summary>
        private void read()
        {
            foreach (var item in TileInfos)
            {

                try
                {
                    CreateJaldeTix(item);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("异常" + ex.Message);
                }
                finally
                {
                    doneList.Add(item);
                    // More than 20 means a batch of 21. For example, 50 tiles give batches of 21
                    // and 21 during the loop and 8 after it.
                    if (doneList.Count > 20)
                    {
                        WriteDatabase.InsertDataRange(doneList.ToArray());
                        doneList.Clear();
                    }
                }
            }
            if (doneList.Count > 0)
            {
                WriteDatabase.InsertDataRange(doneList.ToArray());
                doneList.Clear();
            }
            // The thread name is empty when run through DoworkNoThread.
            Console.WriteLine((doThread != null ? doThread.Name : "") + "结束");
        }

        /// <summary>
        /// Has the same effect as Dispose.
        /// </summary>
        public void Stop()
        {
            Dispose();
        }

        /// <summary>
        /// Aborts the worker thread and waits for it to end, so that no tile of a stopped cut is
        /// queued after the writer drops the queue; tiles queued but not written by then are lost.
        /// </summary>
        public void Dispose()
        {
            if (doThread != null)
            {
                try
                {
                    doThread.Abort();
                    doThread.Join();
                }
                catch
                {

                }
                finally
                {
                    doThread = null;
                }
            }

        }

        /// <summary>
        /// Like Dowork, but renders each tile with CreateJaldeTixBestResolution. It replaces
        /// doThread, so Dispose only reaches the thread started last.
        /// </summary>
        public void DoworkBestResolution()
        {
            doThread = new Thread(ReadBestResolution);
            doThread.IsBackground = true;
            doThread.Name = "读取图片线程" + Guid.NewGuid().ToString();
            doThread.Priority = ThreadPriority.Highest;
            doThread.Start();
        }
        /// <summary>
        /// Batches the same way as read. The closing message reads doThread.Name, which
        /// DoworkBestResolution sets before starting this method.
        /// </summary>
        private void ReadBestResolution()
        {
            foreach (var item in TileInfos)
            {

                try
                {
                    CreateJaldeTixBestResolution(item);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("异常" + ex.Message);
                }
                finally
                {
                    doneList.Add(item);
                    if (doneList.Count > 20)
                    {
                        WriteDatabase.InsertDataRange(doneList.ToArray());
                        doneList.Clear();
                    }
                }
            }
            if (doneList.Count > 0)
            {
                WriteDatabase.InsertDataRange(doneList.ToArray());
                doneList.Clear();
            }
            Console.WriteLine(doThread.Name + "结束");
        }
    }
}
