using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.MetaItemRelationActions
{
    /// <summary>
    /// For Insertion or updation
    /// </summary>
    public class MetaItemRelationRequest : AbstractRequest
    {
        /// <summary>
        /// Both ends name metaitems by id; the same request shape serves insertion and updation, so
        /// no relation id is carried here.
        /// </summary>
        public int FromMetaItemId { get; set; }
        public int ToMetaItemId { get; set; }
    }

    /// <summary>
    /// Sets or clears the synchronization flag on one existing relation, picked by Id.
    /// </summary>
    public class MetaItemRelationSynchronizationRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool IsSynchronizationRelation { get; set; }
    }

    /// <summary>
    /// For Deletion
    /// </summary>
    public class MetaItemRelationDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// For Get List of All Metaitem Relationships
    /// </summary>
    public class AllMetaItemRelationListRequest : AbstractRequest
    {
    }

    /// <summary>
    /// For Get MetaItemRelationById
    /// </summary>
    public class MetaItemRelationListByIdRequest : AbstractRequest
    {
        /// <summary>
        /// Id of the relation to fetch; the reply still comes back as a list in
        /// MetaItemRelationsResponse.
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// For Get List of All Metaitem Relationships in ER Diagram Format
    /// </summary>
    public class MetaItemRelationsERByIdRequest : AbstractRequest
    {
        /// <summary>
        /// Id the diagram is built for; the reply is MetaItemRelationsERResponse.
        /// </summary>
        public int Id { get; set; }
    }
}
