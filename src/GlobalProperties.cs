namespace QRenderAutoUpdater
{
    /// <summary>
    /// 全局属性：启动参数传入的更新地址（版本目录的 URL）
    /// </summary>
    public static class GlobalProperties
    {
        public static string updateUrl;
    }
}
