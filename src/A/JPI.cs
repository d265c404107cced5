/*
 * Names None, Base64 and AES as the values 0, 1 and 2, which makes None the default.
 */
namespace A
{
    public enum JPI
    {
        None,
        Base64,
        AES
    }
}
