using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository for the words and object-item links of meta item properties.
    /// </summary>
    public class MetaItemPropertyWordRepository : AbstractRepository<MetaItemPropertyWord, int>
    {
        private readonly IDatabase dbCon;

        public MetaItemPropertyWordRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// The live words of the property in Id order, each with its Word (null for an
        /// object-item link without a word).
        /// </summary>
        public IEnumerable<MetaItemPropertyWord> GetByMetaItemPropertyId_WithWord(int metaItemPropertyId)
        {
            return QueryWithWord(metaItemPropertyId, null);
        }

        /// <summary>
        /// The first live word of the property with the given purpose, with its Word, or null.
        /// </summary>
        public MetaItemPropertyWord GetByMIPId_WithWordAndWordPurpose(int metaItemPropertyId, int wordPurpose)
        {
            return QueryWithWord(metaItemPropertyId, wordPurpose).FirstOrDefault();
        }

        private IEnumerable<MetaItemPropertyWord> QueryWithWord(int metaItemPropertyId, int? wordPurpose)
        {
            // Word starts at W.Id, the last Id column, which is where splitOn "Id" cuts the row.
            string query = "SELECT MPW.Id, MPW.MetaItemPropertyId, MPW.WordId, MPW.WordPurpose, MPW.Status, MPW.ObjectItemId, W.Id, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture "
                + " FROM MetaItemPropertyWord MPW LEFT JOIN Word W ON W.Id = MPW.WordId "
                + $" WHERE MPW.Status NOT LIKE '%\":4,%' AND MPW.MetaItemPropertyId = {ParameterPrefix}Id "
                + (wordPurpose.HasValue ? $" AND MPW.WordPurpose = {ParameterPrefix}Purpose " : "")
                + " ORDER BY MPW.Id";
            return dbCon.Connection.Query<MetaItemPropertyWord, Word, MetaItemPropertyWord>(query, (mpw, word) =>
            {
                mpw.Word = word;
                return mpw;
            }, new DynamicParameters(new { Id = metaItemPropertyId, Purpose = wordPurpose }), dbCon.Transaction, splitOn: "Id");
        }
    }
}
