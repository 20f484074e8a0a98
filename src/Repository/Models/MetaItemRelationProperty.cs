/*
 * Describes one property of a meta item relation, in the same shape as MetaItemProperty but keyed
 * by MetaItemRelationId and without the category extras. Fields lists Id followed by every stored
 * property below.
 */
using System;
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class MetaItemRelationProperty : Entity
    {
        private List<MetaItemRelationPropertyWord> words;
        public static List<string> Fields = new List<string> { "Id", "Sequence", "ValueMetaItemId", "ValueType", "MetaItemRelationId", "IsMandatory", "Status", "CategoryId" };

        public static string PrimaryKeyAlias = "MetaItemRelationPropertyID";

        public static string TableName = "MetaItemRelationProperty";

        public int Sequence { get; set; }

        public int? ValueMetaItemId { get; set; }

        public int ValueType { get; set; }

        public int MetaItemRelationId { get; set; }

        public bool IsMandatory { get; set; }

        public string Status { get; set; }

        public int? CategoryId { get; set; }

        /// <summary>
        /// Never null when read, because a null backing field is replaced by a new empty list.
        /// </summary>
        [IgnoreProperty(true)]
        public List<MetaItemRelationPropertyWord> Words { get => words ?? (words = new List<MetaItemRelationPropertyWord>()); set => words = value; }
    }
}
