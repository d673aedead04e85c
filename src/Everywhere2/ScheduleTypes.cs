using System.Collections.Generic;

namespace Everywhere2
{
    /// <summary>
    /// A group from the groups file ("id#name#image") with the items that the schedule puts in it.
    /// </summary>
    class 쫴
    {
        public string Id;
        public string Image;
        public string Name;
        public List<쫪> 쬹;
        public 쫴(string id, string image, string name)
        {
            Id = id;
            Image = image;
            Name = name;
        }
    }

    /// <summary>
    /// A schedule item: two labels (ax, 쫴), its link (쬔) and the forms of its optional third field.
    /// </summary>
    class 쫪
    {
        public static Dictionary<int, string> 쬎 = new Dictionary<int, string>();
        public 쫴 Group;
        public string Id;
        public string ax;
        public string 쫴;
        public string 쬔;
        public string 쬰;
        public string 쫣;
        public string 쬀;
        public 쫪(쫴 group, string ax, string 쫴, string 쬔, string 쬰, string 쫣, string 쬀)
        {
            Group = group;
            this.ax = ax;
            this.쫴 = 쫴;
            this.쬔 = 쬔;
            this.쬰 = 쬰;
            this.쫣 = 쫣;
            this.쬀 = 쬀;
        }
        /// <summary>
        /// Keys the item by its two label ids and its link id.
        /// </summary>
        public void 쫟(string first, string second, ulong linkId)
        {
            Id = first + "-" + second + "-" + linkId;
        }
    }

    static class 쬽
    {
        public static string 쫿;
    }

    /// <summary>
    /// The separators of the settings and schedule texts.
    /// </summary>
    static class 쭉
    {
        public static string 쭒쬿 = Texts.쬒쬿();
        public static string 쭒쬐 = Texts.쬒쬐();
        public static string 쭒쭈 = Texts.쬒쭈();
        public static string 쭒쭗 = Texts.쬒쭗();
    }
}
