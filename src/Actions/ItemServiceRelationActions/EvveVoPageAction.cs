/*
 * Reads and writes a page layout stored as JSON on an item's service relations, using only
 * relations whose service item is named "Page Management" (case-insensitive, resolved through
 * GetItemName). The constructor builds the repositories and helper actions that every public
 * method relies on. The page read seeds missing JSON from the item itself, and the layout write
 * fills empty web part property lists with meta item defaults. The web part read and write find a
 * section by ZoneId and a web part by WebPartId inside the parsed layout. Each save of a relation
 * goes through TenantDbContext.RunInTransaction, and errors are logged and returned as a 500
 * response rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ItemServiceRelationActions
{
    public class EvveVoPageAction : AbstractAction
    {
        /// <summary>
        /// These fields are set only by InitializeRepositories and stay null when no tenant
        /// database is given; each public method then fails inside its try block and answers 500.
        /// </summary>
        private ItemRepository _itemRepository;
        private ItemServiceRelationRepository _itemServiceRelationRepository;
        private MetaItemAction metaitemAction;
        private ItemAction itemAction;
        private MetaItemPropertyAction metaItemPropertyAction;

        public EvveVoPageAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
            : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Returns the page stored on the item's Page Management relation. request.Id is used both
        /// to look up the relations and, on first use, to read the item whose Id, names,
        /// description and MetaItemId seed the page. PageData is overwritten for each matching
        /// relation, so with several matches the last one in repository order wins. With no match,
        /// PageData stays unset.
        /// </summary>
        public PageItemDataResponse Get(SharePointPageItemDataRequest request)
        {
            PageItemDataResponse response = new PageItemDataResponse();
            try
            {
                // check and Get page data from item service jsonproperty
                IEnumerable<ItemServiceRelation> itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(request.Id);
                foreach (ItemServiceRelation itemServiceRelation in itemServiceRelations)
                {
                    string serviceName = GetItemName(itemServiceRelation.ServiceId);
                    if (string.Compare(serviceName, "Page Management", true) == 0)
                    {
                        // set default value at first time for new web
                        if (string.IsNullOrEmpty(itemServiceRelation.PropertyJSON))
                        {
                            // Only the item's own fields are copied, so child items and properties
                            // are left out of this request.
                            var itemResponse = itemAction.Get(new ItemActions.ItemRequestById()
                            {
                                Id = request.Id,
                                IncludeChildItems = false,
                                IncludeProperties = false
                            });
                            // If the item is not found, nothing is saved and the still empty JSON
                            // goes on to the parse below.
                            if (itemResponse.Item != null)
                            {
                                var governMaxPageDto = new EvveVoPageDto
                                {
                                    Id = itemResponse.Item.Id,
                                    Name = itemResponse.Item.Name,
                                    ShortName = itemResponse.Item.ShortName,
                                    Description = itemResponse.Item.Description,
                                    DisplayName = itemResponse.Item.DisplayName,
                                    MetaItemId = itemResponse.Item.MetaItemId,
                                    PageLayout = new EvveVoPageLayoutDto()
                                };
                                // The seeded JSON is saved at once, so later reads find a layout
                                // instead of seeding it again.
                                itemServiceRelation.PropertyJSON = GetJsonString(governMaxPageDto);
                                TenantDbContext.RunInTransaction(() =>
                                {
                                    _itemServiceRelationRepository.Update(itemServiceRelation);
                                });
                            }
                        }
                        response.PageData = GetDtoListObject<EvveVoPageDto>(itemServiceRelation.PropertyJSON).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // StatusCode is set only on this path, so a successful read leaves it at its
                // default.
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Replaces the stored page with request.TemplateData after filling defaults. Nothing is
        /// read or written unless TemplateData is non-empty and Id is positive, yet the reply still
        /// says 200. The JSON is built once, from the first Page Management relation whose stored
        /// page parses to non-null. Each later matching relation gets that same JSON, because
        /// propertyJSON is no longer empty.
        /// </summary>
        public PageItemDataResponse Put(SPPageLayoutPutRequest request)
        {
            PageItemDataResponse response = new PageItemDataResponse();
            try
            {
                string propertyJSON = string.Empty;
                if (!string.IsNullOrEmpty(request.TemplateData) && request.Id > 0)
                {
                    IEnumerable<ItemServiceRelation> itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(request.Id);
                    foreach (ItemServiceRelation itemServiceRelation in itemServiceRelations)
                    {
                        string serviceName = GetItemName(itemServiceRelation.ServiceId);
                        if (string.Compare(serviceName, "Page Management", true) == 0)
                        {
                            if (string.IsNullOrEmpty(propertyJSON))
                            {
                                var currentWeb = GetDtoObject<EvveVoPageDto>(itemServiceRelation.PropertyJSON);
                                if (currentWeb != null)
                                {
                                    response.PageData = new EvveVoPageDto();
                                    var pageDto = GetDtoObject<EvveVoPageDto>(request.TemplateData);
                                    // Defaults are filled only when the template has a positive
                                    // page Id and layout Id and at least one section; otherwise
                                    // the template is saved as sent. A null PageLayout throws here
                                    // and yields a 500.
                                    if (pageDto.Id > 0 && pageDto.PageLayout.Id > 0 && pageDto.PageLayout.Sections != null && pageDto.PageLayout.Sections.Count > 0)
                                    {
                                        //get default properties from metaitem properties for all webparts
                                        foreach (var zone in pageDto.PageLayout.Sections.ToList())
                                        {
                                            // Finds this zone's position in the live Sections list
                                            // by Id, so that defaults are appended to that entry.
                                            // With duplicate zone Ids, the first position is used
                                            // for each of them.
                                            var secDto = pageDto.PageLayout.Sections.Select
                                                (
                                                    (Zone, Index) => new { Zone, Index }
                                                )
                                                .FirstOrDefault
                                                (
                                                    p => p.Zone.Id == zone.Id
                                                );

                                            // A non-null but empty property list marks a web part
                                            // still lacking values; a null list stays null and a
                                            // filled list is kept. Example: a section with
                                            // WebPartId 7 and an empty list, where three meta item
                                            // properties come back for Id 7, gets three
                                            // ItemPropertyDto entries appended.
                                            if (zone.WebPart.Properties != null && zone.WebPart.Properties.Count == 0)
                                            {
                                                #region Get default web part properties
                                                var res = metaItemPropertyAction.Get(new TestSyncLibrary.Actions.MetaItemPropertyActions.MetaItemPropertyListRequest()
                                                {
                                                    Id = zone.WebPart.WebPartId,
                                                    IgnoreIsInUseCheck = false,
                                                    IncludeCategoryName = false
                                                });
                                                foreach (var metaItemProperty in res.MetaItemProperties.ToList())
                                                {
                                                    // Each entry reuses the meta item property's Id as
                                                    // its own Id and its MetaItemId as ItemId, and takes
                                                    // the default word value and default object items as
                                                    // its values.
                                                    var itemProperty = new ItemPropertyDto()
                                                    {
                                                        Id = metaItemProperty.Id,
                                                        Name = metaItemProperty.Name,
                                                        ItemId = metaItemProperty.MetaItemId,
                                                        MetaItemPropertyId = metaItemProperty.Id,
                                                        MetaItemProperty = metaItemProperty,
                                                        Status = metaItemProperty.Status,
                                                        PropertyValueWord = metaItemProperty.DefaultWordValue,
                                                        PropertyValueItems = metaItemProperty.DefaultObjectItems
                                                    };

                                                    pageDto.PageLayout.Sections[secDto.Index].WebPart.Properties.Add(itemProperty);
                                                }
                                                #endregion
                                            }
                                        }
                                    }
                                    propertyJSON = GetJsonString(pageDto);
                                }
                            }
                            // update new web part properties JSON
                            if (!string.IsNullOrEmpty(propertyJSON))
                            {
                                itemServiceRelation.PropertyJSON = propertyJSON;
                                TenantDbContext.RunInTransaction(() =>
                                {
                                    _itemServiceRelationRepository.Update(itemServiceRelation);
                                });
                                // PageData is parsed again from the saved JSON, replacing the
                                // empty object set above.
                                response.PageData = GetDtoListObject<EvveVoPageDto>(itemServiceRelation.PropertyJSON).FirstOrDefault();
                            }
                        }
                    }
                }
                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.TaskUpdatedSuccessMeesage;
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Returns the property list of the web part that matches both ZoneId and WebPartId. The
        /// chosen relation is used only if its service is Page Management and its JSON is
        /// non-empty. Otherwise, or when no zone or web part matches or the list is empty,
        /// ItemProperties stays unset and no status is set. If several sections share the ZoneId,
        /// the last match that has properties wins.
        /// </summary>
        public WebPartPropertiesResponse Get(SPWebPartPropertiesRequest request)
        {
            WebPartPropertiesResponse response = new WebPartPropertiesResponse();
            try
            {
                // The first "Page Management" relation is checked, else the first relation; if the
                // item has none, the null access below is caught and gives a 500.
                var itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(request.Id).ToList();
                var itemServiceRelation = itemServiceRelations.FirstOrDefault(r => string.Compare(GetItemName(r.ServiceId), "Page Management", true) == 0) ?? itemServiceRelations.FirstOrDefault();
                string serviceName = GetItemName(itemServiceRelation.ServiceId);
                string propertyJSON = itemServiceRelation.PropertyJSON;
                if (string.Compare(serviceName, "Page Management", true) == 0 && !string.IsNullOrEmpty(propertyJSON))
                {
                    var currentWeb = GetDtoObject<EvveVoPageDto>(propertyJSON);
                    if (currentWeb != null)
                    {
                        // The JSON is parsed a second time into pageDto; currentWeb serves only as
                        // the non-null check.
                        var pageDto = GetDtoObject<EvveVoPageDto>(propertyJSON);
                        if (pageDto.Id > 0 && pageDto.PageLayout.Id > 0 && pageDto.PageLayout.Sections != null && pageDto.PageLayout.Sections.Count > 0)
                        {
                            foreach (var zone in pageDto.PageLayout.Sections.ToList())
                            {
                                if (zone.Id == request.ZoneId)
                                {
                                    var secDto = pageDto.PageLayout.Sections.Select
                                        (
                                            (Zone, Index) => new { Zone, Index }
                                        )
                                        .FirstOrDefault
                                        (
                                            p => p.Zone.Id == zone.Id
                                        );
                                    if (zone.WebPart != null && zone.WebPart.WebPartId == request.WebPartId && zone.WebPart.Properties != null && zone.WebPart.Properties.Count > 0)
                                    {
                                        response.ItemProperties = zone.WebPart.Properties;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Sets PropertyValueWord of one property, found by PropertyId within the web part that
        /// matches ZoneId and WebPartId, and saves the page serialized again. Other property fields
        /// are kept. ItemProperties returns the web part's list whenever the zone and web part
        /// match, even if PropertyId matched nothing, and the status is 200 in both cases.
        /// </summary>
        public WebPartPropertiesResponse Put(SPWebPartPropertyPutRequest request)
        {
            WebPartPropertiesResponse response = new WebPartPropertiesResponse();
            try
            {
                bool isPropertyUpded = false;
                var itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(request.Id).ToList();
                var itemServiceRelation = itemServiceRelations.FirstOrDefault(r => string.Compare(GetItemName(r.ServiceId), "Page Management", true) == 0) ?? itemServiceRelations.FirstOrDefault();
                string serviceName = GetItemName(itemServiceRelation.ServiceId);
                string propertyJSON = itemServiceRelation.PropertyJSON;
                // The relation is chosen as in the read by zone.
                if (string.Compare(serviceName, "Page Management", true) == 0 && !string.IsNullOrEmpty(propertyJSON))
                {
                    var currentWeb = GetDtoObject<EvveVoPageDto>(itemServiceRelation.PropertyJSON);
                    if (currentWeb != null)
                    {
                        var pageDto = GetDtoObject<EvveVoPageDto>(propertyJSON);
                        if (pageDto.Id > 0 && pageDto.PageLayout.Id > 0 && pageDto.PageLayout.Sections != null && pageDto.PageLayout.Sections.Count > 0)
                        {
                            foreach (var zone in pageDto.PageLayout.Sections.ToList())
                            {
                                if (zone.Id == request.ZoneId)
                                {
                                    var secDto = pageDto.PageLayout.Sections.Select
                                        (
                                            (Zone, Index) => new { Zone, Index }
                                        )
                                        .FirstOrDefault
                                        (
                                            p => p.Zone.Id == zone.Id
                                        );
                                    if (zone.WebPart != null && zone.WebPart.WebPartId == request.WebPartId && zone.WebPart.Properties != null && zone.WebPart.Properties.Count > 0)
                                    {
                                        // Only the first property with this Id is changed.
                                        var itemProperty = zone.WebPart.Properties.Where(obj => obj.Id == request.PropertyId).FirstOrDefault();
                                        if (itemProperty != null)
                                        {
                                            itemProperty.PropertyValueWord = request.ValueWord;
                                            // The page is serialized after each matched change, so
                                            // propertyJSON holds the updated layout for the copy
                                            // step below.
                                            propertyJSON = GetJsonString(pageDto);
                                            itemServiceRelation.PropertyJSON = propertyJSON;
                                            TenantDbContext.RunInTransaction(() =>
                                            {
                                                _itemServiceRelationRepository.Update(itemServiceRelation);
                                            });
                                            isPropertyUpded = true;
                                        }
                                        response.ItemProperties = zone.WebPart.Properties;
                                    }
                                }
                            }
                        }
                    }
                }
                //update all web with active connection on this web
                if (isPropertyUpded)
                {
                    // After a change, the relations are read again and the new JSON is written to
                    // every Page Management relation of the item, so all of them hold the same
                    // layout. The relation saved above is saved a second time.
                    var allItemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(request.Id);
                    foreach (var allItemServiceRelation in allItemServiceRelations)
                    {
                        // The name and the update both come from the loop variable, so each
                        // matching row is saved.
                        string serviceName1 = GetItemName(allItemServiceRelation.ServiceId);
                        if (string.Compare(serviceName1, "Page Management", true) == 0)
                        {
                            allItemServiceRelation.PropertyJSON = propertyJSON;
                            TenantDbContext.RunInTransaction(() =>
                            {
                                _itemServiceRelationRepository.Update(allItemServiceRelation);
                            });
                        }

                    }
                }
                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.TaskUpdatedSuccessMeesage;
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// When there is no tenant database, returns false and leaves every field null. Otherwise
        /// it creates the repositories and the item, meta item and meta item property actions on
        /// the same tenant and Mongo databases.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
            metaitemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
            itemAction = new ItemAction(TenantDbContext, MongoDatabase);
            metaItemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
            return true;
        }

        /// <summary>
        /// Returns the item's ValidatedName when it is non-empty, else its Name, and an empty
        /// string for an unknown Id. An empty string never equals "Page Management", so the
        /// callers' checks skip relations whose service item is missing.
        /// </summary>
        private string GetItemName(int itemId)
        {
            string itemName = string.Empty;
            var itemSource = _itemRepository.GetById(itemId);
            if (itemSource != null)
            {
                if (!string.IsNullOrEmpty(itemSource.ValidatedName))
                {
                    itemName = itemSource.ValidatedName;
                }
                else
                {
                    itemName = itemSource.Name;
                }
            }
            return itemName;
        }
    }
}
