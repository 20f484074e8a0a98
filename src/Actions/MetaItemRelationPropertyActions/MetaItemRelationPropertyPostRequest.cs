/*
 * Create request: the common property fields plus a MetaItemRelationId.
 */
namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyPostRequest : MetaItemRelationPropertyCommonRequest
    {
        public int MetaItemRelationId { get; set; }
    }
}
