namespace Ajax.Utility
{
    /// <summary>
    /// Device commands; the name is sent as the command text.
    /// </summary>
    public enum AjaxCommandTypes
    {
        BypassOn,
        BypassDisable
    }
}
