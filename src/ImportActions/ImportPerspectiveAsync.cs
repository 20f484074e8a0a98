/*
 * Plain data classes describe a perspective for import. A perspective carries its names and
 * description, a self-enterprise flag, a list of meta items and a list of relations between items.
 * Each relation links two items by integer id and has its own list of properties.
 */
using Microsoft.ProjectServer.Client;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing.Navigation;
using Microsoft.SharePoint.Client.Taxonomy;
using PnP.Core;
using PnP.Core.Model;
using PnP.Core.Model.Security;
using PnP.Core.Model.SharePoint;
using System;
using System.Collections.Generic;

namespace ImportActions
{
    #region Import API - model
    public class Perspective
    {
        /// <summary>
        /// The constructor assigns nothing, so MetaItems and MetaItemRelations stay null until a
        /// caller sets them, and code reading them must allow for null.
        /// </summary>
        public Perspective()
        {


        }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public bool IsSelfEnterprise { get; set; }
        public List<MetaItem> MetaItems { get; set; }
        public List<MetaItemRelation> MetaItemRelations { get; set; }
        
    }
    public class MetaItemRelation
    {

        public int FromItemId { get; set; }
        public int ToItemId { get; set; }
        public List<Property> Properties { get; set; }
    }
    public class Property
    {

        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string ValueMetaItemId { get; set; }
        public string ValueType { get; set; }
        public int PropertyValueType { get; set; }
        public bool IsMandatory { get; set; }
        public string DefaultWordValue { get; set; }
        /// <summary>
        /// This is a single string rather than a list, and nothing here splits or checks it.
        /// </summary>
        public string DefaultObjectItemIds { get; set; }
        public string CategoryId { get; set; }
    }
    #endregion Import change API
}
