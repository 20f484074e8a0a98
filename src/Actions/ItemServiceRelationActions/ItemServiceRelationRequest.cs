/*
 * Request shapes with no behaviour, each deriving from AbstractRequest, which callers fill
 * property by property. They carry an Id, and some also carry application ids, zone and web part
 * ids, a property id, or template text.
 */
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemServiceRelationActions
{
    /// <summary>
    /// Internal, so only code in the same assembly can use it; its members stay null, zero or false
    /// until set.
    /// </summary>
    internal class ItemNameDto
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public bool IsValidated { get; set; }
        public bool IsModifed { get; set; }

        public string OldValidatedName { get; set; }
    }

      
    public class ItemServiceRelationListRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool DocumentCTHierarchy { get; set; }

        /// <summary>
        /// No initializer, so this stays null unless the caller assigns a list.
        /// </summary>
        public List<int> ApplicationIds { get; set; }
    }

    public class SharePointColumnListRequest : AbstractRequest
    {
        public int Id { get; set; }

    }
    public class SharePointPageItemDataRequest : AbstractRequest
    {
        public int Id { get; set; }

    }


    public class SPPageLayoutPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string TemplateData { get; set; }

    }


    public class SPWebPartPropertiesRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ZoneId { get; set; }
        public int WebPartId { get; set; }
        public string TemplateData { get; set; }

    }
    /// <summary>
    /// Repeats Id, ZoneId and WebPartId rather than deriving from SPWebPartPropertiesRequest, so a
    /// change to those fields must be made in both classes.
    /// </summary>
    public class SPWebPartPropertyPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ZoneId { get; set; }
        public int WebPartId { get; set; }

        public int PropertyId { get; set; }

        public string ValueWord { get; set; }
        public string ObjectItems { get; set; }



    }
}
