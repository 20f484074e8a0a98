using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository for the property definitions of meta item relations. Deleted properties are
    /// skipped.
    /// </summary>
    public class MetaItemRelationPropertyRepository : AbstractRepository<MetaItemRelationProperty, int>
    {
        public MetaItemRelationPropertyRepository(IGenericDatabase db) : base(db) { }

        /// <summary>
        /// The properties of the relation in Sequence order.
        /// </summary>
        public IEnumerable<MetaItemRelationProperty> GetMetaItemRelationProperty(int metaItemRelationId)
        {
            return Query($"MetaItemRelationId = {ParameterPrefix}RId ORDER BY Sequence", new { RId = metaItemRelationId });
        }

        /// <summary>
        /// The item-metaitem relation properties named propertyName (Name word, compared without
        /// case) on the live item-metaitem relations of the item.
        /// </summary>
        public IEnumerable<ItemMetaitemRelationProperty> GetMetaItemRelationProperty(int itemId, string propertyName)
        {
            string query = "SELECT IMRP.* FROM ItemMetaitemRelationProperty IMRP WHERE IMRP.Status NOT LIKE '%\":4,%' "
                + $" AND IMRP.ItemMetaitemRelationId IN (SELECT IMR.Id FROM ItemMetaitemRelation IMR WHERE IMR.ItemId = {ParameterPrefix}ItemId AND IMR.Status NOT LIKE '%\":4,%')"
                + " AND IMRP.Id IN (SELECT IMRPW.ItemMetaitemRelationPropertyId FROM ItemMetaitemRelationPropWord IMRPW JOIN Word W ON W.Id = IMRPW.WordId"
                + " WHERE IMRPW.WordPurpose = 1 AND IMRPW.Status NOT LIKE '%\":4,%' AND " + (isSql ? "W.Value" : "lower(W.Value)") + $" = {ParameterPrefix}Name)";
            return _db.GetData<ItemMetaitemRelationProperty>(query, new DynamicParameters(new { ItemId = itemId, Name = (propertyName ?? string.Empty).ToLower() }));
        }

        /// <summary>
        /// The property with the given id; a positive metaItemRelationId also requires it to
        /// belong to that relation.
        /// </summary>
        public IEnumerable<MetaItemRelationProperty> GetMIRelationProperties(int metaItemRelationId, int metaItemRelationPropertyId)
        {
            return Query($"Id = {ParameterPrefix}Id" + (metaItemRelationId > 0 ? $" AND MetaItemRelationId = {ParameterPrefix}RId" : ""),
                new { RId = metaItemRelationId, Id = metaItemRelationPropertyId });
        }

        /// <summary>
        /// The properties of the relation other than the given one (0 excludes none).
        /// </summary>
        public IEnumerable<MetaItemRelationProperty> GetMIRelationPropertiesExceptProperty(int metaItemRelationId, int metaItemRelationPropertyId)
        {
            return Query($"MetaItemRelationId = {ParameterPrefix}RId AND Id <> {ParameterPrefix}Id", new { RId = metaItemRelationId, Id = metaItemRelationPropertyId });
        }

        /// <summary>
        /// The properties of the relation, highest Sequence first; the caller adds one to the
        /// first row's Sequence.
        /// </summary>
        public IEnumerable<MetaItemRelationProperty> GetMIRPropertyNextSequenceNo(int metaItemRelationId)
        {
            return Query($"MetaItemRelationId = {ParameterPrefix}RId ORDER BY Sequence DESC", new { RId = metaItemRelationId });
        }

        private IEnumerable<MetaItemRelationProperty> Query(string condition, object parameters)
        {
            return _db.GetData<MetaItemRelationProperty>($"SELECT * FROM MetaItemRelationProperty WHERE Status NOT LIKE '%\":4,%' AND {condition}", new DynamicParameters(parameters));
        }
    }
}
