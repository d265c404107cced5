/*
 * Selects how file contents are stored: plain, Base64 text, or AES encrypted.
 */
namespace Syromex.AppFramework.Common
{
    public enum FileEncryptAlgorithm
    {
        None,
        Base64,
        AES
    }
}
