/*
 * Static accessors for entries 0 to 51 of StringTable.cache, one method per index in order, with
 * no logic beyond the read. Separators copies four of them into static fields when that class is
 * first touched, so those four are fixed from then on while every other method here reads the
 * table on each call.
 */
using StringData;

namespace Everywhere2
{
    /// <summary>
    /// A static class with no instance, so callers write Texts.Method() directly, as Separators
    /// does.
    /// </summary>
    static class Texts
    {
        /// <summary>
        /// Index 0 opens the range; the indexes rise by one per method down to EntrySeparator at
        /// 51, and Everywhere2.Strings carries on at 52, so inserting an entry in the table shifts
        /// every later method.
        /// </summary>
        public static string TextPrefix() { return StringTable.cache[0]; }
        public static string TextSeparator() { return StringTable.cache[1]; }
        public static string Text1() { return StringTable.cache[2]; }
        public static string Text2() { return StringTable.cache[3]; }
        public static string Text3() { return StringTable.cache[4]; }
        public static string Text4() { return StringTable.cache[5]; }
        public static string Text5() { return StringTable.cache[6]; }
        public static string Text6() { return StringTable.cache[7]; }
        public static string Text7() { return StringTable.cache[8]; }
        public static string Text8() { return StringTable.cache[9]; }
        public static string Text9() { return StringTable.cache[10]; }
        public static string Text10() { return StringTable.cache[11]; }
        public static string Text11() { return StringTable.cache[12]; }
        public static string Part1() { return StringTable.cache[13]; }
        public static string Part2() { return StringTable.cache[14]; }
        public static string Part3() { return StringTable.cache[15]; }
        public static string Part4() { return StringTable.cache[16]; }
        public static string Part5() { return StringTable.cache[17]; }
        public static string 쬒쭋() { return StringTable.cache[18]; }
        public static string 쬒쫵() { return StringTable.cache[19]; }
        public static string 쬵() { return StringTable.cache[20]; }
        public static string 쬒쬺() { return StringTable.cache[21]; }
        public static string 쬒쫱() { return StringTable.cache[22]; }
        public static string 쬒쫥() { return StringTable.cache[23]; }
        public static string BridgeIndex() { return StringTable.cache[24]; }
        public static string 쫻() { return StringTable.cache[25]; }
        public static string SettingsSource() { return StringTable.cache[26]; }
        public static string 쫽() { return StringTable.cache[27]; }
        public static string 쬮() { return StringTable.cache[28]; }
        public static string 쬪() { return StringTable.cache[29]; }
        public static string 쫠() { return StringTable.cache[30]; }
        public static string AcceptedIdentity() { return StringTable.cache[31]; }
        public static string 쬒쬶() { return StringTable.cache[32]; }
        public static string ScheduleSource() { return StringTable.cache[33]; }
        public static string 쬒쬅() { return StringTable.cache[34]; }
        public static string FolderSource() { return StringTable.cache[35]; }
        public static string PartOffset() { return StringTable.cache[36]; }
        /// <summary>
        /// Copied once into Separators.Field, as ValueSeparator below is into Separators.Value; a
        /// table change after that first copy is not seen through those fields.
        /// </summary>
        public static string FieldSeparator() { return StringTable.cache[37]; }
        public static string ValueSeparator() { return StringTable.cache[38]; }
        public static string 쬼() { return StringTable.cache[39]; }
        public static string 쬠() { return StringTable.cache[40]; }
        public static string GroupsFile() { return StringTable.cache[41]; }
        public static string LabelsFile() { return StringTable.cache[42]; }
        public static string LinksFile() { return StringTable.cache[43]; }
        public static string NumberSuffix() { return StringTable.cache[44]; }
        public static string TwoLetterText() { return StringTable.cache[45]; }
        public static string ThreeLetterText() { return StringTable.cache[46]; }
        public static string Marker() { return StringTable.cache[47]; }
        public static string 쬒쬗() { return StringTable.cache[48]; }
        public static string 쬒쫫() { return StringTable.cache[49]; }
        /// <summary>
        /// Copied once into Separators.Section, and EntrySeparator on the next line into
        /// Separators.Entry, when Separators is first used.
        /// </summary>
        public static string SectionSeparator() { return StringTable.cache[50]; }
        public static string EntrySeparator() { return StringTable.cache[51]; }
    }
}
