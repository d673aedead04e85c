using System.Collections.Generic;
using System.Linq;

namespace Everywhere2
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
            return Texts.쭁() + string.Join(Texts.쭍(), Parts.Where(part => !string.IsNullOrEmpty(part.Trim())));
        }

        public static int Count = 6;
        public static string Text1 = Texts.쫨();
        public static string Text2 = Texts.쬿();
        public static string Text3 = Texts.쬐();
        public static string Text4 = Texts.쭗();
        public static string Text5 = Texts.쬑();
        public static string Text6 = Texts.쫹();
        public static string Text7 = Texts.쬞();
        public static string Text8 = Texts.쭈();
        public static string Text9 = Texts.쬘();
        public static string Text10 = Texts.쬣();
        public static string Text11 = Texts.쫸();

        private static List<string> Parts = new List<string>
        {
            Texts.쬜(),
            Texts.쬚(),
            Texts.쬖(),
            Texts.쫦(),
            Texts.쬊()
        };
    }
}
