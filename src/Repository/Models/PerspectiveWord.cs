/*
 * Attaches one word to a perspective for a given purpose, with a status. Fields names Id and all
 * four stored properties, and Word holds the loaded object for WordId.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class PerspectiveWord : Entity
    {
        public static List<string> Fields = new List<string> { "Id", "PerspectiveId", "WordId", "WordPurpose", "Status" };
     
        public static string PrimaryKeyAlias = "PerspectiveWordID";
     
        public static string TableName = "PerspectiveWord";
 
        public int PerspectiveId { get; set; }
        
        public int WordId { get; set; }
        
        public int WordPurpose { get; set; }
        
        public string Status { get; set; }

        [IgnoreProperty(true)]
        public Word Word { get; set; }
    }
}
