/*
 * Names a kind of meta item, with recursion and instance flags and the id of its word.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class MetaItemType : Entity
    { 
        public static List<string> Fields = new List<string> { "Id", "TypeName", "IsRecursive", "AllowInstance", "WordId" };
      
        public static string PrimaryKeyAlias = "Id";
      
        public static string TableName = "MetaItemType";
 
        public string TypeName { get; set; }

        public bool IsRecursive { get; set; }

        public bool AllowInstance { get; set; }

        public int WordId { get; set; }
        /// <summary>
        /// Word holds the loaded object for WordId. CultureData below is a public field that starts
        /// as an empty list and has no IgnoreProperty mark.
        /// </summary>
        [IgnoreProperty(true)]
        public Word Word { get; set; }
        //extra field for cultures
        public List<CultureData> CultureData = new List<CultureData>();
    }
}
