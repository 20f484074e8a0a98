/*
 * Output of Get: the base response status fields plus the mapped DTO, which is assigned only on
 * the 200 path.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{   
    public class WrapperItemMetaitemRelationPropertyResponse:AbstractResponse
    {
        public ItemMetaitemRelationPropertyDto ItemMetaitemRelationProperty { get; set; }
    }
}
