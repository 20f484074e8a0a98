/*
 * Links a source perspective to a target perspective and enterprise, with a status and a word
 * list.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class PerspectiveRelation : Entity 
    {
        private List<PerspectiveRelationWord> words;

        public int FromPerspectiveId { get; set; }

        public int ToPerspectiveId { get; set; }

        public int ToEnterpriseId { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Never null when read, because a null backing field is replaced by a new empty list.
        /// </summary>
        [IgnoreProperty(true)]
        public List<PerspectiveRelationWord> Words { get => words ?? (words = new List<PerspectiveRelationWord>()); set => words = value; }
    }
}
