/*
 * Attaches a word to a perspective relation for a given purpose, with an extra int Type and a
 * status. Fields names Id and all five stored properties, and Word holds the loaded object for
 * WordId.
 */
using System;
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class PerspectiveRelationWord : Entity
    {
        public static List<string> Fields = new List<string> { "Id", "PerspectiveRelationId", "Type", "WordId", "WordPurpose", "Status" };
     
        public static string PrimaryKeyAlias = "PerspectiveRelationWordId";
     
        public static string TableName = "PerspectiveRelationWord";
 
        public int PerspectiveRelationId { get; set; }
        
        public int Type { get; set; }
        
        public int WordId { get; set; }
        
        public int WordPurpose { get; set; }
        
        public string Status { get; set; }

        [IgnoreProperty(true)]
        public Word Word { get; set; }
    }
}
