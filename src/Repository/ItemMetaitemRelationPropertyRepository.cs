/*
 * Reads ItemMetaitemRelationProperty rows, alone or with their ItemMetaitemRelationPropWord rows
 * folded in, and finds the matching property on cloned meta items. The methods that load words run
 * a Dapper multi-mapping query on the IDatabase connection, split at the
 * ItemMetaitemRelationPropertyId alias. They merge repeated property rows through a dictionary
 * local to each call. The plain lookups go through the base class's GetData. The queries leave out
 * rows whose Status matches the shared NOT LIKE pattern on each table they test.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using System.Text;
using Dapper;
using TestSyncLibrary.Repository.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TestSyncLibrary.Repository;

public class ItemMetaitemRelationPropertyRepository : AbstractRepository<ItemMetaitemRelationProperty, int>
{
    /// <summary>
    /// The constructor's db must implement IDatabase, because the as cast leaves this null
    /// otherwise and the multi-mapping methods depend on it.
    /// </summary>
    private readonly IDatabase dbCon;
    public ItemMetaitemRelationPropertyRepository(IGenericDatabase db) : base(db)
    {
        dbCon = db as IDatabase;
    }
    public IEnumerable<ItemMetaitemRelationProperty> GetPropertiesByRelationId(int relationId)
    {
        // Column order matters. Everything before the ItemMetaitemRelationPropertyId alias maps to
        // the property, and everything after it maps to the word, so IMRPW.Id and IMRPW.Status
        // fill the word's fields. w.Value becomes the property's Name, and with several words the
        // kept instance carries the Name from the first row read.
        StringBuilder queryBuilder = new("Select IMRP.Id, IMRP.ItemMetaitemRelationId, IMRP.Sequence,IMRP.ValueMetaItemId, w.Value as Name, IMRP.ValueType, IMRP.IsMandatory,IMRP.CategoryId, IMRP.Status, IMRP.Id AS ItemMetaitemRelationPropertyId, IMRPW.Id, IMRPW.ObjectItemId, IMRPW.WordId, IMRPW.WordPurpose, IMRPW.Status From ItemMetaitemRelationProperty IMRP ");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelationPropWord IMRPW ON IMRP.Id = IMRPW.ItemMetaitemRelationPropertyId AND  IMRPW.STATUS NOT LIKE '%\":4,%'");
        queryBuilder.Append(" LEFT JOIN Word W ON W.Id = IMRPW.WordId AND  IMRPW.STATUS NOT LIKE '%\":4,%' ");
        queryBuilder.Append(" WHERE IMRP.Status not like '%\":4,%' ");
        queryBuilder.Append($" AND IMRP.ItemMetaitemRelationId = {ParameterPrefix}RId");
        // Maps each property Id to its first instance, so every later row for that property only
        // adds a word to that instance.
        Dictionary<int, ItemMetaitemRelationProperty> multiPropertiesMap = new();
        var multiPropertiesResult = dbCon.Connection.Query<ItemMetaitemRelationProperty, ItemMetaitemRelationPropWord, ItemMetaitemRelationProperty>(queryBuilder.ToString(), (MP, MPW) =>
        {
            ItemMetaitemRelationProperty metaProperty;
            if (multiPropertiesMap.TryGetValue(MP.Id, out metaProperty) == false)
            {
                multiPropertiesMap.Add(MP.Id, MP);
                metaProperty = MP;
            }
            // A property without words still yields one row with empty word columns. A word is
            // added only if it has a positive WordId or a non-empty ObjectItemId, so such a row
            // adds nothing.
            if (MPW != null && (MPW.WordId > 0 || !string.IsNullOrEmpty(MPW.ObjectItemId)))
            {
                metaProperty.Words.Add(MPW);
            }

            return metaProperty;
        }, new { RId = relationId }, splitOn: "ItemMetaitemRelationPropertyId");
        // Distinct collapses the per-row references into one entry per property.
        return multiPropertiesResult.Distinct();
    }
    /// <summary>
    /// Follows the property to its relation and meta item, then to the meta items whose
    /// ClonedMetaItemId points at that meta item. From their relations it takes properties in the
    /// same category. A clone property is kept only if its WordPurpose 1 word has the same WordId
    /// as the original's WordPurpose 1 word. That WHERE test removes any row where the LEFT JOINs
    /// found nothing, so an original without a matching clone returns an empty sequence. Several
    /// clones return several rows, each with only Id, ItemMetaitemRelationId, Sequence and
    /// ValueMetaItemId selected.
    /// </summary>
    public IEnumerable<ItemMetaitemRelationProperty> GetPropertiesForCloneMetaItem(int originalPropertyId)
    {
        StringBuilder queryBuilder = new("Select imrpclone.Id, imrpclone.ItemMetaitemRelationId, imrpclone.Sequence,imrpclone.ValueMetaItemId From ItemMetaitemRelationProperty imrp ");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelation imr on imr.id = imrp.ItemMetaitemRelationId and imr.STATUS NOT LIKE '%\":4,%'");
        queryBuilder.Append(" LEFT JOIN MetaItem mi on mi.Id = imr.MetaItemId and mi.STATUS NOT LIKE '%\":4,%' ");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelationPropWord imrpw on imrpw.ItemMetaitemRelationPropertyId=imrp.Id and imrpw.STATUS NOT LIKE '%\":4,%' and imrpw.WordPurpose = 1 ");
        queryBuilder.Append(" LEFT JOIN MetaItem miclone on miclone.ClonedMetaItemId = mi.Id and miclone.STATUS NOT LIKE '%\":4,%'");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelation imrclone on imrclone.MetaItemId = miclone.Id  and imrclone.STATUS NOT LIKE '%\":4,%' ");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelationProperty imrpclone on imrpclone.ItemMetaitemRelationId = imrclone.Id and imrpclone.CategoryId = imrp.CategoryId and imrpclone.STATUS NOT LIKE '%\":4,%'");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelationPropWord imrpwclone on imrpwclone.ItemMetaitemRelationPropertyId=imrpclone.Id and imrpwclone.STATUS NOT LIKE '%\":4,%' and imrpwclone.WordPurpose = 1  ");
        queryBuilder.Append(" where imrp.Status not like '%\":4,%' and imrpwclone.WordId=imrpw.WordId ");
        queryBuilder.Append($" AND imrp.Id = {ParameterPrefix}RId");

        var queryParams = new DynamicParameters();
        queryParams.AddDynamicParams(new { RId = originalPropertyId });

        return _db.GetData<ItemMetaitemRelationProperty>(queryBuilder.ToString(), queryParams);
    }
    /// <summary>
    /// Returns the property only when its relation belongs to metaItemId. The WHERE on
    /// IMR.MetaItemId drops rows where no non-excluded relation joined. No words are loaded.
    /// </summary>
    public IEnumerable<ItemMetaitemRelationProperty> GetPropertieById(int propertyId, int metaItemId)
    {
        StringBuilder queryBuilder = new("Select IMRP.Id, IMRP.ItemMetaitemRelationId, IMRP.Sequence,IMRP.ValueMetaItemId, IMRP.ValueType, IMRP.IsMandatory,IMRP.CategoryId, IMRP.Status From ItemMetaitemRelationProperty IMRP ");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelation IMR ON IMR.Id = IMRP.ItemMetaitemRelationId AND  IMR.STATUS NOT LIKE '%\":4,%'");
        queryBuilder.Append(" WHERE IMRP.Status not like '%\":4,%' ");
        queryBuilder.Append($" AND IMRP.Id = {ParameterPrefix}RId");
        queryBuilder.Append($" AND IMR.MetaItemId = {ParameterPrefix}MIDId");

        var queryParams = new DynamicParameters();
        // The two AddDynamicParams calls add separate names, so both RId and MIDId are bound.
        queryParams.AddDynamicParams(new { RId = propertyId });
        queryParams.AddDynamicParams(new { MIDId = metaItemId });
        return _db.GetData<ItemMetaitemRelationProperty>(queryBuilder.ToString(), queryParams);
    }
    /// <summary>
    /// Filters by property id and meta item id as GetPropertieById does, but folds in words and the
    /// Name column as GetPropertiesByRelationId does. The result holds at most one property with
    /// all its words.
    /// </summary>
    public IEnumerable<ItemMetaitemRelationProperty> GetPropertiesByRelationIdWithWord(int propertyId, int metaItemId)
    {
        StringBuilder queryBuilder = new("Select IMRP.Id, IMRP.ItemMetaitemRelationId, IMRP.Sequence,IMRP.ValueMetaItemId, w.Value as Name, IMRP.ValueType, IMRP.IsMandatory,IMRP.CategoryId, IMRP.Status, IMRP.Id AS ItemMetaitemRelationPropertyId, IMRPW.Id, IMRPW.ObjectItemId, IMRPW.WordId, IMRPW.WordPurpose, IMRPW.Status From ItemMetaitemRelationProperty IMRP ");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelation IMR ON IMR.Id = IMRP.ItemMetaitemRelationId AND  IMR.STATUS NOT LIKE '%\":4,%'");
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelationPropWord IMRPW ON IMRP.Id = IMRPW.ItemMetaitemRelationPropertyId AND  IMRPW.STATUS NOT LIKE '%\":4,%'");
        queryBuilder.Append(" LEFT JOIN Word W ON W.Id = IMRPW.WordId AND  IMRPW.STATUS NOT LIKE '%\":4,%' ");
        queryBuilder.Append(" WHERE IMRP.Status not like '%\":4,%' ");
        queryBuilder.Append($" AND IMRP.Id = {ParameterPrefix}RId");
        queryBuilder.Append($" AND IMR.MetaItemId = {ParameterPrefix}MIDId");

        Dictionary<int, ItemMetaitemRelationProperty> multiPropertiesMap = new();
        var multiPropertiesResult = dbCon.Connection.Query<ItemMetaitemRelationProperty, ItemMetaitemRelationPropWord, ItemMetaitemRelationProperty>(queryBuilder.ToString(), (MP, MPW) =>
        {
            ItemMetaitemRelationProperty metaProperty;

            if (multiPropertiesMap.TryGetValue(MP.Id, out metaProperty) == false)
            {
                multiPropertiesMap.Add(MP.Id, MP);
                metaProperty = MP;
            }
            if (MPW != null && (MPW.WordId > 0 || !string.IsNullOrEmpty(MPW.ObjectItemId)))
            {
                metaProperty.Words.Add(MPW);
            }

            return metaProperty;
        }, new { RId = propertyId, MIDId = metaItemId }, splitOn: "ItemMetaitemRelationPropertyId");
        return multiPropertiesResult.Distinct();

    }
}
