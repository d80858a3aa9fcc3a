namespace TallaTor
{
    /// <summary>
    /// 工具列所屬Parent的類型
    /// </summary>
    public enum TOOLBAR_PARENT_TYPE
    {
        /// <summary>
        /// There is no unknown member, so an unset field defaults to MDIFRAME, value 0.
        /// </summary>
        MDIFRAME,          // 來自 MDI Frame的工具列
        PANEL,                // 來自 工作面板
        DOCUMENT             // 來自 文件面板
    }
}
