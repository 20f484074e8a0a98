/*
 * Reads ImportMappings rows by view id, id, name or SpColumnMapping flag. Each lookup builds its
 * query with ParameterPrefix and runs it through the base class's GetData with bound parameters.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository;

public class ImportMappingRepository : AbstractRepository<ImportMappings, int>
{
    public ImportMappingRepository(IGenericDatabase db) : base(db)
    {
    }
    public IEnumerable<ImportMappings> GetMappingByCombinedViewId(int id)
    {
        var query = string.Format("select * from ImportMappings where ViewId = {0}id and Status not like '%\":4,%'", ParameterPrefix);
        var queryParams = new DynamicParameters();
        queryParams.Add("@id", id);
        return _db.GetData<ImportMappings>(query, queryParams);
    }
    /// <summary>
    /// This lookup has no Status filter, so it also returns rows the other lookups leave out. The
    /// parameter is always lowercased, while the column is lowercased only when isSql is false.
    /// </summary>
    public IEnumerable<ImportMappings> GetMappingByName(string mappingName)
    {
        var query = string.Format("select * from ImportMappings where " + (isSql ? "Name" : "lower(Name)") + " = {0}name", ParameterPrefix);
        var queryParams = new DynamicParameters();
        queryParams.Add("@name", mappingName.ToLower());
        return _db.GetData<ImportMappings>(query, queryParams);
    }
    /// <summary>
    /// Returns null when no non-excluded mapping has this id.
    /// </summary>
    public ImportMappings GetMappingById(int mappingId)
    {
        var query = string.Format("select * from ImportMappings where Id = {0}id and Status not like '%\":4,%' ", ParameterPrefix);
        var queryParams = new DynamicParameters();
        queryParams.Add("@id", mappingId);
        return _db.GetData<ImportMappings>(query, queryParams).FirstOrDefault();
    }
    public IEnumerable<ImportMappings> GetSpColumnMapping()
    {
        // Returns SpColumnMapping rows with ViewId 0, with no parameters bound.
        var query = string.Format("select * from ImportMappings where Status not like '%\":4,%' and SpColumnMapping=1 and ViewId = 0", ParameterPrefix);
        var queryParams = new DynamicParameters();
        return _db.GetData<ImportMappings>(query, queryParams);
    }
    public IEnumerable<ImportMappings> GetAzureDataMapping(int ItemMetaItemRelationId)
    {
        // Uses the same filter as GetSpColumnMapping, but with ViewId bound to the given id, so
        // passing 0 returns the same set.
        var query = string.Format("select * from ImportMappings where Status not like '%\":4,%' and SpColumnMapping=1 and ViewId = {0}ItemMetaItemRelationId", ParameterPrefix);
        var queryParams = new DynamicParameters();
        queryParams.Add("@ItemMetaItemRelationId", ItemMetaItemRelationId);
        return _db.GetData<ImportMappings>(query, queryParams);
    }
}
