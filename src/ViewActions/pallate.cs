/*
 * Plain data classes describe views. A template has a name, a type and a list of schema entries.
 * Each entry holds a key, an id, a flag and a list of name, value and type properties. The pallate
 * class pairs a view with a view item, and mapping links a property to a value and metaitem ids.
 */
using System.Collections.Generic;
namespace ViewActions
{
    #region VIew API - model
       
    public class pallate
    {
        public int view { get; set; }
        public int viewItem { get; set; }
    }
   
    public class mapping
    {
        public string property { get; set; }
        public string description { get; set; }
        public int value { get; set; }
        public List<int> metaitems { get; set; }
    }
    public class template
    {
        public string name { get; set; }
        public string type { get; set; }
        /// <summary>
        /// This list is the only one marked nullable, so a template may carry no schema at all.
        /// </summary>
        public List<schema>? schema { get; set; }

    }
    public class schema
    {
        public string key { get; set; }
        public int id { get; set; }
        public bool useitemproperty { get; set; }
        public List<property> properties { get; set; }
    }
    public class property
    {
        public string name { get; set; }
        public string value { get; set; }
        public string type { get; set; }

    }
    #endregion Ivew API
}
