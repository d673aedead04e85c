using System.Collections.Generic;

namespace Everywhere2
{
    /// <summary>
    /// A group from the groups file ("id#name#image") with the items that the schedule puts in it.
    /// </summary>
    class Group
    {
        public string Id;
        public string Image;
        public string Name;
        public List<Item> Items;
        public Group(string id, string image, string name)
        {
            Id = id;
            Image = image;
            Name = name;
        }
    }

    /// <summary>
    /// A schedule item: two labels, its link and the forms of its optional third field.
    /// </summary>
    class Item
    {
        public static Dictionary<int, string> 쬎 = new Dictionary<int, string>();
        public Group Group;
        public string Id;
        public string FirstLabel;
        public string SecondLabel;
        public string Link;
        public string 쬰;
        public string 쫣;
        public string 쬀;
        public Item(Group group, string firstLabel, string secondLabel, string link, string 쬰, string 쫣, string 쬀)
        {
            Group = group;
            FirstLabel = firstLabel;
            SecondLabel = secondLabel;
            Link = link;
            this.쬰 = 쬰;
            this.쫣 = 쫣;
            this.쬀 = 쬀;
        }
        /// <summary>
        /// Keys the item by its two label ids and its link id.
        /// </summary>
        public void SetId(string first, string second, ulong linkId)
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
    static class Separators
    {
        public static string Field = Texts.FieldSeparator();
        public static string Value = Texts.ValueSeparator();
        public static string Section = Texts.SectionSeparator();
        public static string Entry = Texts.EntrySeparator();
    }
}
