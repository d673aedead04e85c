/*
 * Prepares the shared key state and loads settings: Key1 is rebuilt from ResetKeys, the text
 * returned by a native bridge method and KeySuffix, then used to decrypt a settings response. Its
 * fields are written into Helper and activity state, and a mismatched identity or a newer required
 * version reports -1 at once. A second response, decrypted with freshly rebuilt keys, supplies
 * fixed-width numbers assigned to four named fields, after which folder names may be fetched.
 * Success reports 1; any failure reports 0 after the activity's bridge is replaced with a new
 * instance.
 */
#pragma warning disable 0219, 0169, 0105
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenleVan;

namespace Everywhere2
{
    class SettingsStep : Job
    {
        public class Defaults
        {
            public static string 쬜쬶 = Texts.쬒쭋();
            public static string 쬜쫲 = Texts.쬒쫵();
            /// <summary>
            /// Static initializers run in textual order, so 쬜쫲 is already set when this value is
            /// composed from it.
            /// </summary>
            public static string 쬜쬾 = Texts.쬵() + 쬜쫲 + Texts.쬒쬺();
            public static string 쬜쫝 = Texts.쬵();
            public static int 쬜쬅 = 7;
            public static string 쬜쬦 = Texts.쬒쫱();

            public static string 쬜쬹 = Texts.쬒쫥();
            public static string 쬜쫢 = Texts.쬵();
            public static int 쬜쬪 = 7;
            public static string 쬜쫧 = Texts.쬒쫱();
        }

