namespace ServerHelper.Structs
{
    /// <summary>
    /// 失败参数
    /// </summary>
    public class FailParam : ParamBase
    {
        // 附件内部的显示名由 ParamBase.AttachmentDisplayName 保存
    }
}
