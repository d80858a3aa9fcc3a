namespace TallaTor
{
    /// <summary>
    /// LICENSE_UNKNOWN is -1, so LICENSE_SUCCESS is 0 and each later value counts up by one in
    /// order; inserting a member renumbers the rest.
    /// </summary>
    public enum LICENSE_STATUS
    {
        LICENSE_UNKNOWN = -1,       // 可能是程式檔遭到變更，造成無法取得授權資訊
        LICENSE_SUCCESS,            // 授權成功
        TRIAL_VERSION_VALID,        // 試用期間
        TRIAL_VERSION_EXPIRED,      // 試用期到期
        LICENSE_USED_COUNT_EXCEED_MAX,  // 授權碼到期(合法使用已達授權上限)
        LICENSE_KEY_INVALID,        // 授權碼格式不正確
        LICENSE_INVALIDMACHINE,     // 非法機器
        LICENSE_KEY_NOT_FOUND,      // 在授權伺服器資料庫裡沒有這授權碼
        LICENSE_VALIDLICENSE_KEY_BUT_NOT_REGISTERED,  // 合法授權碼 但沒在伺服器裡註冊
        FAIL_CONNECT_SERVER,       // 檢查授權碼，但無法連上驗證伺服器
    }
}
