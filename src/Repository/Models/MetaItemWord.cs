/*
 * Attaches one word to a meta item for a given purpose, with a status. Fields names Id and all
 * four stored properties.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class MetaItemWord : Entity
    {
        public static List<string> Fields = new List<string> { "Id", "MetaItemId", "WordId", "WordPurpose", "Status" };
     
        public static string PrimaryKeyAlias = "MetaItemWordID";
     
        public static string TableName = "MetaItemWord";
 
        public int MetaItemId { get; set; }
        
        /// <summary>
        /// WordId is non-nullable here, unlike in the property word models.
        /// </summary>
        public int WordId { get; set; }
        
        public int WordPurpose { get; set; }
        
        public string Status { get; set; }

        [IgnoreProperty(true)]
        public Word Word { get; set; }
    }
}
