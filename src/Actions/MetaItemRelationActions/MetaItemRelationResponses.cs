/*
 * Response shapes for meta item relation actions: a flat list of relation records, an ER-diagram
 * form split into table nodes and relation links, and a create, update or delete result carrying
 * one id.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationActions
{
    public class MetaItemRelationsResponse : AbstractResponse
    {
        public MetaItemRelationsResponse()
        {
            // Initialized here so a response with no relations holds an empty list rather than
            // null; the ER constructor does the same for both of its lists.
            MetaItemRelations = new List<MetaItemRelationDto>();
        }
        public IList<MetaItemRelationDto> MetaItemRelations { get; set; }
    }

    public class MetaItemRelationsERResponse : AbstractResponse
    {
        public MetaItemRelationsERResponse()
        {
            nodeDataArray = new List<TableDto>();
            linkDataArray = new List<RelationDto>();
        }
        public List<TableDto> nodeDataArray { get; set; }
        public List<RelationDto> linkDataArray { get; set; }
    }

    public class MetaItemRelationsCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }
}
