namespace Star.Reporting.Core
{
    /// <summary>
    /// 运行时资源缩略信息
    /// </summary>
    public class RuntimeAssetThumbnail
    {
    }
}