        private MainActivity activity;
        public SettingsStep(MainActivity activity)
        {
            this.activity = activity;
        }
        public override void Execute()
        {
            // Stays 0 unless the second response decodes; the -1 outcomes are reported directly
            // and never reach the final callback.
            int result = 0;
            if (!activity.SkipLoading())
            {
                try
                {
                    string response;
                    int partLength = 0;
                    int partIndex = 0;

                    // Resetting first keeps Key1 from accumulating text from earlier runs before
                    // the bridge output is appended.
                    ResetKeys();

                    쬽.쫿 = string.Empty;
                    // Calls the first method found on the bridge source type, on activity.Bridge
                    // with Key2 to Key4 as arguments, and appends its converted result to Key1.
                    Helper.Append(Helper.Key1, Helper.NativeText(Helper.Invoke(Helper.MethodsTaking(Helper.Sources[int.Parse(Texts.BridgeIndex())], Texts.쫻()).ElementAt(0), this.activity.Bridge, new object[] { Helper.Key2, Helper.Key3, Helper.Key4 })));
                    Helper.Append(Helper.Key1, Helper.KeySuffix.ToString());
                    response = Helper.Call(null, null, new object[] { Helper.Lookup(Helper.Sources[int.Parse(Texts.쫻())], Texts.SettingsSource()), Helper.Call(activity, null, null), false }).ToString();
                    response = Helper.Unwrap(Helper.Decrypt(response, Helper.Key1.ToString(), Helper.Key2.ToString(), Helper.Key3.ToString(), Helper.Key4.ToString()));
                    // Fields 0 to 6 are read without length checks, so a shorter response throws
                    // and reports 0; fields 8 to 12 are optional and guarded by the array length.
                    string[] fields = response.Split(new string[] { Separators.Field }, StringSplitOptions.None);
                    Helper.Pins = fields[1].Split(new string[] { Separators.Value }, StringSplitOptions.None);
                    Helper.쭒쭌 = fields[2].Split(new string[] { Separators.Entry }, StringSplitOptions.None);
                    Helper.SetField(Helper.Sources[int.Parse(Texts.쫻())], Texts.쫽(), fields[5]);
                    Helper.SetField(Helper.Sources[int.Parse(Texts.쫻())], Texts.쬮(), fields[6]);
                    Helper.쭒쭆 = fields.Length > 8 ? fields[8] : Texts.쬪();
                    if (fields.Length > 9 && !string.IsNullOrEmpty(fields[9]))
                        this.activity.Hashes.AddRange(fields[9].Split('#'));
                    if (fields.Length > 10 && !string.IsNullOrEmpty(fields[10]))
                        this.activity.쭒쫢.AddRange(fields[10].Split('#'));
                    // Two flag characters where '1' means true, so "10" sets the first flag and
                    // clears the second.
                    if (fields.Length > 11 && fields[11].Length > 1)
                    {
                        this.activity.쭒쫧 = fields[11][0] == '1';
                        this.activity.쭒쭉 = fields[11][1] == '1';
                    }
                    if (fields.Length > 12)
                        Helper.쭒쬧 = fields[12] != Texts.쫠();
                    // An empty identity, the accepted identity or the activity's own identity
                    // passes; anything else returns with -1 and skips the bridge replacement at
                    // the end.
                    if (!string.IsNullOrEmpty(fields[3]) && fields[3] != Texts.AcceptedIdentity() && fields[3] != this.activity.Identity())
                    {
                        this.activity.OnSettings(-1);
                        return;
                    }
                    int version;
                    // A version field that is not a number passes this check.
                    if (int.TryParse(fields[4], out version) && version > AppInfo.Code)
                    {
                        this.activity.OnSettings(-1);
                        return;
                    }
                    Helper.ApplyFields(fields, this.activity);
                    // Field 0 serves as the lookup argument for the second request, so it must be
                    // read before any later reassignment of fields.
                    response = Helper.Call(null, null, new object[] { fields[0], Helper.Call(activity, null, null), false }).ToString();
                    ResetKeys();
                    Helper.Append(Helper.Key1, Helper.NativeText(Helper.Invoke(Helper.MethodsTaking(Helper.Sources[int.Parse(Texts.BridgeIndex())], Texts.쫻()).ElementAt(0), this.activity.Bridge, new object[] { Helper.Key2, Helper.Key3, Helper.Key4 })));
                    Helper.Append(Helper.Key1, Helper.KeySuffix.ToString());
                    response = Helper.Unwrap(Helper.Decrypt(response, Helper.Key1.ToString(), Helper.Key2.ToString(), Helper.Key3.ToString(), Helper.Key4.ToString()));
                    if (!string.IsNullOrEmpty(response))
                    {
                        // The first two characters give the width of each number; with width 5,
                        // the four names receive the values at offset, offset+5, offset+10 and
                        // offset+15, since partIndex advances once per callback.
                        partLength = int.Parse(response.Substring(0, 2));
                        partIndex = 0;
                        Helper.ForEach(new string[] { Texts.쬒쬶(), Texts.ScheduleSource(), Texts.쬒쬅(), Texts.FolderSource() }, name =>
                        {
                            Type type = Helper.Sources[int.Parse(Texts.쫻())];
                            int offset = int.Parse(Texts.PartOffset());
                            Helper.SetField(type, name, long.Parse(response.Substring(offset + partLength * partIndex++, partLength)).ToString());
                        }
                        );
                        try
                        {
                            // Runs only when either folder is missing, and its own catch keeps a
                            // failure here from undoing the success result.
                            if (!Directory.Exists(MainActivity.ListDir) || !Directory.Exists(MainActivity.OutputDir))
                            {
                                fields = Helper.Unwrap(Helper.Decrypt(Helper.Call(null, null, new object[] { Helper.Lookup(Helper.Sources[int.Parse(Texts.쫻())], Texts.FolderSource()), Helper.Call(activity, null, null), false }).ToString(), Helper.Key1.ToString(), Helper.Key2.ToString(), Helper.Key3.ToString(), Helper.Key4.ToString())).Split(new string[] { Texts.FieldSeparator() }, StringSplitOptions.RemoveEmptyEntries);
                                fields = fields[1].Split(new string[] { Texts.ValueSeparator() }, StringSplitOptions.RemoveEmptyEntries);
                                MainActivity.쭒쬢 = fields[0].Replace(Texts.쬼(), Texts.쬠());
                                MainActivity.쭒쫣 = fields[1].Replace(Texts.쬼(), Texts.쬠());
                            }
                        }
                        catch (Exception)
                        {
                        }
                        result = 1;
                    }
                }
                catch (Exception)
                {
                    result = 0;
                }
            }
            // Also reached when loading is skipped, because result keeps its initial 0.
            if (result == 0)
            {
                // On failure, the bridge is replaced with a fresh instance before reporting.
                this.activity.Bridge?.Dispose();
                this.activity.Bridge = new NativeBridge();
                this.activity.Bridge.Compute(0, 0);
            }
            this.activity.OnSettings(result);
        }
        /// <summary>
        /// Only Key1 and Key4 are reset; Key2 and Key3 keep their contents and are still passed to
        /// the bridge method and to Decrypt.
        /// </summary>
        public static void ResetKeys()
        {
            Helper.Reset(Helper.Key1, Texts.쬵());
            Helper.Reset(Helper.Key4, Texts.쬵());
        }
    }
}
