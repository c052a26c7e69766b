namespace Ajax.Utility
{
    /// <summary>
    /// Role sent with a login; its name is sent as the userRole text.
    /// </summary>
    public enum AjaxUserTypes
    {
        User
    }
}
