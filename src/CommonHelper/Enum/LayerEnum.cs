namespace CommonHelper.Enum
{
    /// <summary>
    /// 日志所在的层
    /// </summary>
    public enum LayerEnum
    {
        Model,
    }
}
