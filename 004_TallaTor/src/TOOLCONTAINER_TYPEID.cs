namespace TallaTor
{
    public enum TOOLCONTAINER_TYPEID
    {
        /// <summary>
        /// UNKNOWN is -1 and the rest count from 0 in declared order. Inserting a member renumbers
        /// all that follow, so any stored numbers would shift.
        /// </summary>
        UNKNOWN = -1,                    // 未設定 型態
        CONTEXTMENU,                // 右鍵選單類型
        DROPDOWNBUTTON,         // 下拉選單按鈕類型
        FLEXMENU,                       // 機動選單類型
        RIBBONMENU,                   // 夾層選單類型
        RIBBONMENUCATEGORY, // 夾層選單分類類型
        RIBBONMENUCATEGORYSTRIP, // 夾層選單分類切板類型
        RIBBONMENUTAB,              // 夾層選單分類類型(新版 Ribbon架構)
        SPLITBUTTON,                    // 分離式按鈕類型
        SUBMENU,                            // 次選單類型
        TASKGROUP,                     // 工作群組類型
        TOOLBAR                           // 工具列類型
    }
}
