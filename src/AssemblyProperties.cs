internal static class AssemblyProperties
{
    /// <summary>
    /// The branch is kept separately from the numeric version strings.
    /// </summary>
    public const string AssemblyBranch = "2025.2";
    public const string AssemblyVersion = "5.83.0.2";
    public const string AssemblyFileVersion = "5.83.0.2";
}
