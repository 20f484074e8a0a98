using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository for the words and object-item links of meta item relation properties.
    /// </summary>
    public class MetaItemRelationPropertyWordRepository : AbstractRepository<MetaItemRelationPropertyWord, int>
    {
        public MetaItemRelationPropertyWordRepository(IGenericDatabase db) : base(db) { }

        /// <summary>
        /// The live words of the property with the given purpose, in Id order.
        /// </summary>
        public IEnumerable<MetaItemRelationPropertyWord> GetMIRelationPropertyWord(int metaItemRelationPropertyId, int wordPurpose)
        {
            string query = "SELECT * FROM MetaItemRelationPropertyWord WHERE Status NOT LIKE '%\":4,%' "
                + $" AND MetaItemRelationPropertyId = {ParameterPrefix}Id AND WordPurpose = {ParameterPrefix}Purpose ORDER BY Id";
            return _db.GetData<MetaItemRelationPropertyWord>(query, new DynamicParameters(new { Id = metaItemRelationPropertyId, Purpose = wordPurpose }));
        }
    }
}
