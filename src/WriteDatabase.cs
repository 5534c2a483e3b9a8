/*
 * Readers hand tiles to the static InsertDataRange from any thread. DoWorkLevel or BestDoWork then
 * starts a background writer that drains the shared queue in batches and writes each batch in one
 * transaction, using the SQL for the chosen database layout. The writer stops once it has taken
 * TileCount tiles. Conn and TileCount must be set before either start method is called, and Report
 * and Done are raised on the writer thread. Stop discards the queued tiles and wakes the writer,
 * which then closes the connection and returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading;

namespace Raster2JaldeTix
{
    /// <summary>
    /// Stores the tiles that the readers finish into the database on its own background thread.
    /// The queue is shared, so readers may hand tiles in before the writer exists.
    /// </summary>
    internal class WriteDatabase
    {
        /// <summary>
        /// Because the queue is static, every instance shares it, and tiles left over from one run
        /// are still there for the next unless Stop clears them.
        /// </summary>
        private static readonly Queue<TileInfo> queue = new Queue<TileInfo>();
        private Thread doThread;
        /// <summary>
        /// Only Stop sets this flag and nothing resets it, so if an instance is started again after
        /// a stop, its writer returns at the first wait.
        /// </summary>
        private volatile bool isStop = false;

        /// <summary>
        /// 数据库连接，关闭状态交给写入线程
        /// </summary>
        public SQLiteConnection Conn { get; set; }

        /// <summary>
        /// 瓦片总数，有无图片都会交进来一次
        /// </summary>
        public int TileCount { get; set; }

        /// <summary>
        /// 写入进度
        /// </summary>
        public event ProgressReport Report;

        /// <summary>
        /// 全部写入后发生
        /// </summary>
        public event EventHandler Done;

        /// <summary>
        /// 把做好的瓦片放进写入队列
        /// </summary>
        public static void InsertDataRange(TileInfo[] tiles)
        {
            lock (queue)
            {
                foreach (var item in tiles)
                {
                    queue.Enqueue(item);
                }
                // Wakes the writer if it is blocked in Monitor.Wait inside Work.
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>
        /// 按等级写入瓦片库
        /// </summary>
        public void DoWorkLevel()
        {
            // The index is created only after every row has been inserted, not before the inserts.
            Start("insert into tiles (zoom_level,tile_column,tile_row,tile_data) values(@zoom_level,@tile_column,@tile_row,@tile_data)",
                "CREATE INDEX tiles_index ON tiles (zoom_level,tile_column,tile_row);",
                (command, tile) =>
                {
                    command.Parameters.AddWithValue("@zoom_level", tile.Level);
                    command.Parameters.AddWithValue("@tile_column", tile.Column);
                    command.Parameters.AddWithValue("@tile_row", tile.Row);
                    command.Parameters.AddWithValue("@tile_data", tile.Data);
                });
        }

        /// <summary>
        /// 按范围和分辨率写入模型库
        /// </summary>
        public void BestDoWork()
        {
            // Passing null means the writer creates no index for this layout.
            Start("insert into tiles (xmin,ymin,xmax,ymax,resolution,tile_data) values(@xmin,@ymin,@xmax,@ymax,@resolution,@tile_data)",
                null,
                (command, tile) =>
                {
                    command.Parameters.AddWithValue("@xmin", tile.Bound.XMin);
                    command.Parameters.AddWithValue("@ymin", tile.Bound.YMin);
                    command.Parameters.AddWithValue("@xmax", tile.Bound.XMax);
                    command.Parameters.AddWithValue("@ymax", tile.Bound.YMax);
                    command.Parameters.AddWithValue("@resolution", tile.Resolution);
                    command.Parameters.AddWithValue("@tile_data", tile.Data);
                });
        }

        /// <summary>
        /// 停止写入，丢弃队列中的瓦片
        /// </summary>
        public void Stop()
        {
            isStop = true;
            lock (queue)
            {
                queue.Clear();
                Monitor.PulseAll(queue);
            }
        }

        private void Start(string insertSql, string indexSql, Action<SQLiteCommand, TileInfo> setValues)
        {
            doThread = new Thread(() => Work(insertSql, indexSql, setValues));
            doThread.IsBackground = true;
            doThread.Name = "写入数据库线程";
            doThread.Start();
        }

        /// <summary>
        /// Takes tiles until TileCount are taken, storing those with Data, then creates the index,
        /// closes the connection and raises Done. A stop ends it without Done.
        /// </summary>
        private void Work(string insertSql, string indexSql, Action<SQLiteCommand, TileInfo> setValues)
        {
            int done = 0;
            Conn.Open();
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(insertSql, Conn))
                {
                    // A TileCount of 0 skips the loop entirely, so the index is built and Done
                    // fires without the writer waiting for any tile.
                    while (done < TileCount)
                    {
                        List<TileInfo> tiles = new List<TileInfo>();
                        lock (queue)
                        {
                            // The loop checks again after each wake, because PulseAll from
                            // InsertDataRange or Stop can wake the writer while the queue is still
                            // empty.
                            while (queue.Count == 0 && !isStop)
                            {
                                Monitor.Wait(queue);
                            }
                            // Returning here still runs the finally block, which closes the
                            // connection, but Done is skipped.
                            if (isStop) return;
                            // Taking the whole queue at once keeps the lock short, so readers can
                            // keep enqueuing while the batch is being written.
                            tiles.AddRange(queue);
                            queue.Clear();
                        }
                        using (SQLiteTransaction transaction = Conn.BeginTransaction())
                        {
                            foreach (TileInfo tile in tiles)
                            {
                                // A tile without data still counts toward done, but no row is
                                // written for it.
                                if (tile.Data == null) continue;
                                command.Parameters.Clear();
                                setValues(command, tile);
                                command.ExecuteNonQuery();
                                // Drops the reference to the bytes once they are written.
                                tile.Data = null;
                            }
                            transaction.Commit();
                        }
                        // For example, with TileCount 100 and a batch of 30 tiles of which 5 are
                        // empty, done becomes 30 and Report is called with (100, 30), total first
                        // as ProgressReport declares.
                        done += tiles.Count;
                        if (Report != null) Report(TileCount, done);
                    }
                    if (indexSql != null)
                    {
                        // The parameters left over from the last insert are cleared before the
                        // same command is reused for the index.
                        command.Parameters.Clear();
                        command.CommandText = indexSql;
                        command.ExecuteNonQuery();
                    }
                }
            }
            finally
            {
                // The connection is closed after a normal finish, after a stop, and when an insert
                // throws.
                Conn.Close();
            }
            if (Done != null) Done(this, EventArgs.Empty);
        }
    }
}
