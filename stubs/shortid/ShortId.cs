// Stand-in for the shortid package (not served here): ShortId.Generate() gives a short unique id of [A-Za-z0-9_-].
// It starts with a letter, as the ids become DOM ids, CSS classes and JS keys. Written from the callers only.
using System.Security.Cryptography;

namespace shortid
{
    public static class ShortId
    {
        const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static string Generate()
            => RandomNumberGenerator.GetString(Letters, 1) + RandomNumberGenerator.GetString(Letters + "0123456789_-", 11);
    }
}
