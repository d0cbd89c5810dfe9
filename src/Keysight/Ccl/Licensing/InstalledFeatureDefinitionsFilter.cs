namespace Keysight.Ccl.Licensing
{
    /// <summary>
    /// Specifies the installed feature filter
    /// </summary>
    public enum InstalledFeatureDefinitionsFilter
    {
        /// <summary>
        /// LocalOnly and LegacyOnly narrow the result, while All applies no filter.
        /// </summary>
        All,
        LocalOnly,
        LegacyOnly
    }
}
