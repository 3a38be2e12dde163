namespace PhotoService;

[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The version of the build system used to create this assembly (e.g. "3.4.255+ge7facb4809")
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.2.0.1+293372afd5";

    /// <summary>
    /// The commit ID used to build this assembly.
    /// </summary>
    internal const string GitCommitId = "293372afd5daee050bdc609ecb3e64202728b537";

    /// <summary>
    /// The date of the commit used to build this assembly.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(638947456970000000L, System.DateTimeKind.Utc);

    /// <summary>
    /// A value indicating whether this is a prerelease build.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// A value indicating whether this is a public release build.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <inheritdoc cref="NerdbankGitVersioningConstants.AssemblyConfiguration"/>
    internal const string AssemblyConfiguration = "Release";

    /// <inheritdoc cref="NerdbankGitVersioningConstants.AssemblyName" />
    internal const string AssemblyName = "PhotoService";

    /// <inheritdoc cref="NerdbankGitVersioningConstants.RootNamespace" />
    internal const string RootNamespace = "PhotoService";

    /// <inheritdoc cref="NerdbankGitVersioningConstants.AssemblyVersion" />
    internal const string AssemblyVersion = "2.2.0.0";

    /// <inheritdoc cref="NerdbankGitVersioningConstants.AssemblyFileVersion" />
    internal const string AssemblyFileVersion = "2.2.0.1";

    /// <inheritdoc cref="NerdbankGitVersioningConstants.AssemblyTitle" />
    internal const string AssemblyTitle = "PhotoService";
}
