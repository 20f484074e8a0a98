/*
 * A page section: its template name, its order on the page, and its web parts, which Count counts.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Library.SharePoint;

public class SectionConfig
{
    public int Order { get; set; }
    public string Template { get; set; }
    public List<WebPartConfig> WebParts { get; set; }

    public SectionConfig()
    {
        Order = 0;
        WebParts = [];
    }

    public int Count
    {
        get { return WebParts.Count; }
    }
}
