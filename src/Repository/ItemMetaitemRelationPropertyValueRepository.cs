/*
 * Reads the ItemMetaitemRelPropValue rows of one relation property through the base class's
 * GetData.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using System.Text;
using Dapper;
using TestSyncLibrary.Repository.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TestSyncLibrary.Repository;

public class ItemMetaitemRelationPropertyValueRepository : AbstractRepository<ItemMetaitemRelPropValue, int>
{
    public ItemMetaitemRelationPropertyValueRepository(IGenericDatabase db) : base(db)
    {
    }

    /// <summary>
    /// Returns every value row of the given relation property whose Status does not match the
    /// shared pattern. All columns are selected and map by name, and an unknown id yields an empty
    /// sequence.
    /// </summary>
    public IEnumerable<ItemMetaitemRelPropValue> GetByRelationPropertyId(int relationPropertyId)
    {
        StringBuilder queryBuilder = new("Select * From ItemMetaitemRelPropValue");
        queryBuilder.Append(" WHERE Status not like '%\":4,%'");
        queryBuilder.Append($" AND ItemMetaitemRelationPropertyId = {ParameterPrefix}RPId");

        var queryParams = new DynamicParameters();
        queryParams.AddDynamicParams(new { RPId = relationPropertyId });

        return _db.GetData<ItemMetaitemRelPropValue>(queryBuilder.ToString(), queryParams);
    }
}
