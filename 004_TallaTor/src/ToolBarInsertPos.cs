namespace TallaTor
{
    /// <summary>
    /// 能用於操縱ComboBoxEx 等 組合工具選單 進行目標設定的項目
    /// </summary>
    public enum ToolBarInsertPos
    {
        /// <summary>
        /// UNKNOWN is -1, so INSERT_FRONT is 0 and is the default of an unset field.
        /// </summary>
        UNKNOWN = -1,               // 尚未指定
        INSERT_FRONT,            // 將新項目插入在確認項目之前(物理空間的不一定)
        INSERT,                       // 將新項目插入在確認項目底下
    }
}
