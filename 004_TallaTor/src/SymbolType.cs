/*
 * Two kinds of insertion symbol; INSERT is zero, so it is the enum's default value.
 */
namespace TallaTor
{
    public enum SymbolType
    {
        INSERT,     // 插入符號
        REPLACE,    // 取代成為插入鍵
    }
}
