/*
 * An ordered property of an object, identified by an object id, a semantic word id and Sequence.
 * The Words getter creates an empty list when none is set, so it never returns null, even after
 * null is assigned.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class GeaObjectProperty : Entity
    {
        private List<GeaObjectPropertyWord> words;
        public int ObjectId { get; set; }
        public int ObjectSemanticWordId { get; set; }
        public int Sequence { get; set; }
        public string Status { get; set; }
        [IgnoreProperty]
        public List<GeaObjectPropertyWord> Words
        {
            get
            {
                if (words == null) { words = new List<GeaObjectPropertyWord>(); }
                return words;
            }
            set { words = value; }
        }
    }
}
