/*
 * Reads ItemMetaitemRelationPropWord rows for a relation property, either all of them or only
 * those of one word purpose. Both lookups go through the base class's GetData with bound
 * parameters and leave out rows whose Status matches the shared NOT LIKE pattern.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using System.Text;
using Dapper;
using TestSyncLibrary.Repository.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TestSyncLibrary.Repository;

public class ItemMetaitemRelationPropertyWordRepository : AbstractRepository<ItemMetaitemRelationPropWord, int>
{
    public ItemMetaitemRelationPropertyWordRepository(IGenericDatabase db) : base(db)
    {
    }

    /// <summary>
    /// Returns all words of the property whatever their purpose, and the sequence may be empty.
    /// </summary>
    public IEnumerable<ItemMetaitemRelationPropWord> GetWordsByRelationPropertyId(int relationPropertyId)
    {
        StringBuilder queryBuilder = new("Select * From ItemMetaitemRelationPropWord");
        queryBuilder.Append(" WHERE Status not like '%\":4,%' ");
        queryBuilder.Append($" AND ItemMetaitemRelationPropertyId = {ParameterPrefix}RPId");

        var queryParams = new DynamicParameters();
        queryParams.AddDynamicParams(new { RPId = relationPropertyId });

        return _db.GetData<ItemMetaitemRelationPropWord>(queryBuilder.ToString(), queryParams);
    }
    /// <summary>
    /// Narrows the result to one WordPurpose. A sequence is returned because nothing in the query
    /// limits a property to one word per purpose.
    /// </summary>
    public IEnumerable<ItemMetaitemRelationPropWord> GetWordByRelationPropertyId(int relationPropertyId, int wordPurpose)
    {
        StringBuilder queryBuilder = new("Select * From ItemMetaitemRelationPropWord");
        queryBuilder.Append(" WHERE Status not like '%\":4,%' ");
        queryBuilder.Append($" AND WordPurpose = {ParameterPrefix}WId");
        queryBuilder.Append($" AND ItemMetaitemRelationPropertyId = {ParameterPrefix}RPId");

        var queryParams = new DynamicParameters();
        // Both values go in one anonymous object, and the member names must match the RPId and WId
        // placeholders.
        queryParams.AddDynamicParams(new { RPId = relationPropertyId, WId = wordPurpose });

        return _db.GetData<ItemMetaitemRelationPropWord>(queryBuilder.ToString(), queryParams);
    }
}
