/*
 * Tool item modes; DESIGN is zero, so an unset field of this type defaults to design mode.
 */
namespace TallaTor
{
    public enum TSITEM_MODE
    {
        DESIGN,               // 設計模式
        FLY,                     // 隨滑鼠游標產生的模式(工具列之中處於移動的模式)
        COMPOSITE,        // 群組模式(處於群組設計模式)
        DUMMY,              // 虛擬工具選項模式(用以取得界面資訊，不參與界面系統運作)
    }
}
