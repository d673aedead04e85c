/*
 * Instance accessors for entries 87 to 106 of StringTable.cache, the range after
 * Everywhere2.Strings, reached through the shared Values object. MainActivity turns listDir and
 * outputPrefix into local paths with Helper.LocalPath once, in its static field initializers.
 */
using StringData;

namespace FenleVan
{
    public class Strings
    {
        /// <summary>
        /// Inside namespace Everywhere2 the bare name Strings binds to Everywhere2.Strings, so code
        /// there must write FenleVan.Strings to reach this instance.
        /// </summary>
        public static Strings Values = new Strings();

        public string baseAddress() { return StringTable.cache[87]; }
        public string streamSuffix() { return StringTable.cache[88]; }
        public string streamScheme() { return StringTable.cache[89]; }
        public string tempFile() { return StringTable.cache[90]; }
        public string chunkName() { return StringTable.cache[91]; }
        public string sourceIndex() { return StringTable.cache[92]; }
        public string sourceName() { return StringTable.cache[93]; }
        public string recordSeparator() { return StringTable.cache[94]; }
        public string fieldSeparator() { return StringTable.cache[95]; }
        public string urlPlaceholder() { return StringTable.cache[96]; }
        public string urlValue() { return StringTable.cache[97]; }
        public string listDir() { return StringTable.cache[98]; }
        public string pathSeparator() { return StringTable.cache[99]; }
        public string entryPrefix() { return StringTable.cache[100]; }
        public string entrySuffix() { return StringTable.cache[101]; }
        public string cachePrefix() { return StringTable.cache[102]; }
        public string separator() { return StringTable.cache[103]; }
        public string outputPrefix() { return StringTable.cache[104]; }
        public string videoExtension() { return StringTable.cache[105]; }
        public string userAgent() { return StringTable.cache[106]; }
    }
}
