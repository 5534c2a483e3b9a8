using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using Xunit;

// One cut at a time: the writer's queue is shared, and the control tests share one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Raster2JaldeTix.Tests
{
    /// <summary>
    /// Paths of the shipped test data (tests/data: 200 m square RGB raster at 1 m in UTM 50N, a
    /// paletted, a non-square, an edge and two Float32 rasters, three polygons in a shapefile, an
    /// empty GeoJSON layer and one with a feature without geometry, two layers in a GeoPackage
    /// named .mdb) and readers of written tile databases.
    /// </summary>
    internal static class TestData
    {
        public static string Path(string name)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        public static string NewOutput(string ext = ".jaldetix")
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "r2j-tests");
            Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, Guid.NewGuid().ToString("N") + ext);
        }

        /// <summary>
        /// Rows of a query, each as its column values.
        /// </summary>
        public static List<object[]> Query(string file, string sql)
        {
            var rows = new List<object[]>();
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public static Bitmap Decode(object blob)
        {
            return new Bitmap(new MemoryStream((byte[])blob));
        }
    }
}
