// Stand-in for the SharePoint client object model (CSOM), namespace Microsoft.SharePoint.Client: the context,
// batching (writes queued until ExecuteQuery, loads and queries satisfied there), and the plain types.
// It works on the in-memory farm of Farm.cs; written from the library's calls, not from Microsoft's code.
using System.Collections;
using System.Linq.Expressions;
using System.Net;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Base of the client objects: the context it came from and how it finds its server object. A
    /// missing object fails when it is loaded or written, at ExecuteQuery.
    /// </summary>
    public class ClientObject
    {
        readonly Func<object> find;
        readonly string what;
        readonly bool fileKind;
        object found;
        internal readonly ClientRuntimeContext Ctx;
        internal bool NullAllowed;

        internal ClientObject(ClientRuntimeContext ctx, Func<object> find, string what = "The object", bool fileKind = false)
        {
            Ctx = ctx;
            this.find = find;
            this.what = what;
            this.fileKind = fileKind;
        }

        public ClientRuntimeContext Context => Ctx;

        internal object TryResolve() => found ??= find?.Invoke();

        internal object Backing => TryResolve() ?? throw (fileKind ? Farm.NotFound(what) : Farm.Error(what + " does not exist at site with URL '" + Ctx.Url + "'.", "System.ArgumentException"));

        internal T Bind<T>(T state)
        {
            found = state;
            Farm.OnUndo(() => found = null);
            return state;
        }
    }

    internal interface IFiltered
    {
        void SetFilter(Delegate predicate);
    }

    /// <summary>A collection read live from the farm (a filtered Load narrows what it yields).</summary>
    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T>, IFiltered
    {
        readonly Func<object, IEnumerable<T>> items;
        Func<T, bool> filter;

        internal ClientObjectCollection(ClientRuntimeContext ctx, Func<object> owner, Func<object, IEnumerable<T>> items, string what = "The object", bool fileKind = false)
            : base(ctx, owner, what, fileKind)
        {
            this.items = items;
        }

        internal virtual List<T> Snapshot()
        {
            var l = items(Backing).ToList();
            return filter == null ? l : l.Where(filter).ToList();
        }

        public int Count => Snapshot().Count;
        public T this[int index] => Snapshot()[index];
        public IEnumerator<T> GetEnumerator() => Snapshot().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        void IFiltered.SetFilter(Delegate predicate) => filter = (Func<T, bool>)predicate;
    }

    internal sealed class QueryResult<T> : IEnumerable<T>
    {
        internal List<T> Items;
        public IEnumerator<T> GetEnumerator() => (Items ?? throw new InvalidOperationException("The query has not been executed.")).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Holds the pending batch. ExecuteQuery raises ExecutingWebRequest, runs the queries on the state
    /// from before the batch, applies the writes in order (all or nothing), then checks every loaded
    /// object exists; any failure is a ServerException.
    /// </summary>
    public class ClientRuntimeContext : IDisposable
    {
        readonly List<Action> reads = new(), writes = new();
        readonly List<ClientObject> loads = new();

        public ClientRuntimeContext(string webFullUrl)
        {
            Url = webFullUrl;
        }

        public string Url { get; }
        public ICredentials Credentials { get; set; }
        public int RequestTimeout { get; set; }
        public WebRequestExecutorFactory WebRequestExecutorFactory { get; set; } = new WebRequestExecutorFactory();
        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        internal void Q(Action write) => writes.Add(write);
        internal void Read(Action read) => reads.Add(read);

        internal ClientContext ContextFor(string url)
        {
            var c = new ClientContext(url) { Credentials = Credentials };
            c.ExecutingWebRequest += ExecutingWebRequest;
            return c;
        }

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null) throw new ArgumentNullException(nameof(clientObject));
            loads.Add(clientObject);
            foreach (var r in retrievals)
            {
                var body = r.Body is UnaryExpression u && u.NodeType == ExpressionType.Convert ? u.Operand : r.Body;
                if (body is MethodCallExpression m && m.Method.Name == "Where" && m.Arguments.Count == 2
                    && Expression.Lambda(m.Arguments[0], r.Parameters).Compile().DynamicInvoke(clientObject) is IFiltered coll)
                {
                    var predicate = m.Arguments[1] is UnaryExpression q && q.NodeType == ExpressionType.Quote ? q.Operand : m.Arguments[1];
                    coll.SetFilter(((LambdaExpression)predicate).Compile());
                }
            }
        }

        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects)
        {
            var result = new QueryResult<T>();
            Read(() => result.Items = clientObjects.ToList());
            return result;
        }

        public virtual void ExecuteQuery()
        {
            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs(new WebRequestExecutor(Url)));
            var rs = reads.ToList();
            var ws = writes.ToList();
            var ls = loads.ToList();
            reads.Clear();
            writes.Clear();
            loads.Clear();
            lock (Farm.Sync)
            {
                try
                {
                    var retry = new List<Action>();
                    foreach (var r in rs)
                    {
                        try { r(); }
                        catch (Exception) { retry.Add(r); }
                    }
                    Farm.Apply(ws, () =>
                    {
                        foreach (var r in retry) r();
                        foreach (var o in ls.Where(o => !o.NullAllowed)) _ = o.Backing;
                    });
                }
                catch (Exception e) when (e is not ServerException)
                {
                    throw new ServerException(e.Message, e.GetType().FullName);
                }
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Context for one site URL (the web at exactly that URL).</summary>
    public class ClientContext : ClientRuntimeContext
    {
        Web web;
        Site site;

        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
        }

        public Web Web => web ??= new Web(this, () => Farm.FindWeb(Url));
        public Site Site => site ??= new Site(this, () => Farm.FindWeb(Url)?.Site);
    }

    /// <summary>An error reported by the server; ServerErrorTypeName names its kind.</summary>
    public class ServerException : Exception
    {
        internal ServerException(string message, string serverErrorTypeName) : base(message)
        {
            ServerErrorTypeName = serverErrorTypeName;
        }

        public string ServerErrorTypeName { get; }
    }

    /// <summary>A value the server fills in at ExecuteQuery.</summary>
    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    /// <summary>Named by the library only; it has no members here.</summary>
    public sealed class ExceptionHandlingScope
    {
        ExceptionHandlingScope()
        {
        }
    }

    /// <summary>Passed to ExecutingWebRequest before each request.</summary>
    public class WebRequestEventArgs : EventArgs
    {
        internal WebRequestEventArgs(WebRequestExecutor executor)
        {
            WebRequestExecutor = executor;
        }

        public WebRequestExecutor WebRequestExecutor { get; }
    }

    /// <summary>A request towards the site; the HTTP request object is made only when asked for.</summary>
    public class WebRequestExecutor
    {
        readonly string url;
        HttpWebRequest request;

        internal WebRequestExecutor(string url)
        {
            this.url = url;
        }

        public WebHeaderCollection RequestHeaders { get; } = new WebHeaderCollection();
        public HttpWebRequest WebRequest => request ??= (HttpWebRequest)System.Net.WebRequest.Create(url);
    }

    /// <summary>Makes request executors for URLs under the site.</summary>
    public class WebRequestExecutorFactory
    {
        public WebRequestExecutor CreateWebRequestExecutor(ClientRuntimeContext context, string requestUrl) => new(requestUrl);
    }

    /// <summary>A CAML view for List.GetItems.</summary>
    public class CamlQuery
    {
        public string ViewXml { get; set; }

        public static CamlQuery CreateAllItemsQuery(int rowLimit) =>
            new() { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query><RowLimit>" + rowLimit + "</RowLimit></View>" };
    }

    /// <summary>A content type id ("0x..."); equal ids compare equal.</summary>
    public class ContentTypeId
    {
        internal ContentTypeId(string id)
        {
            StringValue = id;
        }

        public string StringValue { get; }
        public override string ToString() => StringValue;
        public override bool Equals(object obj) => obj is ContentTypeId o && string.Equals(o.StringValue, StringValue, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => StringValue.ToUpperInvariant().GetHashCode();
    }

    /// <summary>The value of a lookup field: the item id and its shown value.</summary>
    public class FieldLookupValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; internal set; }
    }

    /// <summary>Parameters of ListCollection.Add.</summary>
    public class ListCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int TemplateType { get; set; }
    }

    /// <summary>Parameters of List.AddItem (an item in the root folder).</summary>
    public class ListItemCreationInformation
    {
    }

    /// <summary>Parameters of ContentTypeCollection.Add.</summary>
    public class ContentTypeCreationInformation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public ContentType ParentContentType { get; set; }
    }

    /// <summary>Parameters of FieldLinkCollection.Add.</summary>
    public class FieldLinkCreationInformation
    {
        public Field Field { get; set; }
    }

    /// <summary>Parameters of FileCollection.Add.</summary>
    public class FileCreationInformation
    {
        public byte[] Content { get; set; }
        public bool Overwrite { get; set; }
        public string Url { get; set; }
    }

    /// <summary>Parameters of ViewCollection.Add.</summary>
    public class ViewCreationInformation
    {
        public string Title { get; set; }
        public string[] ViewFields { get; set; }
        public uint RowLimit { get; set; }
        public bool SetAsDefaultView { get; set; }
        public ViewType ViewTypeKind { get; set; }
    }

    /// <summary>Parameters of WebCollection.Add.</summary>
    public class WebCreationInformation
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string WebTemplate { get; set; }
        public int Language { get; set; }
    }

    /// <summary>Parameters of NavigationNodeCollection.Add.</summary>
    public class NavigationNodeCreationInformation
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool AsLastNode { get; set; }
        public NavigationNode PreviousNode { get; set; }
    }

    [Flags]
    public enum AddFieldOptions
    {
        DefaultValue = 0,
        AddFieldInternalNameHint = 8,
        AddFieldToDefaultView = 16,
    }

    public enum FeatureDefinitionScope
    {
        None = 0,
    }

    public enum FieldType
    {
        Invalid = 0, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL,
        Computed, Guid, MultiChoice, Calculated, File, User, ContentTypeId,
    }

    public enum ListTemplateType
    {
        GenericList = 100,
    }

    public enum RoleType
    {
        None = 0, Reader = 2, Administrator = 5, Editor = 6,
    }

    public enum ViewType
    {
        None = 0,
    }
}
