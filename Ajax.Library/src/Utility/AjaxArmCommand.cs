namespace Ajax.Utility
{
    /// <summary>
    /// Hub and group arming commands; the name is sent as the command text.
    /// </summary>
    public enum AjaxArmCommand
    {
        Arm,
        Disarm,
        NightModeOn,
        NightModeOff
    }
}
