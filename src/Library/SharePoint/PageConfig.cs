/*
 * Holds one page's description, made of sections that hold web parts, and rewrites its texts in
 * place before the page is built. ApplyLanguage keeps one half of each "English|other" text.
 * ApplySettings swaps property values that equal a settings key. PageManager calls ApplyLanguage
 * in CreatePortalPage and ApplySettings at the start of CreatePage.
 */
using System.Collections.Generic;
using System.Linq;

namespace TestSyncLibrary.Library.SharePoint;

public class PageConfig
{
    public string Name { get; set; }
    public string Title { get; set; }
    public string Image { get; set; }
    public List<SectionConfig> Sections { get; set; }
    public string ShowAfter { get; set; }
    public int Version { get; set; }

    public PageConfig()
    {
        Sections = [];
    }

    /// <summary>
    /// Total web parts over all sections, e.g. sections with 2 and 3 web parts give 5.
    /// </summary>
    public int Count
    {
        get { return Sections.Sum(x => x.Count); }
    }

    /// <summary>
    /// Any language but "en", in any case, picks the second half, e.g. "nl" turns "My cases|Mijn
    /// zaken" into "Mijn zaken". Texts without a bar are kept, only trimmed.
    /// </summary>
    public void ApplyLanguage(string language)
    {
        //0 = English, 1 = other language
        int index = language.ToLower() != "en" ? 1 : 0;
        Name = SplitValue(Name, index);
        Title = SplitValue(Title, index);
        Image = SplitValue(Image, index);
        ShowAfter = SplitValue(ShowAfter, index);

        foreach (var section in Sections)
        {
            foreach (var webpart in section.WebParts)
            {
                webpart.Name = SplitValue(webpart.Name, index);
                webpart.Title = SplitValue(webpart.Title, index);

                foreach (var prop in webpart.Properties)
                {
                    prop.Value = SplitValue(prop.Value, index);
                }

                foreach (var prop in webpart.HeroProperties)
                {
                    prop.Title = SplitValue(prop.Title, index);
                    prop.CallToActionText = SplitValue(prop.CallToActionText, index);
                    prop.Image = SplitValue(prop.Image, index);
                    prop.Link = SplitValue(prop.Link, index);
                }
            }
        }

    }

    public void ApplySettings(Dictionary<string, string> settings)
    {
        //For each webpart props, check if the property value need to be replaced
        foreach (var section in Sections)
        {
            foreach (var webpart in section.WebParts)
            {
                foreach (var prop in webpart.Properties)
                {
                    // Only a whole-value match is replaced: "[SiteUrl]" becomes the site URL, but
                    // "x[SiteUrl]" stays as it is.
                    if (settings.ContainsKey(prop.Value))
                    {
                        prop.Value = settings[prop.Value];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Null or empty gives "", a bar-separated text gives the part at index, and any other text is
    /// returned trimmed.
    /// </summary>
    private string SplitValue(string value, int index)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        if (value.Contains('|'))
        {
            return value.Split('|')[index];
        }
        return value.Trim();
    }
}
