/*
 * A word, label and culture row. Its static Fields, PrimaryKeyAlias and TableName are mutable,
 * shared by all instances, and hold the column names, key alias and table name as plain strings.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Repository.Models
{
    public class CultureData : Entity
    {
        public static List<string> Fields = new List<string>() { "Id", "WordId", "Label", "Culture" };
        public static string PrimaryKeyAlias = "CultureId";
        public static string TableName = "CultureData";
        public int WordId { get; set; }
        public string Label { get; set; }
        public string Culture { get; set; }

    }
}
