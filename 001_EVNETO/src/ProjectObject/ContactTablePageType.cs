namespace EVNETO.ProjectObject
{
    /// <summary>
    /// 接点表の表示区分（CONF_Common の ContactTablePageType）
    /// </summary>
    public enum ContactTablePageType
    {
        /// <summary>表示しない</summary>
        None = 0,
    }
}
