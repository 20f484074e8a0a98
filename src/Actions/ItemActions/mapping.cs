/*
 * Turns a named property and its list of name/value settings into display values for a diagram
 * item. Each derived getter takes the first entry in properties whose name matches. When there is
 * no such entry, a property named pool, lane or status (in any case) gets group-style defaults,
 * and any other name gets plain defaults. The value property reads and appends to the values list.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace TestSyncLibrary.Actions.ItemActions
{
    public class mapping
    {
        public string property { get; set; }
        public string description { get; set; }

        /// <summary>
        /// The getter returns the id of the first entry in values, or 0 when the list is empty. The
        /// setter only appends, so a value of 0 or less is ignored. After a second set the list
        /// holds two entries, and the getter still returns the first.
        /// </summary>
        public int value
        {
            get
            {
                if (values.Count > 0)
                    return values[0].id;
                else
                    return 0;
            }
            set
            {
                if (value > 0)
                    this.values.Add(new ItemActions.propertyValue { id = value });
            }
        }
        /// <summary>
        /// Both lists start empty so that the lookups and the value setter work before anything is
        /// assigned.
        /// </summary>
        public mapping()
        {
            properties = new List<property>();
            values= new List<propertyValue>();
        }
        public int isLegenda
        {
            get
            {
                int result = 0;
                var prop = properties.FirstOrDefault(obj => obj.name.Equals("isLegenda"));
                if (prop != null)
                {
                    // Convert.ToInt16 parses the setting, so "1" gives 1 and text that is not a
                    // number throws a FormatException.
                    result = Convert.ToInt16(prop.value);
                }
                else if (this.property.ToLower().Equals("pool") || this.property.ToLower().Equals("lane") || this.property.ToLower().Equals("status"))
                {
                    // With no setting, pool, lane and status count as legend items.
                    result = 1;
                }
                else
                    result = 0;
                return result;
                
            }
        }
        public string category
        {
            get
            {
                string result = "activity";
                var prop = properties.FirstOrDefault(obj => obj.name.Equals("category"));
                if (prop != null)
                {
                    result = prop.value;
                }
                else if (this.property.ToLower().Equals("pool") || this.property.ToLower().Equals("lane") || this.property.ToLower().Equals("status"))
                {
                    // Only the first letter is raised, so "lane" becomes "Lane". Other names keep
                    // "activity".
                    result = this.property.First().ToString().ToUpper() + this.property.Substring(1);
                }
                return result;
                
            }
        }
        public bool isGroup
        {
            get
            {
                bool result = false;
                var prop = properties.FirstOrDefault(obj => obj.name.Equals("isGroup"));
                if (prop != null)
                {
                    // Convert.ToBoolean accepts "true" or "False" in any case and throws on other
                    // text.
                    result = Convert.ToBoolean(prop.value);
                }
                else if (this.property.ToLower().Equals("pool") || this.property.ToLower().Equals("lane") || this.property.ToLower().Equals("status"))
                {
                    result = true;
                }
                return result;
                
            }
        }
        public string color
        {
            get
            {
                string result = "";
                var prop = properties.FirstOrDefault(obj => obj.name.Equals("color"));
                if (prop != null)
                {
                    result = (prop.value);
                }
                else if (this.property.ToLower().Equals("pool") || this.property.ToLower().Equals("lane") || this.property.ToLower().Equals("status"))
                {
                    // Pool, lane and status without a color setting return null rather than an
                    // empty string.
                    result = null;
                }
                return result;
                
            }
        }
        public string figure
        {
            get
            {
                string result = "";
                var prop = properties.FirstOrDefault(obj => obj.name.Equals("figure"));
                if (prop != null)
                {
                    result = (prop.value);
                }
                // The "rectangle" fallback applies only when a category setting reads exactly
                // "customshape", because the defaults are "activity" or a capitalized name.
                if (string.IsNullOrEmpty(result) && this.category.Equals("customshape"))
                {
                    result = "rectangle";
                }
                return result;
               
            }
        }
        public List<property> properties { get; set; }
        public List<propertyValue> values { get; set; }

    }
}
