/*
 * Attaches a word to a meta item relation property for a given purpose, mirroring
 * MetaItemPropertyWord with MetaItemRelationPropertyId as the owner id. WordId is nullable and
 * ObjectItemId is a string.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class MetaItemRelationPropertyWord : Entity
    {
        public static List<string> Fields = new List<string> { "Id", "MetaItemRelationPropertyId", "WordId", "WordPurpose", "Status", "ObjectItemId" };
     
        public static string PrimaryKeyAlias = "MetaItemRelationPropertyWordID";
     
        public static string TableName = "MetaItemRelationPropertyWord";
 
        public int MetaItemRelationPropertyId { get; set; }
        
        public int? WordId { get; set; }
        
        public int WordPurpose { get; set; }
        
        public string Status { get; set; }
        
        public string ObjectItemId { get; set; }

        [IgnoreProperty(true)]
        public Word Word { get; set; }
    }
}
