/*
 * Loads the schedule: it fetches an encrypted response through Helper.Call and decrypts it with
 * the key text held in Helper.Key1 to Key4, which SettingsStep builds through ResetKeys and
 * Append. It then makes sure three lookup files exist locally, copying each from the app assets
 * when absent. It parses them into group entries, a link map and a label map, and splits the
 * schedule into a header and three sections that BuildGroups turns into group lists. The activity
 * gets OnSchedule('1', ...) with the sections on success; a skip, an empty result or any exception
 * leads to OnSchedule('0', null, 1, null).
 */
#pragma warning disable 0219, 0169, 0105
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenleVan;

namespace Everywhere2
{
    class ScheduleLoad : Job
    {
        private MainActivity activity;
        /// <summary>
        /// Static, so other code can read the last loaded text; it is assigned in two steps, so an
        /// exception inside Unwrap or Decrypt leaves the undecrypted response stored here.
        /// </summary>
        public static string Schedule;
        public ScheduleLoad(MainActivity activity)
        {
            this.activity = activity;
        }
        public override void Execute()
        {
            // When SkipLoading returns true no request is made and control goes straight to the
            // failure callback at the end.
            if (!activity.SkipLoading())
            {
                try
                {
                    // The member looked up by name on the source type chosen by the index parsed
                    // from Texts.쫻() is passed to Helper.Call with the result of
                    // Helper.Call(activity, ...) and false, and the returned object is turned into
                    // text.
                    Schedule = Helper.Call(null, null, new object[] { Helper.Lookup(Helper.Sources[int.Parse(Texts.쫻())], Texts.ScheduleSource()), Helper.Call(activity, null, null), false }).ToString();
                    // The four key builders are read as strings at this moment, so the keys must
                    // already be prepared before this job runs.
                    Schedule = Helper.Unwrap(Helper.Decrypt(Schedule, Helper.Key1.ToString(), Helper.Key2.ToString(), Helper.Key3.ToString(), Helper.Key4.ToString()));
                    if (!string.IsNullOrEmpty(Schedule))
                    {
                        string groupsPath = Helper.LocalPath(Texts.GroupsFile());
                        string labelsPath = Helper.LocalPath(Texts.LabelsFile());
                        string linksPath = Helper.LocalPath(Texts.LinksFile());
                        // Each lookup file is copied from assets only when missing, so a copy
                        // already on disk is used as is and never refreshed here.
                        if (!File.Exists(groupsPath))
                            Helper.CopyAsset(activity.Assets.Open(Texts.GroupsFile()), groupsPath);
                        if (!File.Exists(labelsPath))
                            Helper.CopyAsset(activity.Assets.Open(Texts.LabelsFile()), labelsPath);
                        if (!File.Exists(linksPath))
                            Helper.CopyAsset(activity.Assets.Open(Texts.LinksFile()), linksPath);
                        // Group entries stay raw strings; FindGroup splits each one on '#' only
                        // when searching for an id.
                        string[] groups = File.ReadAllText(groupsPath).Split('@');
                        // Entries look like "5#abc" and empty pieces from a trailing '@' are
                        // skipped, so "5#abc@" gives {5: "abc"}; a repeated id makes ToDictionary
                        // throw, which the catch turns into the failure callback.
                        Dictionary<ulong, string> links = (
                            from a in File.ReadAllText(linksPath).Split('@')
                            where a.Length > 0
                            select a.Split('#')).ToDictionary(a => ulong.Parse(a[0]), a => a[1]);
                        // Same "id#text" format as the links, keyed by int; Add throws on a
                        // repeated id, again ending in the failure path.
                        Dictionary<int, string> labels = new Dictionary<int, string>();
                        string[] labelEntries = File.ReadAllText(labelsPath).Split('@');
                        for (int i = 0; i < labelEntries.Length; i++)
                        {
                            string entry = labelEntries[i];
                            if (!string.IsNullOrEmpty(entry))
                            {
                                string[] fields = entry.Split('#');
                                labels.Add(int.Parse(fields[0]), fields[1]);
                            }
                        }
                        // Part 0 is a '-' separated header handed to the callback and parts 1 to 3
                        // become sections 0 to 2; fewer than four parts throws and reports
                        // failure.
                        string[] parts = Schedule.Split(new string[] { Separators.Section }, StringSplitOptions.None);
                        Dictionary<int, List<Group>> sections = new Dictionary<int, List<Group>>();
                        sections.Add(0, BuildGroups(parts[1], groups, links, labels));
                        sections.Add(1, BuildGroups(parts[2], groups, links, labels));
                        sections.Add(2, BuildGroups(parts[3], groups, links, labels));
                        this.activity.OnSchedule('1', sections, 1, parts[0].Split('-'));
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }
            // Reached on skip, on an empty decrypted schedule and after any caught exception.
            this.activity.OnSchedule('0', null, 1, null);
        }
        /// <summary>
        /// Parses one section: '@' separates entries, '_' splits an entry into a group id and link
        /// blocks, '|' splits a block into a link id and items, '-' splits an item into two label
        /// ids and an optional third field. For "7_3|10-11|12-13-AB" this gives group 7 with link 3
        /// and items (10, 11) and (12, 13, "AB"). Only groups that end up with at least one
        /// accepted item are returned, and entries whose group id is not found are skipped.
        /// </summary>
        private static List<Group> BuildGroups(string data, string[] groups, Dictionary<ulong, string> links, Dictionary<int, string> labels)
        {
            List<Group> list = new List<Group>();
            foreach (string entry in data.Split('@').Where(a => !string.IsNullOrEmpty(a)).ToArray())
            {
                string[] parts = entry.Split('_').Where(a => !string.IsNullOrEmpty(a)).ToArray();
                string groupId = parts[0];
                // FindGroup builds a new Group on each call, so a group id repeated in two entries
                // yields two separate Group objects in the list.
                Group group = FindGroup(groups, groupId);
                if (group != null)
                {
                    for (int i = 1; i < parts.Length; i++)
                    {
                        string[] linkParts = (
                            from a in parts[i].Split('|')
                            where !string.IsNullOrEmpty(a)
                            select a).ToArray();
                        ulong linkId;
                        // A link id that does not parse leaves linkId at 0, so the lookup then uses
                        // key 0.
                        ulong.TryParse(linkParts[0], out linkId);
                        for (int j = 1; j < linkParts.Length; j++)
                        {
                            string[] fields = linkParts[j].Split('-');
                            Item item = CreateItem(group, labels, fields[0], fields[1]);
                            // The list is created lazily, so a group whose items are all rejected
                            // can still end up with an empty list, which the check after the loop
                            // drops.
                            if (group.Items == null)
                                group.Items = new List<Item>();
                            // An unknown linkId sets item.Link to null, which makes the next check
                            // reject the item.
                            links.TryGetValue(linkId, out item.Link);
                            // An item is kept only when its link and both labels resolved;
                            // rejected items are simply discarded.
                            if (!string.IsNullOrEmpty(item.Link) && !string.IsNullOrEmpty(item.FirstLabel) && !string.IsNullOrEmpty(item.SecondLabel))
                            {
                                item.SetId(fields[0], fields[1], linkId);
                                group.Items.Add(item);
                                // The third field is classified by its characters: "X12" ends in a
                                // digit and uses the Item.쬎 table, "12X" starts with one and gets
                                // the number suffix, "AB" takes the two-letter text and "ABC" the
                                // three-letter text with title case; other shapes leave 쬰 and 쫣
                                // unset.
                                if (fields.Length == 3)
                                {
                                    if (char.IsDigit(fields[2].Last()))
                                    {
                                        int number = int.Parse(Helper.Digits(fields[2]));
                                        Item.쬎.TryGetValue(number, out item.쬰);
                                        item.쫣 = Helper.Upper(Helper.NonDigits(fields[2]));
                                    }
                                    else if (char.IsDigit(fields[2].First()))
                                    {
                                        item.쬰 = string.Concat(Helper.Digits(fields[2]), Texts.NumberSuffix());
                                        item.쫣 = Helper.Upper(Helper.NonDigits(fields[2]));
                                    }
                                    else if (fields[2].Length == 2)
                                    {
                                        item.쬰 = Texts.TwoLetterText();
                                        item.쫣 = Helper.Upper(Helper.NonDigits(fields[2]));
                                    }
                                    else if (fields[2].Length == 3)
                                    {
                                        item.쬰 = Texts.ThreeLetterText();
                                        item.쫣 = Helper.TitleCase(Helper.NonDigits(fields[2]));
                                    }
                                    // When 쫣 holds the marker and spans several lines, the first
                                    // line stays in 쫣 and the rest are joined with the marker into
                                    // 쬀.
                                    if (item.쫣 != null && item.쫣.Contains(Texts.Marker()))
                                    {
                                        string[] lines = item.쫣.Split('\n');
                                        if (lines.Length > 1)
                                        {
                                            item.쫣 = lines[0];
                                            item.쬀 = string.Join(Texts.Marker(), lines.Skip(1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (group.Items != null && group.Items.Any())
                        list.Add(group);
                }
            }
            return list;
        }
        /// <summary>
        /// Linear scan where the first entry whose first '#' field equals the id wins; the
        /// constructor gets the third field before the second, and null is returned when nothing
        /// matches.
        /// </summary>
        private static Group FindGroup(string[] groups, string id)
        {
            Group group = null;
            for (int i = 0; i < groups.Length; i++)
            {
                string[] fields = groups[i].Split('#');
                if (id == fields[0])
                {
                    group = new Group(id, fields[2], fields[1]);
                    break;
                }
            }
            return group;
        }
        /// <summary>
        /// Labels that are absent leave FirstLabel or SecondLabel null, which BuildGroups treats as
        /// a reason to drop the item; non-numeric ids make int.Parse throw.
        /// </summary>
        private static Item CreateItem(Group group, Dictionary<int, string> labels, string first, string second)
        {
            Item item = new Item(group, Texts.쬪(), Texts.쬪(), Texts.쬪(), Texts.쬪(), Texts.쬒쬗(), Texts.쬒쫫());
            labels.TryGetValue(int.Parse(first), out item.FirstLabel);
            labels.TryGetValue(int.Parse(second), out item.SecondLabel);
            return item;
        }
    }
}
