/*
 * Pairs an integer key and text with a list of name-to-value dictionaries.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Actions.ItemActions
{
    public class category
    {
        public int key { get; set; }

        public string text { get; set; }
        public List<IDictionary<string, object>> objects { get; set; }
    }

}
