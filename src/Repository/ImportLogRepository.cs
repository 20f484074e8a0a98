/*
 * Selects ImportLog rows for a file name that have a positive NewId, optionally only those with
 * IsExisting=0, through the base class's GetData.
 */
using Dapper;
using System.Collections.Generic;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository;

public class ImportLogRepository : AbstractRepository<ImportLog, int>
{
    public ImportLogRepository(IGenericDatabase db) : base(db)
    {
    }

    public IEnumerable<ImportLog> GetLogsForRollback(string fileName, bool checkExisting = true)
    {
        // LIKE treats wildcards in fileName as patterns. When isSql is false the column is
        // lowercased to match the lowercased parameter.
        StringBuilder queryBuilder = new StringBuilder(string.Format(
            "select * from ImportLog where " + (isSql ? "FIleName" : "lower(FIleName)") + " like {0}name and NewId > 0 and Status not like '%\":4,%' ", ParameterPrefix));
        
        // By default only rows with IsExisting=0 come back, and passing false includes every
        // matching row.
        if (checkExisting)
        {
            queryBuilder.Append(" and IsExisting=0 ");
        }
        var queryParams = new DynamicParameters();
        // The name is lowercased here, so a null fileName throws before any query runs.
        queryParams.Add("@name", fileName.ToLower());
        return _db.GetData<ImportLog>(queryBuilder.ToString(), queryParams);

    }
}
