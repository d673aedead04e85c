using System;

namespace Everywhere2 {
    public class Payload {
        public object Value;
        public Payload(object value) {
            Value = value;
        }
    }

    public class TagAttribute : Attribute {
        public string Name;
        public TagAttribute() {
        }

        public TagAttribute(string name) {
            Name = name;
        }
    }

    public static class AppInfo {
        /// <summary>
        /// The app's version code, as in its manifest.
        /// </summary>
        public static int Code = 1;
    }

    /// <summary>
    /// The native library's handle: P/Invoke returns it from Create and passes it to the other calls.
    /// </summary>
    public struct NativeHandle {
        public IntPtr Value;
    }
}
