/*
 * Plain data holders describing one web part to place on a page: its name, component type, column,
 * order, title, name/value properties and hero items.
 */
using System;
using System.Collections.Generic;

namespace TestSyncLibrary.Library.SharePoint
{
    #region WebPartConfig
    public class WebPartConfig
    {
        public string Name { get; set; }
        public int ComponentType { get; set; }
        public int Column { get; set; }
        public int Order { get; set; }
        public string Title { get; set; }
        public List<WebPartProperty> Properties { get; set; }
        public List<HeroWebPartProperty> HeroProperties { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Defaults are component type 1, column 0, order 0 and empty lists, so callers can add
        /// properties at once; Name, Title and Type stay null.
        /// </summary>
        public WebPartConfig()
        {
            ComponentType = 1;
            Column = 0;
            Order = 0;
            Properties = new List<WebPartProperty>();
            HeroProperties = new List<HeroWebPartProperty>();
        }
    }

    public class WebPartProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// One hero item: title, call-to-action text, image and link.
    /// </summary>
    public class HeroWebPartProperty
    {
        public string Title { get; set; }
        public string CallToActionText { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
    }
    #endregion
}
