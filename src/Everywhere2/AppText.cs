/*
 * Keeps an ordered, editable list of text parts seeded from Texts and joins them into one string.
 * UpdateParts changes that shared list and BuildText reads it, so text built after an update
 * reflects the change.
 */
using System.Collections.Generic;
using System.Linq;

namespace Everywhere2
{
    public static class AppText
    {
        public const string Bullet = "•";

        /// <summary>
        /// Overwrites by index and appends past the end, skipping null or empty entries. With five
        /// parts, ["a", "", "c"] changes parts 0 and 2 only, and an empty entry past the end shifts
        /// later entries down.
        /// </summary>
        public static void UpdateParts(List<string> parts)
        {
            for (int i = 0; i < parts.Count; i++)
            {
                if (!string.IsNullOrEmpty(parts[i]))
                {
                    if (i < Parts.Count)
                    {
                        Parts[i] = parts[i];
                    }
                    else
                    {
                        Parts.Add(parts[i]);
                    }
                }
            }
        }

        public static string BuildText()
        {
            // Whitespace-only parts are dropped before joining, and the prefix is added even when
            // no part remains.
            return Texts.TextPrefix() + string.Join(Texts.TextSeparator(), Parts.Where(part => !string.IsNullOrEmpty(part.Trim())));
        }

        public static int Count = 6;
        public static string Text1 = Texts.Text1();
        public static string Text2 = Texts.Text2();
        public static string Text3 = Texts.Text3();
        public static string Text4 = Texts.Text4();
        public static string Text5 = Texts.Text5();
        public static string Text6 = Texts.Text6();
        public static string Text7 = Texts.Text7();
        public static string Text8 = Texts.Text8();
        public static string Text9 = Texts.Text9();
        public static string Text10 = Texts.Text10();
        public static string Text11 = Texts.Text11();

        private static List<string> Parts = new List<string>
        {
            Texts.Part1(),
            Texts.Part2(),
            Texts.Part3(),
            Texts.Part4(),
            Texts.Part5()
        };
    }
}
