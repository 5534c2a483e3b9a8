namespace Raster2JaldeTix
{
    /// <summary>
    /// 生成瓦片进度：总数和已完成数
    /// </summary>
    public delegate void ProgressReport(int total, int done);

    /// <summary>
    /// 切图进度：已完成数和总数
    /// </summary>
    public delegate void CutReport(int done, int total);

    /// <summary>
    /// 切图结束：结束时间和耗时秒数
    /// </summary>
    public delegate void CutDown(System.DateTime time, double seconds);

    /// <summary>
    /// 建议的切片文件名
    /// </summary>
    public delegate void SetCutFileName(string fileName);

    /// <summary>
    /// 比较瓦片
    /// </summary>
    public delegate bool CompareTileInfo(TileInfo tileInfo);
}
