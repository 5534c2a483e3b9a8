namespace Raster2JaldeTix
{
    /// <summary>
    /// 保存方式
    /// </summary>
    public enum EnumSaveType
    {
        /// <summary>
        /// 按等级保存到瓦片库
        /// </summary>
        Level,
        /// <summary>
        /// 按分辨率保存到模型库
        /// </summary>
        Resolution
    }
}
