using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.GeaObjectPropertyActions
{
    #region Requests

    /// <summary>
    /// Identifies one enterprise-frame object property, to read or delete it.
    /// </summary>
    public class GeaObjectPropertyRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// The properties of the object with Id; SignificantName names the kind of object (a
    /// GeaObjectSemanticWord name).
    /// </summary>
    public class GeaObjectPropertyListRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string SignificantName { get; set; }
    }

    /// <summary>
    /// Fields for creating a property on the object GeaObjectId of the kind SignificantName.
    /// </summary>
    public class GeaObjectPropertyPostRequest : AbstractRequest
    {
        public int GeaObjectId { get; set; }
        public string SignificantName { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Same fields as the post request, less the object, plus the Id of the property to change.
    /// </summary>
    public class GeaObjectPropertyPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    #endregion

    #region Responses

    public class GeaObjectPropertyResponse : AbstractResponse
    {
        public GeaObjectPropertyDto GeaObjectProperty { get; set; }
    }

    public class GeaObjectPropertiesResponse : AbstractResponse
    {
        public List<GeaObjectPropertyDto> GeaObjectProperties { get; set; }
    }

    public class GeaObjectPropertyCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }

    #endregion
}
