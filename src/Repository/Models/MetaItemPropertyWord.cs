/*
 * Attaches a word to a meta item property for a given purpose, with a status and a string
 * ObjectItemId. Fields names Id and all five stored properties.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class MetaItemPropertyWord : Entity
    {
        public static List<string> Fields = new List<string> { "Id", "MetaItemPropertyId", "WordId", "WordPurpose", "Status", "ObjectItemId" };
     
        public static string PrimaryKeyAlias = "MetaItemPropertyWordID";
     
        public static string TableName = "MetaItemPropertyWord";
 
        public int MetaItemPropertyId { get; set; }
        
        /// <summary>
        /// WordId is nullable here, so a row may point at no word, and Word below then has nothing
        /// to hold.
        /// </summary>
        public int? WordId { get; set; }
        
        public int WordPurpose { get; set; }
        
        public string Status { get; set; }
        
        public string ObjectItemId { get; set; }

        [IgnoreProperty(true)]
        public Word Word { get; set; }
    }
}
