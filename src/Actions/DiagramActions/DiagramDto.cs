/*
 * Defines the request and response shapes for diagram actions, and the model of a diagram as a
 * list of node and link objects with info records attached. Nodes and links each turn themselves
 * into a sparse dictionary through GetExpando, which adds a key only when its value is set, so the
 * output carries just the non-default properties. A node also derives whole-number coordinates and
 * decimal sizes from its space-separated loc and size strings. An info object gathers extra
 * properties through add. The request and response classes only carry data.
 */
using System.Dynamic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.DiagramActions;

public class DiagramRequest : AbstractRequest<DiagramResponse>
{
    public int Id { get; set; }
}

/// <summary>
/// Derives from the non-generic AbstractRequest, unlike DiagramRequest, so it names no response
/// type.
/// </summary>
public class DiagramByViewAndStartPointRequest : AbstractRequest
{
    public int ViewId { get; set; }
    public int StartPointId { get; set; }
    public bool Regenerate { get; set; }
}

/// <summary>
/// Like DiagramByViewAndStartPointRequest, this names no response type.
/// </summary>
public class PallateViewRequest : AbstractRequest
{
    public int ViewId { get; set; }
    public int ItemId { get; set; }

}
public class DiagramPostRequest : AbstractRequest<DiagramResponse>
{
    public string Name { get; set; }
    public string DiagramJson { get; set; }
    public string Image { get; set; }
}

public class DiagramPutRequest : AbstractRequest<DiagramResponse>
{
    public int Id { get; set; }

    public string DiagramJson { get; set; }
    public string Image { get; set; }
}


/// <summary>
/// Carries a connection string and a provider name. IControlerERResponse, its type argument,
/// returns the result as nodeDataArray and linkDataArray lists.
/// </summary>
public class IControlerERRequest : AbstractRequest<IControlerERResponse>
{
    public string ConnectionString { get; set; }
    public string providername { get; set; }
}






public class DiagramVersionPostRequest : AbstractRequest<DiagramVersionPostResponse>
{
    public int Id { get; set; }
    public string VersionJson { get; set; }
}
public class DiagramTemplateRequest : AbstractRequest<DiagramTemplateResponse>
{
    public int TypeId { get; set; }
}

/// <summary>
/// Has no members of its own; all it adds to AbstractRequest is the DiagramTemplateResponse type
/// argument.
/// </summary>
public class DiagramBPMNActivityRequest : AbstractRequest<DiagramTemplateResponse>
{
    
}
public class DiagramResponse : AbstractResponse
{
    public Repository.Models.Diagram Diagram { get; set; }
}

public class IControlerERResponse : AbstractResponse
{

    public List<TableDto> nodeDataArray { get; set; }
    public List<RelationDto> linkDataArray { get; set; }
}



/// <summary>
/// Inherits Diagram from DiagramResponse, so one response carries both the diagram and the posted
/// version.
/// </summary>
public class DiagramVersionPostResponse : DiagramResponse
{
    public Repository.Models.DiagramVersion DiagramVersion { get; set; }
}

public class DiagramVersionResponse : DiagramResponse
{
    public IList<Repository.Models.DiagramVersion> DiagramVersions { get; set; }
}
public class DiagramTemplateResponse : AbstractResponse
{
    public IList<Repository.Models.DiagramTemplate> DiagramTemplates { get; set; }
    public IList<LegendaItem> PallateList { get; set; }
}
/// <summary>
/// Name is the only member annotated as nullable; the ids default to 0 when not set.
/// </summary>
public class LegendaItem{
    public int Id { get; set; }
    public int ViewId { get; set; }
    public int TemplateId {get; set;}
    public string? Name { get; set; }
}
    /// <summary>
    /// Has no access modifier, so it is internal to the assembly.
    /// </summary>
    class ObjectItemDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
public class link
{
    /// <summary>
    /// Every new link starts with an empty info object, a stroke width of 1 and both transparencies
    /// at 100. None of these fields is written by link.GetExpando, so these defaults never reach
    /// its output.
    /// </summary>
    public link()
    {
        info = new info();
        strokeWidth = 1;
        bordercolortransparency = 100;
        textColortransparency = 100;
    }

    public string key { get; set; }
    public string from { get; set; }
    public string to { get; set; }
    public string category { get; set; }
    public bool visible { get; set; }
    public string text { get; set; }
    public List<double> points { get; set; }

    public bool? isDefault { get; set; }
    public info info { get; set; }
    public string bordercolor { get; set; }
    public string textColor { get; set; }
    public bool customLink { get; set; }
    public string toSpot { get; set; }
    public string fromSpot { get; set; }

