/*
 * Joins an enterprise and a word with a purpose code and Status. The static Fields list gives the
 * five column names, and Word can hold the linked Word object.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class EnterpriseWord : Entity
    {
        public static List<string> Fields = new List<string>() { "Id", "EnterpriseId", "WordId", "WordPurpose", "Status" };
        public static string PrimaryKeyAlias = "EnterpriseWordID";
        public static string TableName = "EnterpriseWord";
        public int EnterpriseId { get; set; }
        public int WordId { get; set; }
        public int WordPurpose { get; set; }
        public string Status { get; set; }
        [IgnoreProperty]
        public Word Word { get; set; }
    }
}
