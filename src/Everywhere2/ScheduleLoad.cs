#pragma warning disable 0219, 0169, 0105
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenleVan;

namespace Everywhere2
{
    /// <summary>
    /// Runs the channel load: it reads and decrypts a remote list, joins it with three bundled
    /// lookup files, and reports the three grouped sections to the activity. It reports exactly
    /// once, with '1' and the data or with '0' and nulls.
    /// </summary>
    class ScheduleLoad : Job
    {
        private MainActivity activity;
        public static string Schedule;
        public ScheduleLoad(MainActivity activity)
        {
            this.activity = activity;
        }
        public override void Execute()
        {
            // When this check returns true, loading is skipped and only the failure report is
            // sent.
            if (!activity.SkipLoading())
            {
                try
                {
                    Schedule = Helper.Call((object)null, (Type)null, new object[] { Helper.Lookup(Helper.Sources[int.Parse(Texts.쫻())], Texts.ScheduleSource()), Helper.Call((object)activity, (Type)null, (object[])null), false }).ToString();
                    // Decrypts the fetched text. An empty result falls through to the failure
                    // report below.
                    Schedule = Helper.Unwrap(Helper.Decrypt(Schedule, Helper.Key1.ToString(), Helper.Key2.ToString(), Helper.Key3.ToString(), Helper.Key4.ToString()));
                    if (!string.IsNullOrEmpty(Schedule))
                    {
                        string text = Helper.LocalPath(Texts.GroupsFile());
                        string texts = Helper.LocalPath(Texts.LabelsFile());
                        string texts1 = Helper.LocalPath(Texts.LinksFile());
                        // The bundled asset is copied only when the local file is missing, so an
                        // existing local copy is never overwritten.
                        if (!File.Exists(text))
                            Helper.CopyAsset(activity.Assets.Open(Texts.GroupsFile()), text);
                        if (!File.Exists(texts))
                            Helper.CopyAsset(activity.Assets.Open(Texts.LabelsFile()), texts);
                        if (!File.Exists(texts1))
                            Helper.CopyAsset(activity.Assets.Open(Texts.LinksFile()), texts1);
                        string[] strArrays = File.ReadAllText(text).Split('@');
                        // Link table entries are "id#value" separated by '@'. A duplicate id or a
                        // non-numeric id throws, and the outer catch turns that into a failure
                        // report.
                        Dictionary<ulong, string> dictionaries = (
                            from a in File.ReadAllText(texts1).Split('@')
                            where a.Length > 0
                            select a.Split('#')).ToDictionary<string[], ulong, string>((string[] a) => ulong.Parse(a[0]), (string[] a) => a[1]);
                        Dictionary<int, string> nums = new Dictionary<int, string>();
                        // Label table with the same "id#text" layout. Empty entries are skipped,
                        // but a duplicate key makes Add throw.
                        string[] strArrays1 = File.ReadAllText(texts).Split('@');
                        for (int i = 0; i < strArrays1.Length; i++)
                        {
                            string str = strArrays1[i];
                            if (!string.IsNullOrEmpty(str))
                            {
                                string[] strArrays2 = str.Split('#');
                                nums.Add(int.Parse(strArrays2[0]), strArrays2[1]);
                            }
                        }
                        // Part 0 is a '-' separated header and parts 1 to 3 are the three
                        // sections. Fewer than four parts throws an index error, which ends in the
                        // failure report.
                        string[] parts = Schedule.Split(new string[] { Separators.Section }, StringSplitOptions.None);
                        Dictionary<int, List<Group>> nums1 = new Dictionary<int, List<Group>>();
                        nums1.Add(0, BuildGroups(parts[1], strArrays, dictionaries, nums));
                        nums1.Add(1, BuildGroups(parts[2], strArrays, dictionaries, nums));
                        nums1.Add(2, BuildGroups(parts[3], strArrays, dictionaries, nums));
                        // The return keeps the failure report below from also being sent after
                        // success.
                        this.activity.OnSchedule('1', (object)nums1, 1, (object)parts[0].Split('-'));
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }
            this.activity.OnSchedule('0', (object)null, 1, (object)null);
        }
        /// <summary>
        /// Each '@' entry is "groupId_linkId|a-b|a-b_...". For example, "5_12|3-4" gives one item
        /// in group 5, using link 12 and labels 3 and 4. Groups that end up with no item are left
        /// out.
        /// </summary>
        private static List<Group> BuildGroups(string data, string[] groups, Dictionary<ulong, string> links, Dictionary<int, string> labels)
        {
            List<Group> list = new List<Group>();
            foreach (string str in data.Split('@').Where<string>((string a) => !string.IsNullOrEmpty(a)).ToArray<string>())
            {
                string[] strArrays = str.Split('_').Where<string>((string a) => !string.IsNullOrEmpty(a)).ToArray<string>();
                string str1 = strArrays[0];
                // An entry whose group id is not in the groups file is dropped whole.
                Group group = FindGroup(groups, str1);
                if (group != null)
                {
                    for (int i = 1; i < strArrays.Length; i++)
                    {
                        string[] strArrays1 = (
                            from a in strArrays[i].Split('|')
                            where !string.IsNullOrEmpty(a)
                            select a).ToArray<string>();
                        ulong num;
                        // A link id that does not parse leaves num at 0, so the lookup then uses
                        // key 0.
                        ulong.TryParse(strArrays1[0], out num);
                        for (int j = 1; j < strArrays1.Length; j++)
                        {
                            string[] strArrays2 = strArrays1[j].Split('-');
                            Item item = CreateItem(group, labels, strArrays2[0], strArrays2[1]);
                            if (group.Items == null)
                                group.Items = new List<Item>();
                            links.TryGetValue(num, out item.Link);
                            // Items with no link or either label missing are discarded. The list
                            // is created even when nothing gets added.
                            if (!string.IsNullOrEmpty(item.Link) && !string.IsNullOrEmpty(item.FirstLabel) && !string.IsNullOrEmpty(item.SecondLabel))
                            {
                                item.SetId(strArrays2[0], strArrays2[1], num);
                                group.Items.Add(item);
                                // An optional third field picks the form of 쬰 and 쫣 by its shape:
                                // it ends in a digit, starts with a digit, or is two or three
                                // characters long.
                                if (strArrays2.Length == 3)
                                {
                                    if (char.IsDigit(strArrays2[2].Last<char>()))
                                    {
                                        int num1 = int.Parse(Helper.Digits(strArrays2[2]));
                                        Item.쬎.TryGetValue(num1, out item.쬰);
                                        item.쫣 = Helper.Upper(Helper.NonDigits(strArrays2[2]));
                                    }
                                    else if (char.IsDigit(strArrays2[2].First<char>()))
                                    {
                                        item.쬰 = string.Concat(Helper.Digits(strArrays2[2]), Texts.NumberSuffix());
                                        item.쫣 = Helper.Upper(Helper.NonDigits(strArrays2[2]));
                                    }
                                    else if (strArrays2[2].Length == 2)
                                    {
                                        item.쬰 = Texts.TwoLetterText();
                                        item.쫣 = Helper.Upper(Helper.NonDigits(strArrays2[2]));
                                    }
                                    else if (strArrays2[2].Length == 3)
                                    {
                                        item.쬰 = Texts.ThreeLetterText();
                                        item.쫣 = Helper.TitleCase(Helper.NonDigits(strArrays2[2]));
                                    }
                                    if (item.쫣 != null && item.쫣.Contains(Texts.Marker()))
                                    {
                                        // When the marker is present, the first line stays in 쫣
                                        // and the rest is rejoined into 쬀.
                                        string[] strArrays3 = item.쫣.Split('\n');
                                        if (strArrays3.Length > 1)
                                        {
                                            item.쫣 = strArrays3[0];
                                            item.쬀 = string.Join(Texts.Marker(), strArrays3.Skip<string>(1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (group.Items != null && group.Items.Any<Item>())
                        list.Add(group);
                }
            }
            return list;
        }
        /// <summary>
        /// Returns the first match, or null. A matching entry needs at least three '#' fields, and
        /// fields 2 and 1 are passed to the constructor in that order.
        /// </summary>
        private static Group FindGroup(string[] groups, string id)
        {
            Group a1 = null;
            for (int i = 0; i < groups.Length; i++)
            {
                string[] strArrays = groups[i].Split('#');
                if (id == strArrays[0])
                {
                    a1 = new Group(id, strArrays[2], strArrays[1]);
                    break;
                }
            }
            return a1;
        }
        private static Item CreateItem(Group group, Dictionary<int, string> labels, string first, string second)
        {
            Item item = new Item(group, Texts.쬪(), Texts.쬪(), Texts.쬪(), Texts.쬪(), Texts.쬒쬗(), Texts.쬒쫫());
            // A missing label leaves the field null, which later excludes the item.
            labels.TryGetValue(int.Parse(first), out item.FirstLabel);
            labels.TryGetValue(int.Parse(second), out item.SecondLabel);
            return item;
        }
    }
}
