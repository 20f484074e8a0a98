/*
 * Response wrapping one relation property DTO, which the constructor sets to null, so callers must
 * check it before use.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyResponse : AbstractResponse
    {
        public MetaItemRelationPropertyDto MetaItemRelationProperty { get; set; }

        public MetaItemRelationPropertyResponse()
        {
            MetaItemRelationProperty = null;
        }
    }

}
