namespace AjaxSecurity.Diagnostics
{
    /// <summary>
    /// Outcome of a single diagnostics check.
    /// </summary>
    public enum CheckStatus
    {
        /// <summary>
        /// Values follow declaration order, Pass = 0 to Skip = 3. Reordering changes the numeric
        /// values.
        /// </summary>
        Pass,
        Warn,
        Fail,
        Skip
    }
}
