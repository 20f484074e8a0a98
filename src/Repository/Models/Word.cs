/*
 * Holds one word's value, language culture, export id and optional semantic word id. Fields names
 * Id and all four stored properties.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class Word : Entity
    { 
        public static List<string> Fields = new List<string> { "Id", "Value", "SemanticWordId", "ExportId", "LanguageCulture" };
    
        public static string PrimaryKeyAlias = "WSWordID";
     
        public static string TableName = "Word";
 
        public string Value { get; set; }
        
        public int? SemanticWordId { get; set; }
        
        public int ExportId { get; set; }
 
        public string LanguageCulture { get; set; }

        /// <summary>
        /// SemanticWord holds the loaded object for SemanticWordId. It stays null until assigned,
        /// even when the id is set.
        /// </summary>
        [IgnoreProperty(true)]
        public Word SemanticWord { get; set; }
    }
}
