namespace System.Windows.Forms
{
    /// <summary>
    /// QUERYOPTION: what IInternetProtocolInfo.QueryInfo is asked about a URL.
    /// </summary>
    public enum QueryOption
    {
        ExpirationDate = 1,
        TimeOfLastChange = 2,
        ContentEncoding = 3,
        ContentType = 4,
        Refresh = 5,
        Recombine = 6,
        CanNavigate = 7,
        UsesNetwork = 8,
        IsCached = 9,
        IsInstalledEntry = 10,
        IsCachedOrMapped = 11,
        UsesCache = 12,
        IsSecure = 13,
        IsSafe = 14
    }
}
