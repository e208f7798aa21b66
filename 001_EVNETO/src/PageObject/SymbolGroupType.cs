namespace EVNETO.PageObject
{
    /// <summary>
    /// Device is value 0 and so is the default of an unset field.
    /// </summary>
    public enum SymbolGroupType
    {
        Device,
        Primary,
        Group,
        Normal,
        /// <summary>
        /// No group type; never stored, so it has no code in SymbolGroupTypeExt.
        /// </summary>
        NULL,
    }
}
