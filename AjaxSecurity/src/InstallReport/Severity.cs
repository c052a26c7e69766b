namespace AjaxSecurity.InstallReport
{
    /// <summary>
    /// How serious a cross-check discrepancy is: "Minor" | "Warning" | "Major",
    /// plus "None" for a clean pass.
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// None is declared last, giving it the highest value (3), so numeric comparisons rank it
        /// above Major.
        /// </summary>
        Minor,
        Warning,
        Major,
        None
    }
}
