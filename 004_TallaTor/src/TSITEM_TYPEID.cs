/*
 * Tool item kinds, with UNKNOWN at -1, so an uninitialised field (value zero) reads as BUTTON
 * rather than UNKNOWN and must be set explicitly.
 */
namespace TallaTor
{
    public enum TSITEM_TYPEID
    {
        UNKNOWN = -1,           // 未設定
        BUTTON,
        COMBOBOX,
        DROPDOWNBUTTON,
        LABEL,
        MENUITEM,               // 選單分段
        PROGRESSBAR,         // 進度條
        SEPARATOR,             // 頁籤分隔
        SPLITBUTTON,           // 分離式按鈕
        STATUSLABEL,          // 狀態列標籤
        TEXTBOX,                  // 信息箱
    }
}
