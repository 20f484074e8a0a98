using System;
using System.Collections.Generic;
using System.Linq;

namespace TestSyncLibrary.Actions.DiagramActions
{
    /// <summary>
    /// Diagram template model; each mapping ties a property to value ids and a set of named display
    /// properties.
    /// </summary>
    public class diagramTemplate
    {
        public string id { get; set; }
        public string version { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string description { get; set; }
        public List<mapping> mappings { get; set; }
        public List<template> templates { get; set; }
        public pallate pallate { get; set; }
    }
    public class pallate
    {
        public int view { get; set; }
        public int viewItem { get; set; }
    }
    public class mapping
    {
        public string key { get; set; }
        public string property { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Reading gives the first value id or 0 when there is none; setting adds a value only when
        /// it is above 0, so 0 or a negative id is dropped.
        /// </summary>
        public int value { get { return values.Count > 0 ? values[0].id : 0; } set { if (value > 0) { values.Add(new propertyValue { id = value }); } } }
        public List<property> properties { get; set; }
        public List<propertyValue> values { get; set; }

        public mapping()
        {
            properties = new List<property>();
            values = new List<propertyValue>();
        }

        /// <summary>
        /// An explicit "isLegenda" property wins; otherwise pool, lane and status mappings count as
        /// legend (1) and all others as 0.
        /// </summary>
        public int isLegenda
        {
            get
            {
                int result = 0;
                property prop = properties.FirstOrDefault(obj => obj.name.Equals("isLegenda"));
                if (prop != null)
                {
                    // The stored text must parse as a 16-bit integer, or this throws.
                    result = Convert.ToInt16(prop.value);
                }
                else
                {
                    if (property.ToLower().Equals("pool") || property.ToLower().Equals("lane") || property.ToLower().Equals("status"))
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// An explicit "category" property wins; pool, lane and status get their own name with the
        /// first letter upper-cased, and anything else falls back to "activity".
        /// </summary>
        public string category
        {
            get
            {
                string result = "activity";
                property prop = properties.FirstOrDefault(obj => obj.name.Equals("category"));
                if (prop != null)
                {
                    result = prop.value;
                }
                else
                {
                    if (property.ToLower().Equals("pool") || property.ToLower().Equals("lane") || property.ToLower().Equals("status"))
                    {
                        // For example "lane" becomes "Lane"; an input already spelled "POOL" stays
                        // "POOL".
                        result = property.First().ToString().ToUpper() + property.Substring(1);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Pool, lane and status are groups unless an "isGroup" property says otherwise; the
        /// property text must be "true" or "false".
        /// </summary>
        public bool isGroup
        {
            get
            {
                bool result = false;
                property prop = properties.FirstOrDefault(obj => obj.name.Equals("isGroup"));
                if (prop != null)
                {
                    result = Convert.ToBoolean(prop.value);
                }
                else
                {
                    if (property.ToLower().Equals("pool") || property.ToLower().Equals("lane") || property.ToLower().Equals("status"))
                    {
                        result = true;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Pool, lane and status always return null here, even when a "color" property is set; a
        /// missing property gives an empty string.
        /// </summary>
        public string color
        {
            get
            {
                string result = "";
                property prop = properties.FirstOrDefault(obj => obj.name.Equals("color"));
                if (prop != null)
                {
                    result = prop.value;
                }
                if (property.ToLower().Equals("pool") || property.ToLower().Equals("lane") || property.ToLower().Equals("status"))
                {
                    result = null;
                }
                return result;
            }
        }
        /// <summary>
        /// A custom shape with no figure set defaults to "rectangle".
        /// </summary>
        public string figure
        {
            get
            {
                string result = "";
                property prop = properties.FirstOrDefault(obj => obj.name.Equals("figure"));
                if (prop != null)
                {
                    result = prop.value;
                }
                // This reads category, so a "category" property equal to "customshape" is needed
                // for the default to apply.
                if (string.IsNullOrEmpty(result) && category.Equals("customshape"))
                {
                    result = "rectangle";
                }
                return result;
            }
        }
    }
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
        public int value => id;
    }
    public class property
    {
        public string name { get; set; }
        public string value { get; set; }
        public string type { get; set; }
    }
    public class category
    {
        public int key { get; set; }
        public string text { get; set; }
        public List<IDictionary<string, object>> objects { get; set; }
    }
}
