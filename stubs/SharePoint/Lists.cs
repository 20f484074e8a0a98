// Stand-in for the SharePoint client object model (CSOM), namespace Microsoft.SharePoint.Client: lists and
// libraries, fields, content types, views, items (CAML queries), folders and files over the in-memory farm.
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The lists of a web.</summary>
    public class ListCollection : ClientObjectCollection<List>
    {
        internal ListCollection(ClientRuntimeContext ctx, Func<object> web)
            : base(ctx, web, o => ((WebS)o).Lists.Select(l => new List(ctx, () => l)), "Web", true)
        {
        }

        internal WebS WebState => (WebS)Backing;

        public List Add(ListCreationInformation parameters)
        {
            var (title, template, description) = (parameters.Title, parameters.TemplateType, parameters.Description);
            var list = new List(Ctx, () => null, "List '" + title + "'");
            Ctx.Q(() => list.Bind(Farm.NewList(WebState, title, template, description)));
            return list;
        }

        public List GetByTitle(string title) =>
            new(Ctx, () => WebState.Lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)), "List '" + title + "'");

        public List GetById(Guid id) => new(Ctx, () => WebState.Lists.FirstOrDefault(l => l.Id == id), "List '" + id + "'");
    }

    /// <summary>A list or library; its items, fields, content types and views live in the farm.</summary>
    public class List : ClientObject
    {
        Folder rootFolder;
        FieldCollection fields;
        ContentTypeCollection contentTypes;
        ViewCollection views;

        internal List(ClientRuntimeContext ctx, Func<object> find, string what = "List") : base(ctx, find, what)
        {
        }

        internal ListS S => (ListS)Backing;
        public Guid Id => S.Id;
        public int ItemCount => S.Items.Count;
        public string Title { get => S.Title; set => Ctx.Q(() => S.Title = value); }
        public bool OnQuickLaunch { get => S.OnQuickLaunch; set => Ctx.Q(() => S.OnQuickLaunch = value); }
        public bool EnableVersioning { get => S.EnableVersioning; set => Ctx.Q(() => S.EnableVersioning = value); }
        public bool EnableMinorVersions { get => S.EnableMinorVersions; set => Ctx.Q(() => S.EnableMinorVersions = value); }
        public bool EnableFolderCreation { get => S.EnableFolderCreation; set => Ctx.Q(() => S.EnableFolderCreation = value); }
        public bool ContentTypesEnabled { get => S.ContentTypesEnabled; set => Ctx.Q(() => S.ContentTypesEnabled = value); }
        public FieldCollection Fields => fields ??= new FieldCollection(Ctx, () => S);
        public ContentTypeCollection ContentTypes => contentTypes ??= new ContentTypeCollection(Ctx, () => S, o => ((ListS)o).ContentTypes);
        public ViewCollection Views => views ??= new ViewCollection(Ctx, this);
        public View DefaultView => new(Ctx, () => S.Views.FirstOrDefault(v => v.Id == S.DefaultViewId), this, "Default view");
        public Folder RootFolder => rootFolder ??= new Folder(Ctx, () => new Farm.FolderRef(S, null), "Root folder");
        public Web ParentWeb => new(Ctx, () => S.Web);

        /// <summary>The items that the CAML selects, read when the batch runs (before its writes).</summary>
        public ListItemCollection GetItems(CamlQuery query)
        {
            var xml = query?.ViewXml;
            var items = new ListItemCollection(Ctx, () => S);
            Ctx.Read(() =>
            {
                var list = S;
                items.Items = Farm.Query(list, xml).Select(i => new ListItem(Ctx, () => list, () => i, false)).ToList();
            });
            return items;
        }

        /// <summary>A new item; it is created by its first Update at ExecuteQuery.</summary>
        public ListItem AddItem(ListItemCreationInformation parameters) => new(Ctx, () => S, null, true);

        /// <summary>
        /// Does nothing in this stub, because each setter above already queues its own change when
        /// it is assigned. In CSOM, new property values stay on the client until Update queues them
        /// for ExecuteQuery, so a stub caller that leaves out Update still sees its changes stored.
        /// </summary>
        public void Update()
        {
        }

        public void DeleteObject() => Ctx.Q(() => S.Web.Lists.Remove(S));
    }

    /// <summary>The columns of a web, a list or a content type.</summary>
    public class FieldCollection : ClientObjectCollection<Field>
    {
        internal FieldCollection(ClientRuntimeContext ctx, Func<object> owner)
            : base(ctx, owner, o => Of(o).Select(f => new Field(ctx, () => f, "Field")))
        {
        }

        static IEnumerable<FieldS> Of(object owner) => owner switch
        {
            WebS w => w.Fields,
            ListS l => l.Fields,
            CtS c => Farm.FieldsOf(c),
            _ => Enumerable.Empty<FieldS>(),
        };

        public Field GetByInternalNameOrTitle(string strName) => new(Ctx, () =>
            Of(Backing).FirstOrDefault(f => f.InternalName == strName) ?? Of(Backing).FirstOrDefault(f => string.Equals(f.Title, strName, StringComparison.OrdinalIgnoreCase)),
            "Field '" + strName + "'");

        public Field GetByTitle(string title) => new(Ctx, () => Of(Backing).FirstOrDefault(f => string.Equals(f.Title, title, StringComparison.OrdinalIgnoreCase)), "Field '" + title + "'");

        /// <summary>Creates a site or list column from its schema XML (see Farm.ParseField for the name rule).</summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            var field = new Field(Ctx, () => null, "Field");
            Ctx.Q(() =>
            {
                var owner = Backing;
                var f = Farm.ParseField(schemaXml, Of(owner), options.HasFlag(AddFieldOptions.AddFieldInternalNameHint));
                switch (owner)
                {
                    case WebS w:
                        w.Fields.Add(f);
                        break;
                    case ListS l:
                        l.Fields.Add(f);
                        if (addToDefaultView || options.HasFlag(AddFieldOptions.AddFieldToDefaultView))
                            l.Views.FirstOrDefault(v => v.Id == l.DefaultViewId)?.Fields.Add(f.InternalName);
                        break;
                    default:
                        throw Farm.Error("Fields cannot be created on a content type from XML.");
                }
                field.Bind(f);
            });
            return field;
        }

        /// <summary>Adds an existing column: to a list (a copy), to a content type (a link) or to a web.</summary>
        public Field Add(Field field)
        {
            Ctx.Q(() =>
            {
                var f = field.S;
                switch (Backing)
                {
                    case ListS l: Farm.EnsureListField(l, f); break;
                    case CtS c: Farm.AddLink(c, f, false); break;
                    case WebS w: if (!w.Fields.Contains(f)) w.Fields.Add(f); break;
                }
            });
            return field;
        }
    }

    /// <summary>A column.</summary>
    public class Field : ClientObject
    {
        internal Field(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what)
        {
        }

        internal FieldS S => (FieldS)Backing;
        public Guid Id => S.Id;
        public string InternalName => S.InternalName;
        public FieldType FieldTypeKind => S.Kind;
        public string Title { get => S.Title; set => Ctx.Q(() => S.Title = value); }
        public string Group { get => S.Group; set => Ctx.Q(() => S.Group = value); }
        public bool Hidden { get => S.Hidden; set => Ctx.Q(() => S.Hidden = value); }
        public bool Indexed { get => S.Indexed; set => Ctx.Q(() => S.Indexed = value); }
        public void SetShowInDisplayForm(bool value) => Ctx.Q(() => S.ShowInDisplayForm = value);
        public void SetShowInEditForm(bool value) => Ctx.Q(() => S.ShowInEditForm = value);
        public void SetShowInNewForm(bool value) => Ctx.Q(() => S.ShowInNewForm = value);

        /// <summary>
        /// Empty, as in List.Update: the Title, Group, Hidden and Indexed setters queue their
        /// changes themselves. In CSOM those property changes are only sent once Update is called.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>The content types of a web (own or available) or of a list.</summary>
    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        readonly Func<object, IEnumerable<CtS>> cts;

        internal ContentTypeCollection(ClientRuntimeContext ctx, Func<object> owner, Func<object, IEnumerable<CtS>> cts)
            : base(ctx, owner, o => cts(o).Select(c => new ContentType(ctx, () => c, "Content type")))
        {
            this.cts = cts;
        }

        /// <summary>Like the server, a missing id does not fail the load; reading the object does.</summary>
        public ContentType GetById(string contentTypeId) =>
            new(Ctx, () => cts(Backing).FirstOrDefault(c => string.Equals(c.Id, contentTypeId, StringComparison.OrdinalIgnoreCase)), "Content type " + contentTypeId) { NullAllowed = true };

        /// <summary>A web content type whose id is the parent's followed by 00 and a GUID.</summary>
        public ContentType Add(ContentTypeCreationInformation parameters)
        {
            var (name, group, description, parent) = (parameters.Name, parameters.Group, parameters.Description, parameters.ParentContentType);
            var ct = new ContentType(Ctx, () => null, "Content type " + name);
            Ctx.Q(() =>
            {
                var web = Backing as WebS ?? throw Farm.Error("Content types can only be created on a web.");
                var p = parent?.TryResolve() as CtS ?? throw Farm.Error("The parent content type of \"" + name + "\" is missing.", "System.ArgumentException");
                ct.Bind(Farm.CreateCt(web, p, name, group, description));
            });
            return ct;
        }

        /// <summary>Copies a site content type into the list; a list that already has it fails.</summary>
        public ContentType AddExistingContentType(ContentType contentType)
        {
            var ct = new ContentType(Ctx, () => null, "Content type");
            Ctx.Q(() =>
            {
                var list = Backing as ListS ?? throw Farm.Error("Only a list can take an existing content type.");
                var src = contentType.S;
                if (list.ContentTypes.Any(c => c.Id == src.Id || c.ParentId == src.Id || c.Name == src.Name))
                    throw Farm.Error("A duplicate content type \"" + src.Name + "\" was found.");
                ct.Bind(Farm.CopyCt(src, list));
            });
            return ct;
        }
    }

    /// <summary>
    /// A content type. Changes made since the last Update (name, field links, Required) are pushed by
    /// Update(true) to the child and list content types that still hold the old values.
    /// </summary>
    public class ContentType : ClientObject
    {
        internal ContentType(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what)
        {
        }

        internal CtS S => (CtS)Backing;
        public ContentTypeId Id => new(S.Id);
        public string StringId => S.Id;
        public string Group => S.Group;
        public ContentType Parent => new(Ctx, () => Farm.ParentOf(S), "Parent content type");
        public FieldCollection Fields => new(Ctx, () => S);
        public FieldLinkCollection FieldLinks => new(Ctx, this);
        public bool ReadOnly { get => S.ReadOnly; set => Ctx.Q(() => S.ReadOnly = value); }
        public string DocumentTemplate { get => S.DocumentTemplate; set => Ctx.Q(() => S.DocumentTemplate = value); }

        public string Name
        {
            get => S.Name;
            set => Ctx.Q(() =>
            {
                var c = S;
                var old = c.Name;
                if (old == value) return;
                if (c.ReadOnly) throw Farm.Error("The content type \"" + old + "\" is read only.");
                c.Name = value;
                c.Pending.Add(d =>
                {
                    if (d.Name == old) d.Name = value;
                });
            });
        }

        public void Update(bool updateChildren) => Ctx.Q(() =>
        {
            var c = S;
            if (updateChildren)
                foreach (var d in Farm.Descendants(c).ToList())
                    foreach (var change in c.Pending) change(d);
            c.Pending.Clear();
        });

        public void DeleteObject() => Ctx.Q(() =>
        {
            var c = S;
            if (c.ReadOnly) throw Farm.Error("The content type \"" + c.Name + "\" is read only.");
            if (c.List == null)
            {
                c.Web.ContentTypes.Remove(c);
                return;
            }
            c.List.ContentTypes.Remove(c);
            if (c.List.CtOrder?.Contains(c.Id) == true) c.List.CtOrder = c.List.CtOrder.Where(i => i != c.Id).ToList();
        });
    }

    /// <summary>The column links of a content type.</summary>
    public class FieldLinkCollection : ClientObjectCollection<FieldLink>
    {
        readonly ContentType ct;

        internal FieldLinkCollection(ClientRuntimeContext ctx, ContentType ct)
            : base(ctx, () => ct.S, o => ((CtS)o).Links.Select(l => new FieldLink(ctx, () => l, ct)), "Content type")
        {
            this.ct = ct;
        }

        public FieldLink Add(FieldLinkCreationInformation parameters)
        {
            var field = parameters.Field;
            var link = new FieldLink(Ctx, () => null, ct);
            Ctx.Q(() =>
            {
                var c = ct.S;
                var f = field.S;
                Farm.AddLink(c, f, true);
                c.Pending.Add(d => Farm.AddLink(d, f, false));
                link.Bind(c.Links.First(l => l.FieldId == f.Id));
            });
            return link;
        }

        public FieldLink GetById(Guid id) => new(Ctx, () => ct.S.Links.FirstOrDefault(l => l.FieldId == id), ct, "Field link " + id);
    }

    /// <summary>A content type's link to a column.</summary>
    public class FieldLink : ClientObject
    {
        readonly ContentType ct;

        internal FieldLink(ClientRuntimeContext ctx, Func<object> find, ContentType ct, string what = "Field link") : base(ctx, find, what)
        {
            this.ct = ct;
        }

        LinkS L => (LinkS)Backing;

        public bool Required
        {
            get => L.Required;
            set => Ctx.Q(() =>
            {
                var l = L;
                l.Required = value;
                ct.S.Pending.Add(d =>
                {
                    var dl = d.Links.FirstOrDefault(x => x.FieldId == l.FieldId);
                    if (dl != null) dl.Required = value;
                });
            });
        }
    }

    /// <summary>The views of a list.</summary>
    public class ViewCollection : ClientObjectCollection<View>
    {
        readonly List list;

        internal ViewCollection(ClientRuntimeContext ctx, List list)
            : base(ctx, () => list.S, o => ((ListS)o).Views.Select(v => new View(ctx, () => v, list, "View")), "List")
        {
            this.list = list;
        }

        public View Add(ViewCreationInformation parameters)
        {
            var (title, fields, rowLimit, isDefault) = (parameters.Title, parameters.ViewFields?.ToList(), parameters.RowLimit, parameters.SetAsDefaultView);
            var view = new View(Ctx, () => null, list, "View '" + title + "'");
            Ctx.Q(() =>
            {
                var l = list.S;
                var v = new ViewS { RowLimit = rowLimit == 0 ? 30 : rowLimit, Title = title };
                foreach (var f in fields ?? new List<string>()) v.Fields.Add(View.FieldName(l, f));
                l.Views.Add(v);
                if (isDefault) l.DefaultViewId = v.Id;
                view.Bind(v);
            });
            return view;
        }

        public View GetByTitle(string strTitle) =>
            new(Ctx, () => list.S.Views.FirstOrDefault(v => string.Equals(v.Title, strTitle, StringComparison.OrdinalIgnoreCase)), list, "View '" + strTitle + "'");
    }

    /// <summary>A list view.</summary>
    public class View : ClientObject
    {
        readonly List list;

        internal View(ClientRuntimeContext ctx, Func<object> find, List list, string what) : base(ctx, find, what)
        {
            this.list = list;
        }

        internal ViewS S => (ViewS)Backing;
        public Guid Id => S.Id;
        public string Title { get => S.Title; set => Ctx.Q(() => S.Title = value); }
        public string ViewQuery { get => S.Query; set => Ctx.Q(() => S.Query = value); }
        public ViewFieldCollection ViewFields => new(Ctx, this, list);

        /// <summary>
        /// Empty in this stub: the Title and ViewQuery setters and ViewFields.Add queue their
        /// changes at once. CSOM keeps such view changes on the client until Update is called.
        /// </summary>
        public void Update()
        {
        }

        internal static string FieldName(ListS list, string name) =>
            (list.Field(name) ?? list.Fields.FirstOrDefault(f => string.Equals(f.Title, name, StringComparison.OrdinalIgnoreCase)))?.InternalName
            ?? throw Farm.Error("Column '" + name + "' does not exist. It may have been deleted by another user.", "System.ArgumentException");
    }

    /// <summary>The internal names of a view's columns.</summary>
    public class ViewFieldCollection : ClientObjectCollection<string>
    {
        readonly View view;
        readonly List list;

        internal ViewFieldCollection(ClientRuntimeContext ctx, View view, List list) : base(ctx, () => view.S, o => ((ViewS)o).Fields, "View")
        {
            this.view = view;
            this.list = list;
        }

        public string SchemaXml => string.Concat(view.S.Fields.Select(f => "<FieldRef Name=\"" + f + "\" />"));

        public void Add(string strField) => Ctx.Q(() =>
        {
            var v = view.S;
            var name = View.FieldName(list.S, strField);
            if (!v.Fields.Contains(name)) v.Fields.Add(name);
        });
    }

    /// <summary>Items that a GetItems query returned (a snapshot taken at ExecuteQuery).</summary>
    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        internal List<ListItem> Items;

        internal ListItemCollection(ClientRuntimeContext ctx, Func<object> list) : base(ctx, list, null, "List")
        {
        }

        internal override List<ListItem> Snapshot() =>
            Items ?? throw new InvalidOperationException("The collection has not been initialized. It has not been requested or the request has not been executed.");
    }

    /// <summary>
    /// A list item. Values set through the indexer stay on the client (and read back) until Update
    /// sends them; the server stores them by field type.
    /// </summary>
    public class ListItem : ClientObject
    {
        readonly Func<ListS> list;
        readonly bool isNew;
        readonly Dictionary<string, object> pending = new();

        internal ListItem(ClientRuntimeContext ctx, Func<ListS> list, Func<object> find, bool isNew, string what = "Item") : base(ctx, find, what)
        {
            this.list = list;
            this.isNew = isNew;
        }

        internal ItemS S => (ItemS)Backing;
        public int Id => S.Id;

        /// <summary>For a Site Pages item the file name without ".aspx", else the Title.</summary>
        public string DisplayName
        {
            get
            {
                var it = S;
                return it.List.TemplateType == 119 && it["FileLeafRef"] is string leaf
                    ? (leaf.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) ? leaf[..^5] : leaf)
                    : it["Title"] as string;
            }
        }

        public object this[string fieldName]
        {
            get => pending.TryGetValue(fieldName, out var v) ? v : S[fieldName];
            set => pending[fieldName] = value;
        }

        public Dictionary<string, object> FieldValues
        {
            get
            {
                var it = S;
                var values = it.List.Fields.Where(f => f.Kind != FieldType.Computed).ToDictionary(f => f.InternalName, f => it[f.InternalName]);
                foreach (var kv in pending) values[kv.Key] = kv.Value;
                return values;
            }
        }

        public void Update()
        {
            var values = pending.ToList();
            Ctx.Q(() =>
            {
                var it = isNew ? TryResolve() as ItemS ?? Bind(Farm.NewItem(list(), null, null, false)) : S;
                foreach (var kv in values) Farm.SetValue(it, kv.Key, kv.Value);
                pending.Clear();
            });
        }

        public void DeleteObject() => Ctx.Q(() => Farm.DeleteItem(S));
    }

    /// <summary>A folder of a library or list (the root folder or a folder item).</summary>
    public class Folder : ClientObject
    {
        internal Folder(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what, true)
        {
        }

        internal Farm.FolderRef S => (Farm.FolderRef)Backing;
        public string Name => S.Item == null ? S.List.Leaf : (string)S.Item["FileLeafRef"];
        public string ServerRelativeUrl => S.Url;
        public FileCollection Files => new(Ctx, this);
        public ListItem ListItemAllFields => new(Ctx, () => S.List, () => S.Item, false, "Folder item");

        /// <summary>The content types offered on the list's New menu, in order; null until set.</summary>
        public IList<ContentTypeId> UniqueContentTypeOrder
        {
            // Only the root folder reports an order here; a folder item always gives null.
            // SharePoint keeps a separate order on any folder.
            get => S.Item == null ? S.List.CtOrder?.Select(i => new ContentTypeId(i)).ToList() : null;
            set
            {
                var ids = value?.Select(v => v.StringValue).ToList();
                Ctx.Q(() =>
                {
                    var f = S;
                    var bad = ids?.FirstOrDefault(i => !f.List.ContentTypes.Any(c => c.Id == i));
                    if (bad != null) throw Farm.Error("The content type " + bad + " is not in the list.", "System.ArgumentException");
                    // On a folder item the ids are checked and then dropped, unlike SharePoint,
                    // which stores the order on that folder.
                    if (f.Item == null) f.List.CtOrder = ids;
                });
            }
        }

        /// <summary>
        /// Does nothing here, since the UniqueContentTypeOrder setter queues its change itself. In
        /// CSOM a changed folder property is sent only by Update.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>The files of a folder.</summary>
    public class FileCollection : ClientObjectCollection<File>
    {
        readonly Folder folder;

        internal FileCollection(ClientRuntimeContext ctx, Folder folder)
            : base(ctx, () => folder.S, o => Files((Farm.FolderRef)o).Select(i => new File(ctx, () => i, "File")), "Folder", true)
        {
            this.folder = folder;
        }

        static IEnumerable<ItemS> Files(Farm.FolderRef f) => f.List.Items.Where(i => !i.IsFolder && Farm.Same(Farm.ParentOf(i.FileRef), f.Url));

        /// <summary>Adds a file; Url is server-relative or relative to the folder, whose folder must exist.</summary>
        public File Add(FileCreationInformation parameters)
        {
            var (url, content, overwrite) = (parameters.Url, parameters.Content, parameters.Overwrite);
            var file = new File(Ctx, () => null, "File " + url);
            Ctx.Q(() => file.Bind(Farm.AddFile(folder.S, url, content, overwrite)));
            return file;
        }
    }

    /// <summary>A file in a library.</summary>
    public class File : ClientObject
    {
        internal File(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what, true)
        {
        }

        internal ItemS S => (ItemS)Backing;
        public string ServerRelativeUrl => S.FileRef;
        public ListItem ListItemAllFields => new(Ctx, () => S.List, () => S, false, "File item");

        /// <summary>
        /// The scope argument is ignored in this stub, which gives a manager for the file whatever
        /// scope is passed. In SharePoint the scope picks the shared or personal view of the page.
        /// </summary>
        public WebParts.LimitedWebPartManager GetLimitedWebPartManager(WebParts.PersonalizationScope scope) => new(Ctx, this);
    }
}
