namespace System.Windows.Forms
{
    /// <summary>
    /// PARSEACTION: the kind of parsing IInternetProtocolInfo.ParseUrl is asked to do.
    /// </summary>
    public enum ParseAction
    {
        Canonicalize = 1,
        Friendly = 2,
        SecurityUrl = 3,
        RootDocument = 4,
        Document = 5,
        Anchor = 6,
        EncodeIsUnescape = 7,
        DecodeIsEscape = 8,
        PathFromUrl = 9,
        UrlFromPath = 10,
        Mime = 11,
        Server = 12,
        Schema = 13,
        Site = 14,
        Domain = 15,
        Location = 16,
        SecurityDomain = 17,
        Escape = 18,
        Unescape = 19
    }
}
