/*
 * Runs MetaItemType lookups by type name through the inherited _db, building the SQL text from the
 * inherited isSql flag and ParameterPrefix.
 */
using Dapper;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;
using System.Collections.Generic;
using System;
using System.Data;

namespace TestSyncLibrary.Repository
{
    public class MetaItemTypeRepository : AbstractRepository<MetaItemType, int>
    {
        public MetaItemTypeRepository(IGenericDatabase db) : base(db)
        {

        }

        public IEnumerable<MetaItemType> GetMetaItemTypeId(string MetaItemType)
        {
            // When isSql is false, TypeName goes through lower() to match the lowercased argument;
            // LIKE without wildcards acts as equality, though any % or _ in the argument still
            // works as a wildcard.
            string query = string.Format("select * from MetaItemType where " + (isSql ? "TypeName" : "lower(TypeName)") + " like {0}TypeName", ParameterPrefix);
            DynamicParameters parameters;
            parameters = new DynamicParameters();
            parameters.Add("@TypeName", MetaItemType.ToLower());
            return _db.GetData<MetaItemType>(query, parameters);
        }

        public IEnumerable<MetaItemType> GetMetaItemTypeByName(List<string> typeNames)
        {
            // Names are not lowercased here, so each must match exactly; a null list throws at
            // ToArray.
            string query = string.Format("select * from MetaItemType where TypeName in {0}TypeName", ParameterPrefix);
            DynamicParameters parameters;
            parameters = new DynamicParameters();
            parameters.Add("@TypeName", typeNames.ToArray());
            return _db.GetData<MetaItemType>(query, parameters);
        }
    }
}