    public bool hideLink { get; set; }
    public int[] strokeDashArray { get; set; }
    public double strokeWidth { get; set; }
    public string font { get; set; }
    public int bordercolortransparency { get; set; }
    public int textColortransparency { get; set; }
    public Nullable<int> time { get; set; }
    /// <summary>
    /// Emits only key, from, to, points, time and text. Strings are skipped when null or empty,
    /// points when null or empty, and time when null. Example: a link with key "a", from "n1", to
    /// "n2" and nothing else gives a dictionary with exactly those three entries.
    /// </summary>
    public IDictionary<string, object> GetExpando()
    {
        IDictionary<string, object> expando = new ExpandoObject();
        if (!string.IsNullOrEmpty(key))
        {
            expando.Add("key", key);
        }

        if (!string.IsNullOrEmpty(from))
        {
            expando.Add("from", from);
        }
        if (!string.IsNullOrEmpty(to))
        {
            expando.Add("to", to);
        }
        if (points != null && points.Count > 0)
        {
            expando.Add("points", points);
        }
        if (time != null)
        {
            // The cast unwraps the nullable, which is known to be non-null here, so the entry
            // holds a plain int.
            expando.Add("time", (int)time);
        }
        if(!string.IsNullOrEmpty(text))
        {
            expando.Add("text", text);
        }
        return expando;
    }
}
    public class node
    {
        /// <summary>
        /// Group and category start as empty strings rather than null, so GetExpando still leaves
        /// them out until they are given a value.
        /// </summary>
        public node()
        {
            group = "";
            category = "";
        }

        public string palleteName { get; set; }
        public string EnterpriseSenseName { get; set; }
        public string key { get; set; }
        public string text { get; set; }
        public bool isGroup { get; set; }
        public string figure { get; set; }
        public string category { get; set; }
        public string group { get; set; }
        public string loc { get; set; }
        public string size { get; set; }
        public string taskType { get; set; }
        public string documentType { get; set; }
        public string item { get; set; }
        public int eventType { get; set; }
        public int eventDimension { get; set; }
        public string color { get; set; }
        public string bordercolor { get; set; }
        public string textColor { get; set; }
        public string textAlign { get; set; }
        public int borderwidth { get; set; }
        public int zOrder { get; set; }
        public bool duplicate { get; set; }
        public bool isSubProcess { get; set; }
        public bool isAdHoc { get; set; }
        public bool isTransaction { get; set; }
        public bool isLoop { get; set; }
        public bool isParallel { get; set; }
        public bool isCall { get; set; }
        public string subprocessKey { get; set; }
        public int gatewayType { get; set; }


        public Nullable<int> row { get; set; }
        public Nullable<int> col { get; set; }
        public Nullable<int> rowSpan { get; set; }
        public Nullable<int> columnSpan { get; set; }
        public int[] strokeDashArray { get; set; }

        public double strokeWidth { get; set; }
        public string font { get; set; }
        public int colortransparency { get; set; }
        public int bordercolortransparency { get; set; }
        public int textColortransparency { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string parent { get; set; }
        public string image { get; set; }
         
       /// <summary>
       /// Reads the first space-separated token of loc as a whole number, dropping any fraction.
       /// Example: loc "120.5 -40.25" gives token "120.5", then "120" after the split on '.', then
       /// parses to 120.
       /// </summary>
       public short locX
        {
            get
            {
                short result = 0;
                if (!string.IsNullOrEmpty(loc))
                {
                    string[] locArray = loc.Split(' ');
                    if (locArray.Length >= 1)
                    {
                        // Cutting at '.' and then at ',' drops a fractional part written with
                        // either separator, so "120,75" also gives 120.
                        locArray = locArray[0].Split('.');
                        locArray = locArray[0].Split(',');
                        // On a failed parse TryParse sets result to 0, so text that is not a
                        // number, or one outside the short range such as "40000", yields 0 rather
                        // than an error.
                        short.TryParse(locArray[0], out result);
                    }
                }
                
                return result;
            }
        }
        /// <summary>
        /// Same steps as locX but on the second token. Example: "120.5 -40.25" gives -40. A loc
        /// with a single token gives 0.
        /// </summary>
        public short locY
        {
            get
            {
                short result = 0;
                if (!string.IsNullOrEmpty(loc))
                {
                    string[] locArray = loc.Split(' ');
                    if (locArray.Length >= 2)
                    {
                        locArray = locArray[1].Split('.');
                        locArray = locArray[0].Split(',');
                        short.TryParse(locArray[0], out result);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Needs exactly two space-separated tokens. Example: "80 40" gives 80, while "80" or "80
        /// 40 10" give 0. Parsing uses the current culture's number format, and a failed parse also
        /// gives 0.
        /// </summary>
        public decimal sizeX
        {
            get
            {
                decimal result = default(decimal);
                if (!string.IsNullOrEmpty(size))
                {
                    string[] sizeArray = size.Split(' ');
                    if (sizeArray.Length == 2)
                    {
                        decimal.TryParse(sizeArray[0], out result);
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// The second token of a two-token size, under the same rules as sizeX. Example: "80 40"
        /// gives 40.
        /// </summary>
        public decimal sizeY
        {
            get
            {
                decimal result = default(decimal);
                 if (!string.IsNullOrEmpty(size))
                {
                    string[] sizeArray = size.Split(' ');
                    if (sizeArray.Length == 2)
                    {
                        decimal.TryParse(sizeArray[1], out result);
                    }
                }

                return result;
            }
        }
        public Nullable<int> duration { get; set; }
        public Nullable<int> start { get; set; }
        public info info { get; set; }

        /// <summary>
        /// Adds each property only when it is set: strings when non-empty, ints and doubles when
        /// greater than 0, flags when true, and nullables when they have a value. A real 0 or false
        /// is therefore never emitted. Keys appear in the order they are added, and each name is
        /// added at most once, so the dictionary Add never meets a duplicate.
        /// </summary>
        public IDictionary<string, object> GetExpando()
        {
            IDictionary<string, object> expando = new ExpandoObject();
            if (!string.IsNullOrEmpty(key))
            {
                expando.Add("key", key);
            }
            if (!string.IsNullOrEmpty(text))
            {
                expando.Add("text", text);
            }
            if (isGroup)
            {
                expando.Add("isGroup", isGroup);
            }
            if (duplicate)
            {
                expando.Add("duplicate", duplicate);
            }
            if (!string.IsNullOrEmpty(figure))
            {
                expando.Add("figure", figure);
            }
            if (!string.IsNullOrEmpty(category))
            {
                expando.Add("category", category);
            }
            if (!string.IsNullOrEmpty(group))
            {
                expando.Add("group", group);
            }
            if (!string.IsNullOrEmpty(loc))
            {
                expando.Add("loc", loc);
            }
            if (!string.IsNullOrEmpty(size))
            {
                expando.Add("size", size);
            }
            if (!string.IsNullOrEmpty(taskType))
            {
                expando.Add("taskType", taskType);
            }
            if (!string.IsNullOrEmpty(documentType))
            {
                expando.Add("documentType", documentType);
            }
            if (!string.IsNullOrEmpty(item))
            {
                expando.Add("item", item);
            }
            if (eventType > 0)
            {
                expando.Add("eventType", eventType);
            }
            if (eventDimension > 0)
            {
                expando.Add("eventDimension", eventDimension);
            }

            if (!string.IsNullOrEmpty(color))
            {
                expando.Add("color", color);
            }
            if (!string.IsNullOrEmpty(bordercolor))
            {
                expando.Add("bordercolor", bordercolor);
            }
            if (!string.IsNullOrEmpty(textColor))
            {
                expando.Add("textColor", textColor);
            }

            if (!string.IsNullOrEmpty(textAlign))
            {
                string textAlignValue = textAlign;
                // Matches named positions case-insensitively and turns them into a four-number
                // string. Example: "TopRight" becomes "1 0 0 0" and "center" becomes "0.5 0.5 0
                // 0".
                switch (textAlign.ToLower())
                {
                    case "topleft":
                        textAlignValue = "0 0 0 0";
                        break;
                    case "topright":
                        textAlignValue = "1 0 0 0";
                        break;
                    case "bottomleft":
                        textAlignValue = "0 1 0 0";
                        break;
                    case "bottomright":
                        textAlignValue = "1 1 0 0";
                        break;
                    case "leftcenter":
                        textAlignValue = "0 0.5 0 0";
                        break;
                    case "rightcenter":
                        textAlignValue = "1 0.5 0 0";
                        break;
                    case "middletop":
                        textAlignValue = "0.5 0 0 0";
                        break;
                    case "middlebottom":
                        textAlignValue = "0.5 1 0 0";
                        break;
                    case "center":
                        textAlignValue = "0.5 0.5 0 0";
                        break;
                }
                // A value matching none of the cases is passed through unchanged, so an already
                // numeric string such as "0 0.5 0 0" survives as is.
                expando.Add("textAlign", textAlignValue);
            }
            if (zOrder > 0)
            {
                expando.Add("zOrder", zOrder);
            }
            if (borderwidth > 0)
            {
                expando.Add("borderwidth", borderwidth);
            }
            if (!string.IsNullOrEmpty(font))
            {
                expando.Add("font", font);
            }
            // A node has no constructor default for strokeWidth, unlike link, so it is left out
            // unless set above 0.
            if (strokeWidth > 0)
            {
                expando.Add("strokeWidth", strokeWidth);
            }
            if (strokeDashArray != null && strokeDashArray.Length > 0)
            {
                expando.Add("strokeDashArray", strokeDashArray);
            }
            if (colortransparency > 0)
            {
                expando.Add("colortransparency", colortransparency);
            }
            if (bordercolortransparency > 0)
            {
                expando.Add("bordercolortransparency", bordercolortransparency);
            }
            if (textColortransparency > 0)
            {
                expando.Add("textColortransparency", textColortransparency);
            }
            if (isSubProcess)
            {
                expando.Add("isSubProcess", isSubProcess);
            }
            if (isAdHoc)
            {
                expando.Add("isAdHoc", isAdHoc);
            }
            if (isTransaction)
            {
                expando.Add("isTransaction", isTransaction);
            }
            if (isLoop)
            {
                expando.Add("isLoop", isLoop);
            }
            if (isParallel)
            {
                expando.Add("isParallel", isParallel);
            }

            if (isCall)
            {
                expando.Add("isCall", isCall);
            }

            if (!string.IsNullOrEmpty(subprocessKey))
            {
                expando.Add("subprocessKey", subprocessKey);
            }
            if (gatewayType > 0)
            {
                expando.Add("gatewayType", gatewayType);
            }

            if (info != null)
            {
                // The info object itself is stored, not its fields, so it is serialized as a
                // nested object under "info".
                expando.Add("info", info);
            }

            if (row != null)
            {
                // Each nullable grid value is unwrapped to a plain int, the same as time, duration
                // and start.
                expando.Add("row", (int)row);
            }

            if (col != null)
            {
                expando.Add("col", (int)col);
            }

            if (rowSpan != null)
            {
                expando.Add("rowSpan", (int)rowSpan);
            }

            if (columnSpan != null)
            {
                expando.Add("columnSpan", (int)columnSpan);
            }

            if (!string.IsNullOrEmpty(title))
            {
                expando.Add("title", title);
            }

            if (!string.IsNullOrEmpty(description))
            {
                expando.Add("description", description);
            }
            if (!string.IsNullOrEmpty(parent))
            {
                expando.Add("parent", parent);
            }
            if (!string.IsNullOrEmpty(image))
            {
                expando.Add("image", image);
            }
            if (duration != null)
            {
                expando.Add("duration", (int)duration);
            }
            if (start != null)
            {
                expando.Add("start", (int)start);
            }

            return expando;
        }

        /// <summary>
        /// Produces a tab-led, tab-separated line of key, text, group and loc, with the spaces in
        /// loc also turned into tabs. Example: key "k", text "t", group "g" and loc "10 20" give
        /// "\tk\tt\tg\t10\t20". Null fields print as empty.
        /// </summary>
        public override string ToString()
    {
        var values = new[]
        {
            key,
            text,
            group,
            string.IsNullOrEmpty(loc) ? "" : loc.Replace(' ', '\t'),
        };
        string strValues = "\t{0}\t{1}\t{2}\t{3}";
        // The string[] converts to the params object[] through array covariance, so each of the
        // four elements fills one placeholder.
        return string.Format(strValues, values);
    }
}
public class info
{
    public string type { get; set; }
    public int id { get; set; }
    public int meta { get; set; }
    public int? parent { get; set; }
    public int parentMeta1 { get; set; }
    public int parentMeta2 { get; set; }
    public bool deletable { get; set; }
    public IDictionary<string, object> extra { get; set; }

    /// <summary>
    /// Creates the extra dictionary on first use. The dictionary Add throws if the same property
    /// name is added twice.
    /// </summary>
    public void add(string property, object value)
    {
        if (extra == null)
        {
            extra = new Dictionary<string, object>();
        }
        extra.Add(property, value);
    }
}

/// <summary>
/// nodes and links have no initializer, so they stay null until assigned or deserialized.
/// </summary>
public class diagram
{
    public string diagramType { get; set; }
    public List<node> nodes { get; set; }
    public List<link> links { get; set; }
    /// <summary>
    /// These parts of a stored diagram are not read here; they are kept as parsed and written
    /// back unchanged when a diagram is copied.
    /// </summary>
    public object pallate { get; set; }
    public object metadata { get; set; }
    public object extra { get; set; }
    public object relations { get; set; }
    public object isNew { get; set; }
}
