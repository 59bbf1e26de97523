// Stand-in for PCmover.Tools. The encryption that a policy keeps its serial number in is not
// here, so Decrypt reads no serial number from a policy: the user types it in. The licence
// types that the validation server names are not known here either: a type reads as its number.
namespace PCmover.Tools
{
    public static class Encryptor
    {
        public static string Decrypt(string cipherText, bool useFips) => string.Empty;
    }

    public enum ValidateType
    {
    }
}
