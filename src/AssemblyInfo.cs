internal static class AssemblyInfo
{
    public const string AssemblyVersion = "3.0.0.310";

    /// <summary>
    /// Matches the last field of AssemblyVersion.
    /// </summary>
    public const int VersionCode = 310;
}
