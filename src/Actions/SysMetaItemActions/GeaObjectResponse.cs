/*
 * Response carrying Gea object DTOs, whose constructor starts GeaObjects as an empty list rather
 * than null.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class GeaObjectResponse : AbstractResponse
    {
        public GeaObjectResponse()
        {
            GeaObjects = new List<GeaObjectDto>();
        }
        public IList<GeaObjectDto> GeaObjects { get; set; }
    }
}
