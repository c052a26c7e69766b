#pragma warning disable
using System;

static partial class ThisAssembly
{
    /// <summary>Represents the build configuration. i.e. Debug, Release, etc.</summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>The file version of the current project.</summary>
    internal const string AssemblyFileVersion = "1.1.0.0";
    /// <summary>The informational version of the current project.</summary>
    /// <remarks>
    /// Any valid NuGet version identifier, conforming to the Semantic Versioning standard.
    /// </remarks>
    internal const string AssemblyInformationalVersion = "1.1.0+82c80c4a6f";
    /// <summary>The long version of the current project, in the form {major}.{minor}.{build}.{revision}.</summary>
    internal const string AssemblyVersion = "1.1.0.0";
    /// <summary>Represents the name of the current project.</summary>
    internal const string AssemblyName = "Ajax.Library";
    /// <summary>Represents the root namespace of the project, based on the name of the project where ANY separator becomes a dot.</summary>
    internal const string RootNamespace = "Ajax.Library";
    /// <summary>The SHA-1 Git commit identifier for the source code used to build this assembly.</summary>
    internal const string GitCommitId = "82c80c4a6fbc452cbc9062f75acfede934703a68";
    /// <summary>The UTC timestamp of the commit identifier in Git.</summary>
    internal static readonly DateTime GitCommitDate = new DateTime(638979476800000000, DateTimeKind.Utc);
    /// <summary>The UTC timestamp of the author date for the commit identifier in Git.</summary>
    internal static readonly DateTime GitCommitAuthorDate = new DateTime(638979476800000000, DateTimeKind.Utc);
    /// <summary>Indicates whether the package is a tagged pre-release.</summary>
    internal const bool IsPrerelease = false;
    /// <summary>Indicates whether it was published to NuGet.org, based on whether it had custom constants or not.</summary>
    internal const bool IsPublicRelease = false;
}
