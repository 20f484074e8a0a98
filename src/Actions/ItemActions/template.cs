/*
 * Describes a named, typed template built from schema entries. Each schema has a key, an id, a
 * flag and its own name/value/type settings, and propertyValue pairs an id with a name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TestSyncLibrary.Actions.ItemActions
{
    public class template
    {
        public string name { get; set; }
        public string type { get; set; }
        public List<schema> schema { get; set; }
    }
    public class schema
    {
        
        public string key { get; set; }
        public int id { get; set; }
        public bool useitemproperty { get; set; }
        public List<property> properties { get; set; }
    }

    public class propertyValue
    {
        public int id { get; set; }

        public string name { get; set; }
    }
    public class property
    {
        public string name { get; set; }

        public string value { get; set; }
        public string type { get; set; }

    }
}
