/// <summary>
/// Exposes build metadata as internal constants: configuration, the file, informational and
/// assembly versions, assembly name, commit id, release flags and root namespace. The commit time
/// is static readonly and in UTC because a DateTime cannot be const.
/// </summary>
internal static class ThisAssembly {
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "2.7.3.0";
    internal const string AssemblyInformationalVersion = "2.7.3+d421c6d842";
    internal const string AssemblyName = "SELLEVAN.Chome.Ajax.Security";
    internal const string AssemblyVersion = "2.7.0.0";
    internal const string GitCommitId = "d421c6d84250afdbf096a49c8ffed3aca9a55b2a";
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(2026, 9, 1, 15, 12, 4, System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "AjaxSecurity";
}
