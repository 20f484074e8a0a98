/*
 * Holds one diagram node as text fields and flags, with an optional list of child nodes in splits,
 * and prints it as a tab-separated line.
 */
using System;
using System.Collections.Generic;

namespace TestSyncLibrary.Actions.ItemActions
{
    public class DiagramNode
    {
        public DiagramNode()
        {
            // Group and category start empty rather than null.
            group = "";
            this.category = "";
        }

        public string key { get; set; }
        public string text { get; set; }
        public bool isGroup { get; set; }
        public string figure { get; set; }
        public string category { get; set; }
        public string group { get; set; }
        public string toolTip { get; set; }
        public bool dataSaved { get; set; }
        public string loc { get; set; }
        public string size { get; set; }
        public string height { get; set; }
        public string width { get; set; }
        public int zOrder { get; set; }
        public int sortOrder { get; set; }
        public bool isRemoved { get; set; }



        public List<DiagramNode> splits { get; set; }
        public override string ToString()
        {
            // Output begins with a tab. Spaces in loc become tabs, so a loc of "10 20" fills two
            // columns; a null or empty loc leaves the last column blank.
            return string.Format("\t{0}\t{1}\t{2}\t{3}", key, text, group, string.IsNullOrEmpty(loc) ? "" : loc.Replace(' ', '\t'));
        }
    }
}
