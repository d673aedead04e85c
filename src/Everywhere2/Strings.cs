/*
 * Named access to entries 52 to 86 of StringTable.cache, one method per index and each a plain
 * read, reached through the shared Instance. MainActivity takes its three failure messages from
 * the last three methods and shows each with a result code in parentheses.
 */
using StringData;

namespace Everywhere2 {
    public class Strings {
        /// <summary>
        /// The methods hold no state, so this one shared object serves every caller.
        /// </summary>
        public static Strings Instance = new Strings();

        /// <summary>
        /// The indexes run without gaps from here to 86, right after Texts' 0 to 51, so reordering
        /// the table shifts what every method here returns.
        /// </summary>
        public string RunKey() { return StringTable.cache[52]; }
        public string HeaderName() { return StringTable.cache[53]; }
        public string Blank() { return StringTable.cache[54]; }
        public string ErrorBody() { return StringTable.cache[55]; }
        public string NativeLibrary() { return StringTable.cache[56]; }
        public string ComputeFunction() { return StringTable.cache[57]; }
        public string DecodeFunction() { return StringTable.cache[58]; }
        public string CreateFunction() { return StringTable.cache[59]; }
        public string FreeFunction() { return StringTable.cache[60]; }
        public string ModuleName() { return StringTable.cache[61]; }
        public string TypeName() { return StringTable.cache[62]; }
        public string ServerIndexFile() { return StringTable.cache[63]; }
        public string Label1() { return StringTable.cache[64]; }
        public string Label2() { return StringTable.cache[65]; }
        public string Label3() { return StringTable.cache[66]; }
        public string Label4() { return StringTable.cache[67]; }
        public string Label5() { return StringTable.cache[68]; }
        public string Label6() { return StringTable.cache[69]; }
        public string Label7() { return StringTable.cache[70]; }
        public string Label8() { return StringTable.cache[71]; }
        public string Label9() { return StringTable.cache[72]; }
        public string Value1() { return StringTable.cache[73]; }
        public string Value2() { return StringTable.cache[74]; }
        public string Separator() { return StringTable.cache[75]; }
        public string Prefix() { return StringTable.cache[76]; }
        public string Agent() { return StringTable.cache[77]; }
        public string Server1() { return StringTable.cache[78]; }
        public string Server2() { return StringTable.cache[79]; }
        public string Server3() { return StringTable.cache[80]; }
        public string Server4() { return StringTable.cache[81]; }
        public string Server5() { return StringTable.cache[82]; }
        public string ItemStyle() { return StringTable.cache[83]; }
        /// <summary>
        /// OnSettings shows this only for -1; any other result except 1, such as the 0 sent when
        /// NativeBridge cannot be created, gets the next message.
        /// </summary>
        public string RejectedMessage() { return StringTable.cache[84]; }
        public string SettingsFailedMessage() { return StringTable.cache[85]; }
        /// <summary>
        /// OnSchedule shows this for any result other than '1', so the status line reads this text
        /// followed by the char in parentheses, for example (0).
        /// </summary>
        public string ScheduleFailedMessage() { return StringTable.cache[86]; }
    }
}
