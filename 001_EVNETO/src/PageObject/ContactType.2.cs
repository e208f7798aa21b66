namespace EVNETO.PageObject
{
    /// <summary>
    /// NULL is an ordinary member with value 0, not a null reference.
    /// </summary>
    public enum ContactType
    {
        NULL,
        SA_NO,
        SB_NC,
        XA_XNO,
        XB_XNC
    }
}
