using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Everywhere2;
using Square.OkHttp3;

namespace FenleVan
{
    /// <summary>
    /// The app's one static helper class: reflection, fetching, the settings cipher, local paths and
    /// the values that the settings step stores.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The types whose static members the app reads and sets by name, picked by index.
        /// </summary>
        public static Type[] Sources = { typeof(Config), typeof(AppInfo), typeof(NativeBridge), typeof(SettingsStep.Defaults) };
        /// <summary>
        /// The four key parts. Key2 to Key4 are the buffers that the native decode fills; Key1 collects
        /// the text that it returns.
        /// </summary>
        public static StringBuilder Key1 = new StringBuilder(64);
        public static StringBuilder Key2 = new StringBuilder(64);
        public static StringBuilder Key3 = new StringBuilder(64);
        public static StringBuilder Key4 = new StringBuilder(64);
        public static object KeySuffix = Config.Value1;
        public static string[] Pins = new string[0];
        public static string[] 쭒쭌;
        public static string 쭒쭆;
        public static bool 쭒쬧;
        public static long ClientTimeout = 30;
        public static IList<Protocol> ClientProtocols = new List<Protocol> { Protocol.Http11 };

        /// <summary>
        /// With a target, returns the target's HTTP client (its getHttp()). Without one, fetches
        /// args[0] from the current server with the client in args[1] and returns the body's text.
        /// </summary>
        public static object Call(object target, Type type, object[] args)
        {
            if (target != null)
                return Invoke((type ?? target.GetType()).GetMethod(nameof(Downloader.getHttp)), target, args);
            Request request = new Request.Builder().Url(Config.Server() + args[0]).Get().Build();
            return ((OkHttpClient)args[1]).NewCall(request).Execute().Body().String();
        }

        public static object Lookup(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Sets a static field by name, converting the text to the field's type.
        /// </summary>
        public static void SetField(Type type, string name, string value)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            field.SetValue(null, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The type's own public instance methods that take as many parameters as the text says.
        /// </summary>
        public static IEnumerable<MethodInfo> MethodsTaking(Type type, string count)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(method => method.GetParameters().Length == int.Parse(count));
        }

        public static MethodInfo FindMethod(Type type, string name)
        {
            return type.GetMethod(name);
        }

        public static object Invoke(MethodInfo method, object target, object[] args)
        {
            return method.Invoke(target, args);
        }

        public static void ForEach<T>(T[] items, Action<T> action)
        {
            Array.ForEach(items, action);
        }

        /// <summary>
        /// AES-CBC over Base64 text. The key is the SHA-256 of the first two parts and the IV the MD5
        /// of the last two. Text that is not Base64 or not padded right throws.
        /// </summary>
        public static string Decrypt(string text, string first, string second, string third, string fourth)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(first + second));
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), MD5.HashData(Encoding.UTF8.GetBytes(third + fourth))));
            }
        }

        /// <summary>
        /// The text after Config.Prefix, or an empty string when the prefix is absent.
        /// </summary>
        public static string Unwrap(string text)
        {
            int start = text.Find(Config.Prefix);
            return start < 0 ? string.Empty : text.Cut(start + Config.PrefixLength);
        }

        /// <summary>
        /// A path in the app's own folder.
        /// </summary>
        public static string LocalPath(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), name);
        }

        public static string DecodeBytes(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }

        public static void Save(object value, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, value.ToString());
        }

        public static OkHttpClient.Builder CreateBuilder(long timeout, IList<Protocol> protocols)
        {
            return new OkHttpClient.Builder().ReadTimeout(timeout, Java.Util.Concurrent.TimeUnit.Seconds).Protocols(protocols);
        }

        public static OkHttpClient CreateClient(OkHttpClient.Builder builder)
        {
            return builder.Build();
        }

        public static void Reset(StringBuilder builder, string value)
        {
            builder.Clear().Append(value);
        }

        public static void Append(StringBuilder builder, string value)
        {
            builder.Append(value);
        }

        /// <summary>
        /// The text behind a native char*.
        /// </summary>
        public static string NativeText(object pointer)
        {
            return Marshal.PtrToStringAnsi((IntPtr)pointer);
        }

        /// <summary>
        /// Applies the settings fields that only the app's text uses: field 7, split on '#', updates
        /// AppText's parts.
        /// </summary>
        public static void ApplyFields(string[] fields, MainActivity activity)
        {
            if (fields.Length > 7 && !string.IsNullOrEmpty(fields[7]))
                AppText.UpdateParts(fields[7].Split('#').ToList());
        }

        /// <summary>
        /// Copies a bundled asset to a local file.
        /// </summary>
        public static void CopyAsset(Stream asset, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (asset)
            using (FileStream file = File.Create(path))
                asset.CopyTo(file);
        }

        /// <summary>
        /// The digits of an item's third field.
        /// </summary>
        public static string Digits(string text)
        {
            return new string(text.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// Everything but the digits of an item's third field.
        /// </summary>
        public static string NonDigits(string text)
        {
            return new string(text.Where(c => !char.IsDigit(c)).ToArray());
        }

        /// <summary>
        /// A code shown in capitals.
        /// </summary>
        public static string Upper(string code)
        {
            return code.ToUpperInvariant();
        }

        /// <summary>
        /// A word shown with a capital first letter.
        /// </summary>
        public static string TitleCase(string word)
        {
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(word.ToLowerInvariant());
        }
    }
}
