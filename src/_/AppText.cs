using System.Collections.Generic;
using System.Linq;

namespace 쫟
{
    public static class AppText
    {
        public const string Bullet = "•";

        /// <summary>
        /// Overrides stored parts position by position; a null or empty entry leaves the stored
        /// part at that index unchanged.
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
                        // Past the stored count, entries are appended. A blank entry there is
                        // skipped, so later entries land one index lower than in the input.
                        Parts.Add(parts[i]);
                    }
                }
            }
        }

        public static string BuildText()
        {
            // Whitespace-only parts are stored by UpdateParts but dropped here, so they never
            // produce an empty item between separators.
            return b.at.쭁() + string.Join(b.at.쭍(), Parts.Where(part => !string.IsNullOrEmpty(part.Trim())));
        }

        public static int Count = 6;
        public static string Text1 = b.at.쫨();
        public static string Text2 = b.at.쬿();
        public static string Text3 = b.at.쬐();
        public static string Text4 = b.at.쭗();
        public static string Text5 = b.at.쬑();
        public static string Text6 = b.at.쫹();
        public static string Text7 = b.at.쬞();
        public static string Text8 = b.at.쭈();
        public static string Text9 = b.at.쬘();
        public static string Text10 = b.at.쬣();
        public static string Text11 = b.at.쫸();

        private static List<string> Parts = new List<string>
        {
            b.at.쬜(),
            b.at.쬚(),
            b.at.쬖(),
            b.at.쫦(),
            b.at.쬊()
        };
    }
}
