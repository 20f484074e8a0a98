/*
 * Loads ICView records together with their ViewWord links through Dapper, and runs a few lookups
 * that resolve view or meta item ids from word values. Most view loaders start from GetViewQuery
 * or GetViewTypeQuery, append WHERE filters, and run a multi-map query split at the ViewId column.
 * A per-call dictionary keyed on view id folds the repeated joined rows into one ICView, and each
 * word row is added to that view's Words list. Every query drops rows whose Status matches the
 * pattern '%":4,%'. Most methods that use dbCon return an empty result without querying when the
 * database passed in is not an IDatabase.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TestSyncLibrary.Repository.Extensions;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Repository
{
    public class ViewRepository : AbstractRepository<ICView, int>
    {
        /// <summary>
        /// Set only when the database given to the constructor also implements IDatabase; otherwise
        /// it is null, and most dbCon-based methods check for that before querying.
        /// </summary>
        private IDatabase dbCon;

        public ViewRepository(IGenericDatabase db):base(db)
        {
            // The as cast yields null instead of throwing when db is not an IDatabase.
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// Returns the single view with this id and its words, or null when no row matches; when
        /// dbCon is null it returns a new, empty ICView instead.
        /// </summary>
        public ICView GetView(int viewId)
        {
            if (dbCon != null)
            {
                var eq = this.GetViewQuery();
                eq.Append(" WHERE V.Id=" + viewId);
                // A view whose Status matches the exclusion pattern is not returned even when its
                // id matches.
                eq.Append(" AND V.STATUS NOT LIKE '%\":4,%' ");

                // Keyed by view id so that the several joined rows of one view, one per ViewWord,
                // all resolve to the same ICView instance.
                Dictionary<int, ICView> lookup = new Dictionary<int, ICView>();
                // Dapper passes each row to the map as two objects: columns before ViewId fill the
                // ICView and columns from ViewId on fill the ViewWord. Every row of a view returns
                // the same instance, so Distinct collapses them to one.
                return dbCon.Connection.Query<ICView, ViewWord, ICView>(
                eq.ToEnclosedTableString("\"", "\""),
                (V, VW) =>
                {
                    ICView query = null;

                    if (!lookup.TryGetValue(V.Id, out query))
                    {
                        // The first row's ICView becomes the shared instance, so its Words list
                        // must already exist because this and later rows add to it.
                        lookup.Add(V.Id, query = V);
                    }
                    // When the left join finds no ViewWord, the word object can arrive null, and
                    // the view is then kept with no words.
                    if (VW != null)
                    {
                        query.Words.Add(VW);
                    }
                    return query;
                }, splitOn: "ViewId").Distinct().FirstOrDefault();
            }

            return new ICView();
        }

        /// <summary>
        /// Loads the views whose ids are in viewIds, each with its words, and Dapper expands the
        /// Ids array into the IN list. Ids that match no view, or match only excluded views, are
        /// left out of the result.
        /// </summary>
        public List<ICView> GetViewsByIds(List<int> viewIds)
        {
            if (dbCon != null)
            {
                var eq = this.GetViewQuery();
                eq.Append(string.Format(" WHERE V.Id in {0}Ids ", ParameterPrefix));
                eq.Append(" AND V.STATUS NOT LIKE '%\":4,%' ");

                Dictionary<int, ICView> lookup = new Dictionary<int, ICView>();
                return dbCon.Connection.Query<ICView, ViewWord, ICView>(
                eq.ToEnclosedTableString("\"", "\""),
                param: new { Ids = viewIds.ToArray() },
                map: (V, VW) =>
                {
                    ICView query = null;

                    if (!lookup.TryGetValue(V.Id, out query))
                    {
                        lookup.Add(V.Id, query = V);
                    }
                    if (VW != null)
                    {
                        query.Words.Add(VW);
                    }
                    return query;
                }, splitOn: "ViewId").Distinct().ToList();
            }
            return new List<ICView>();
        }

        /// <summary>
        /// EnterpriseId of 0 or less skips the enterprise filter. A null viewTypeIds skips the type
        /// filter, while an empty list appends 1=0 so that nothing is returned. For example, ids 3
        /// and 7 append ' and V.TypeId In (3,7) '.
        /// </summary>
        public IEnumerable<ICView> GetViews(int EnterpriseId, List<int> viewTypeIds = null)
        {
            if (dbCon != null)
            {
                var eq = this.GetViewQuery();
                eq.Append(" WHERE V.STATUS NOT LIKE '%\":4,%' ");
                if (EnterpriseId > 0) { eq.Append(" and V.EnterpriseId = " + EnterpriseId); }
                if (viewTypeIds != null)
                {
                    eq.Append(viewTypeIds.Count == 0 ? " and 1=0 " : " and V.TypeId In (" + String.Join(",", viewTypeIds.Select(n => n.ToString()).ToArray()) + ") ");
                }

                Dictionary<int, ICView> lookup = new Dictionary<int, ICView>();
                return dbCon.Connection.Query<ICView, ViewWord, ICView>(
                eq.ToString(),
                (V, VW) =>
                {
                    ICView query = null;

                    if (!lookup.TryGetValue(V.Id, out query))
                    {
                        lookup.Add(V.Id, query = V);
                    }
                    // Unlike GetView, this also leaves out word rows whose WordId is 0 or less.
                    if (VW != null && VW.WordId > 0)
                    {
                        query.Words.Add(VW);
                    }
                    return query;
                }, splitOn: "ViewId").Distinct();
            }
            return new List<ICView>();
        }

        /// <summary>
        /// Finds views whose type item has a purpose-1 word matching viewType. The input is lowered
        /// and used as a LIKE pattern, so any wildcards in it take effect; when isSql is false the
        /// column is lowered as well, so both sides compare in lower case.
        /// </summary>
        public IEnumerable<ICView> GetViews(string viewType)
        {
            if (dbCon != null)
            {
                // Uses the lighter query, whose last join exposes the type's word as W for the
                // filter below.
                var eq = this.GetViewTypeQuery();
                eq.Append(string.Format(" WHERE V.STATUS NOT LIKE '%\":4,%' and " + (isSql ? "W.Value" : "lower(W.Value)") + " like {0}viewType", ParameterPrefix));

                Dictionary<int, ICView> lookup = new Dictionary<int, ICView>();
                return dbCon.Connection.Query<ICView, ViewWord, ICView>(
                eq.ToString(),
                (V, VW) =>
                {
                    ICView query = null;

                    if (!lookup.TryGetValue(V.Id, out query))
                    {
                        lookup.Add(V.Id, query = V);
                    }
                    if (VW != null && VW.WordId > 0)
                    {
                        query.Words.Add(VW);
                    }
                    return query;
                }, param: new { viewType = viewType.ToLower() }, splitOn: "ViewId").Distinct();
            }
            return new List<ICView>();
        }

        /// <summary>
        /// Loads views rooted at one meta item. A null viewIds means no id filter, and an empty
        /// list yields no rows. EnterpriseId of 0 or less skips the enterprise filter.
        /// fetchAutoCreatedViews true keeps only auto-created views, while false applies no filter
        /// on that flag.
        /// </summary>
        public IEnumerable<ICView> GetViewsByStartPoint(int startPointMetaItemId, IList<int> viewIds = null, bool fetchAutoCreatedViews = false, int EnterpriseId = 0)
        {
            if (dbCon != null)
            {
                var eq = GetViewQuery();
                eq.Append(" WHERE V.StartPointMetaItemId=" + startPointMetaItemId);
                if (EnterpriseId > 0) { eq.Append(" and V.EnterpriseId = " + EnterpriseId); }
                eq.Append(" AND V.STATUS NOT LIKE '%\":4,%' ");
                if (viewIds != null)
                {
                    var idsString = String.Join(",", viewIds.Select(n => n.ToString()).ToArray());
                    eq.Append(viewIds.Count == 0 ? " AND 1=0 " : " AND V.Id IN (" + idsString + ")");
                }
                if (fetchAutoCreatedViews) eq.Append(" AND IsAutoCreated = 1 ");

                Dictionary<int, ICView> lookup = new Dictionary<int, ICView>();
                // Passes dbCon.Transaction, so the query runs within the connection's current
                // transaction when there is one.
                return dbCon.Connection.Query<ICView, ViewWord, ICView>(
                eq.ToString(),
                (V, VW) =>
                {
                    ICView query = null;

                    if (!lookup.TryGetValue(V.Id, out query))
                    {
                        lookup.Add(V.Id, query = V);
                    }

                    if (VW != null)
                    {
                        query.Words.Add(VW);
                    }
                    return query;
                }, transaction: dbCon.Transaction, splitOn: "ViewId").Distinct();
            }
            return new List<ICView>();
        }

        /// <summary>
        /// Reads the first ViewWord of a view with the given word purpose, without the view itself.
        /// It returns null when nothing matches and a new, empty ViewWord when dbCon is null.
        /// </summary>
        public ViewWord GetViewWord1(int viewId, int wordPurpose)
        {
            if (dbCon != null)
            {
                StringBuilder eq = new StringBuilder("SELECT VW.ViewId,VW.WordId, VW.WordPurpose, VW.Status ");
                eq.Append("FROM ViewWord VW ");
                eq.Append(" WHERE VW.ViewId=" + viewId);
                eq.Append(" AND VW.WordPurpose=" + wordPurpose);
                eq.Append(" AND VW.STATUS NOT LIKE '%\":4,%' ");


                return dbCon.Connection.Query<ViewWord>(eq.ToString(), null).Distinct().FirstOrDefault();
            }
            return new ViewWord();

        }
        /// <summary>
        /// Returns the id of a meta item whose word matches wordValue and whose word's semantic
        /// word matches metaItemValue, where that semantic word is itself a root with no
        /// SemanticWordId; it returns 0 when nothing matches. Both inputs are lowered and used as
        /// LIKE patterns.
        /// </summary>
        public int GetSystemMetaItem(string wordValue, string metaItemValue)
        {
            StringBuilder eq = new StringBuilder("SELECT M.*  ");
            eq.Append("FROM MetaItem M  ");
            eq.Append("LEFT JOIN MetaItemWord MW ON M.Id = MW.MetaItemId and MW.Status not like '%\":4,%'");
            eq.Append("LEFT JOIN Word W ON MW.WordId = W.Id ");
            eq.Append("LEFT JOIN Word SW ON W.SemanticWordId = SW.Id ");
            // Doubling single quotes keeps an input such as it's inside the SQL string literal as
            // it''s.
            eq.Append("WHERE M.Status not like '%\":4,%' AND " + (isSql ? "SW.Value" : "lower(SW.Value)") + " like '" + metaItemValue.ToLower().Replace("'", "''") + "' AND SW.SemanticWordId IS NULL ");
            eq.Append("AND " + (isSql ? "W.Value" : "lower(W.Value)") + " like '" + wordValue.ToLower().Replace("'", "''") + "'");
            return _db.GetWordData<MetaItem>(eq.ToString()).FirstOrDefault()?.Id ?? 0;
        }

        /// <summary>
        /// Returns the id of the view at startPointMetaId whose type item has a word matching
        /// ViewType and belongs to the meta item identified by metaItemConstant (its root semantic
        /// word) and metaItemName (its word); it returns 0 when no view matches. ViewType is
        /// matched with LIKE, and the two meta item values are matched with equality.
        /// </summary>
        public int GetTreeViewIdFromStartPoint(int startPointMetaId, string metaItemConstant, string metaItemName, string ViewType)
        {
            int retValue = 0;
            StringBuilder eq = new StringBuilder("Select V.* FROM ICView V ");
            eq.Append(" WHERE StartPointMetaItemId = " + startPointMetaId);
            eq.Append(" AND V.TypeId in (SELECT I.Id FROM ITEM I");
            eq.Append(" LEFT JOIN ITEMWORD IW ON I.ID = IW.ItemId");
            eq.Append(" LEFT JOIN WORD W1 ON W1.ID = IW.WordId");
            eq.Append(" WHERE " + (isSql ? "W1.Value" : "lower(W1.Value)") + " like '" + ViewType.ToLower().Replace("'", "''") + "' and I.MetaItemId in (SELECT M.Id FROM MetaItem M");
            eq.Append(" LEFT JOIN MetaItemWord MW ON M.Id = MW.MetaItemId");
            eq.Append(" LEFT JOIN Word W2 ON MW.WordId = W2.Id LEFT JOIN Word SW ON W2.SemanticWordId = SW.Id ");
            eq.Append("WHERE " + (isSql ? "SW.Value" : "lower(SW.Value)") + " = '" + metaItemConstant.ToLower().Replace("'", "''") + "' AND SW.SemanticWordId IS NULL ");
            eq.Append("AND " + (isSql ? "W2.Value" : "lower(W2.Value)") + " = '" + metaItemName.ToLower().Replace("'", "''") + "')) AND V.STATUS NOT LIKE '%\":4,%' ");
            var view = _db.GetWordData<ICView>(eq.ToString()).FirstOrDefault();
            if (view != null) retValue = view.Id;
            return retValue;
        }

        /// <summary>
        /// Selects views whose purpose-1 word matches the lowered name as a LIKE pattern, and maps
        /// the view columns by name onto MetaItem objects.
        /// </summary>
        public IEnumerable<MetaItem> GetViewByName(string name)
        {
            StringBuilder eq = new StringBuilder("select V.* from ICView V ");
            eq.Append(" left join ViewWord VW on V.Id=VW.ViewId and VW.WordPurpose=1 and VW.Status not like '%\":4,%' ");
            eq.Append(" left join Word W on VW.WordId=W.Id ");
            eq.Append(string.Format("where V.Status not like '%\":4,%' and " + (isSql ? "W.Value" : "lower(W.Value)") + " like {0}name ", ParameterPrefix));

            DynamicParameters queryParameters = new DynamicParameters();
            queryParameters.Add("@name", name.ToLower());
            return _db.GetData<MetaItem>(eq.ToString(), queryParameters);
        }

        /// <summary>
        /// Loads views that have any word whose value matches name. The WHERE keeps only rows whose
        /// word matched, so each returned view's Words holds just its matching words, not all of
        /// them. There is no dbCon null check here, so db must implement IDatabase.
        /// </summary>
        public IEnumerable<ICView> GetViewsByName(string name)
        {
            var eq = this.GetViewQuery();
            // The extra Word join relies on the base query ending with joins and no WHERE.
            eq.Append(string.Format(" LEFT JOIN Word W on W.Id = VW.WordId WHERE V.Status not like '%\":4,%' and " + (isSql ? "W.Value" : "lower(W.Value)") + " like {0}name ", ParameterPrefix));

            Dictionary<int, ICView> lookup = new Dictionary<int, ICView>();
            return dbCon.Connection.Query<ICView, ViewWord, ICView>(
            eq.ToEnclosedTableString("\"", "\""),
                param: new { name = name.ToLower() },
                map: (V, VW) =>
                {
                    ICView query = null;

                    if (!lookup.TryGetValue(V.Id, out query))
                    {
                        lookup.Add(V.Id, query = V);
                    }
                    if (VW != null)
                    {
                        query.Words.Add(VW);
                    }
                    return query;
                }, splitOn: "ViewId").Distinct().ToList();
        }

        /// <summary>
        /// Builds the SELECT and joins shared by the multi-map loaders, without a WHERE, so callers
        /// append their own WHERE or further joins. The column order matters: everything up to
        /// StartPointEnterpriseId maps to ICView and VW.ViewId starts the ViewWord part, so a
        /// column moved across the split lands in the other object. Each view yields one row per
        /// live ViewWord, multiplied by any join that matches several rows.
        /// </summary>
        private StringBuilder GetViewQuery()
        {
            StringBuilder eq = new StringBuilder("SELECT V.Id, V.CategoryId, V.EnterpriseId, V.IsAutoCreated, ICW.WordId AS CategoryWordId, V.TypeId, ITW.WordId AS TypeWordId, V.StartPointMetaItemId,MI.ParentId as ParentMetaItemId, MIW.WordId as StartMetaItemWordId, V.ViewJSON,V.Status, EW.WordId AS EnterpriseWordId, P.Id AS PerspectiveId, PW.WordId AS PerspectiveWordId, EP.HostEnterpriseId AS StartPointEnterpriseId,VW.ViewId, VW.Id,VW.WordId, VW.WordPurpose,VW.Status ");
            eq.Append("FROM ICView V ");
            eq.Append("LEFT JOIN ViewWord VW ON V.Id=VW.ViewId AND VW.STATUS NOT LIKE '%\":4,%' ");
            eq.Append("left join MetaItem MI on V.StartPointMetaItemId=MI.Id ");
            // The start meta item's purpose-1 word comes from the meta item it was cloned from
            // when ClonedMetaItemId is set, and from the meta item itself otherwise.
            eq.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            eq.Append("LEFT JOIN MetaItemEnterprisePerspective MEP ON  MEP.MetaItemId = V.StartPointMetaItemId AND MEP.STATUS NOT LIKE '%\":4,%' ");
            eq.Append("LEFT JOIN EnterprisePerspective EP ON MEP.EnterprisePerspectiveId = EP.Id ");
            eq.Append("LEFT JOIN EnterpriseWord EW ON V.EnterpriseId = EW.EnterpriseId AND EW.WordPurpose=1 AND EW.STATUS NOT LIKE '%\":4,%' ");
            eq.Append("LEFT JOIN Perspective P ON EP.PerspectiveId = P.Id ");
            eq.Append("LEFT JOIN PerspectiveWord PW ON P.Id = PW.PerspectiveId AND PW.WordPurpose=1 AND PW.STATUS NOT LIKE '%\":4,%' ");
            eq.Append("LEFT JOIN Item IT ON V.TypeId=IT.Id  ");
            eq.Append("LEFT JOIN ItemWord ITW ON IT.Id=ITW.ItemId AND ITW.WordPurpose=1 AND ITW.STATUS NOT LIKE '%\":4,%' ");
            eq.Append("LEFT JOIN Item IC ON V.CategoryId=IC.Id ");
            eq.Append("LEFT JOIN ItemWord ICW ON IC.Id=ICW.ItemId AND ICW.WordPurpose=1 AND ICW.STATUS NOT LIKE '%\":4,%' ");
            return eq;
        }

        /// <summary>
        /// A narrower variant for GetViews(string): it has no word id columns on the view side and
        /// the same ViewId split point. It ends by joining Word W to the purpose-1 word of the item
        /// at V.TypeId so that callers can filter on W.Value.
        /// </summary>
        private StringBuilder GetViewTypeQuery()
        {
            StringBuilder eq = new StringBuilder("SELECT V.Id, V.CategoryId, V.EnterpriseId, V.IsAutoCreated, V.TypeId, V.StartPointMetaItemId,V.ViewJSON,V.Status,VW.ViewId,VW.Id,VW.WordId, VW.WordPurpose,VW.Status  ");
            eq.Append("FROM ICView V ");
            eq.Append("LEFT JOIN ViewWord VW ON V.Id=VW.ViewId AND VW.STATUS NOT LIKE '%\":4,%' ");
            eq.Append("LEFT JOIN Item IT ON V.TypeId=IT.Id  ");
            eq.Append("LEFT JOIN ItemWord ITW ON IT.Id=ITW.ItemId AND ITW.WordPurpose=1 AND ITW.STATUS NOT LIKE '%\":4,%' ");
            eq.Append("LEFT JOIN Item IC ON V.TypeId=IC.Id ");
            eq.Append("LEFT JOIN ItemWord ICW ON IC.Id=ICW.ItemId AND ICW.WordPurpose=1 AND ICW.STATUS NOT LIKE '%\":4,%' ");
            eq.Append("LEFT JOIN Word W on W.Id = ICW.WordId ");
            return eq;
        }
    }
}
