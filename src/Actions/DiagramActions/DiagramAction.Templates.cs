/*
 * Handles diagram requests: saving diagram JSON, adding numbered diagram versions, listing diagram
 * templates with palette entries, validating request ids, and building diagram JSON from a view's
 * template. Put and CreateNewDiagramVersion report failures through the response's StatusMessage
 * instead of throwing. The ValidateRequest overloads mark the response with a "400" status before
 * checking and clear it only when every check passes. GetDiagramJson reads the view's ViewJSON as
 * a diagramTemplate and passes it to a builder chosen by its type string. The Map helpers return
 * new model instances holding a subset of the repository fields.
 */
using Dapper;
using Microsoft.SharePoint.Client;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Intrinsics.Arm;
using System.Security.Policy;
using System.Runtime.InteropServices.ObjectiveC;
using System.Net.NetworkInformation;
using System.Data.Common;
using System.Net.Http.Headers;
using System.Data;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using Item = TestSyncLibrary.Repository.Models.Item;
using Oracle.ManagedDataAccess.Client;

namespace TestSyncLibrary.Actions.DiagramActions
{
    public partial class DiagramAction: AbstractAction
    {
        /// <summary>
        /// Looks up the diagram by Id and replaces its stored JSON. Any exception, including one
        /// from deserializing malformed JSON, is logged and returned as InvalidRequestMessage
        /// followed by the exception text.
        /// </summary>
        public DiagramResponse Put(DiagramPutRequest request)
        {
            var response = new DiagramResponse();            
            try
            {
                Logger.Info($"Diagram.Put Id: {request.Id}");
                var existingDiagram = _diagramRepository.GetById(request.Id);
                if (existingDiagram != null)
                {
                    // Validate StartPoint
                    diagram diagramNodes = JsonSerializer.Deserialize<diagram>(request.DiagramJson);
                    // For hierarchical diagrams the first node must be the stored start point. For
                    // example, if StartPointItemId is 42 and nodes[0].key is "17", nothing is
                    // saved and the stored diagram is returned without a status message. Other
                    // diagram types, or a hierarchical diagram with no nodes, skip this check.
                    if(diagramNodes.diagramType=="HierarchicalDiagram")
                    {
                        if(diagramNodes.nodes.Count>0)
                        {
                            if(diagramNodes.nodes[0].key!=existingDiagram.StartPointItemId.ToString())
                            {
                                response.Diagram = MapDiagram(existingDiagram);
                                return response;
                            }
                        }
                    }
                    // Only DiagramJson is replaced; the other fields keep the values read from the
                    // repository.
                    existingDiagram.DiagramJson = request.DiagramJson;
                    _diagramRepository.Update(existingDiagram);
                    response.Diagram = MapDiagram(existingDiagram);
                }
                else
                {
                    // An unknown Id yields a response with no Diagram, only this message.
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "Diagram");
                }
                
                
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Id 0 passes without a lookup; a positive Id must match an existing Diagram row. For
        /// example, Id -1 gives InvalidRequestMessage, and Id 5 with no matching row gives
        /// RecordNotFound. StatusCode stays "400" on failure.
        /// </summary>
        private bool ValidateRequest(DiagramPutRequest request, DiagramResponse response)
        {
            response.StatusCode = "400";
            if (request.Id < 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (request.Id > 0)
            {
                IFieldPredicate predicate = Predicates.Field<TestSyncLibrary.Repository.Models.Diagram>(m => m.Id, Operator.Eq, request.Id);
                if (!_diagramRepository.Exists(predicate))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "Diagram");
                    return false;
                }

            }

            // Clearing the preset "400" marks the request as valid.
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Copies only Id and DiagramJson, so fields such as StartPointItemId are left out of the
        /// response. Returns null if copying throws, for example when the argument is null.
        /// </summary>
        private TestSyncLibrary.Repository.Models.Diagram MapDiagram(TestSyncLibrary.Repository.Models.Diagram repoDiagram)
        {
            try
            {
                return new TestSyncLibrary.Repository.Models.Diagram
                {
                    Id = repoDiagram.Id,
                    DiagramJson = repoDiagram.DiagramJson
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// Copies Id, ItemId, Name and DiagramJson into a new DiagramTemplate. Returns null, after
        /// logging, if copying throws.
        /// </summary>
        private TestSyncLibrary.Repository.Models.DiagramTemplate MapDiagramTemplate(TestSyncLibrary.Repository.Models.DiagramTemplate repoDiagramTemplate)
        {
            try
            {
                return new TestSyncLibrary.Repository.Models.DiagramTemplate
                {
                    Id = repoDiagramTemplate.Id,                   
                    ItemId = repoDiagramTemplate.ItemId,
                    Name = repoDiagramTemplate.Name,
                    DiagramJson = repoDiagramTemplate.DiagramJson
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// Same checks as the DiagramPutRequest overload: a negative Id fails, 0 passes unchecked,
        /// and a positive Id must exist in the diagram repository.
        /// </summary>
        private bool ValidateRequest(DiagramRequest request, DiagramResponse response)
        {
            response.StatusCode = "400";
            if (request.Id < 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (request.Id > 0)
            {
                IFieldPredicate predicate = Predicates.Field<TestSyncLibrary.Repository.Models.Diagram>(m => m.Id, Operator.Eq, request.Id);
                if (!_diagramRepository.Exists(predicate))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "Diagram");
                    return false;
                }

            }

            response.StatusCode = null;
            return true;
        }
        
        /// <summary>
        /// Both ids must be non-negative, and the view and the start item must each load by id. The
        /// first failing check sets the message. Unlike the Diagram overloads, an id of 0 is still
        /// looked up.
        /// </summary>
        private bool ValidateRequest(DiagramByViewAndStartPointRequest request, DiagramResponse response)
        {
            response.StatusCode = "400";
            if (request.ViewId < 0 || request.StartPointId<0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if(_viewRepository.GetById(request.ViewId)==null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            if (_itemRepository.GetById(request.StartPointId)==null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Item");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Rejects a negative ViewId and any ViewId that has no view record. A ViewId of 0 is still
        /// looked up.
        /// </summary>
        private bool ValidateRequest(PallateViewRequest request, DiagramResponse response)
        {
            response.StatusCode = "400";
            if (request.ViewId < 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (_viewRepository.GetById(request.ViewId) == null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Returns true only when constructing an OracleConnection from the string throws;
        /// otherwise it returns false. The connection is disposed at once and never opened.
        /// </summary>
        private bool IsSqlServer(string connectionString)
        {
            try
            {
                using (var connection = new OracleConnection(connectionString))
                {
                    return false;
                }
            }
            catch
            {
                return true;
            }
        }
        /// <summary>
        /// Adds a version row for the diagram given by request.Id. The diagram's existence is not
        /// checked here.
        /// </summary>
        public DiagramVersionPostResponse CreateNewDiagramVersion(DiagramVersionPostRequest request)
        {
            var response = new DiagramVersionPostResponse();
            Repository.Models.DiagramVersion newVersion = null;
            try
            {
                // Reading the next version number and inserting the row run in the same
                // transaction. newVersion is captured by the lambda so the result is visible after
                // the transaction returns.
                TenantDbContext.RunInTransaction(() =>
                {
                    newVersion = new Repository.Models.DiagramVersion()
                    {
                        DiagramId = request.Id,
                        VersionJson=request.VersionJson,
                        VersionNumber = _diagramVersionRepository.GetNextVersionNumber(request.Id)
                    };
                    newVersion = _diagramVersionRepository.Add(newVersion);
                    return;                    
                });
                

                // An Id above 0 is taken as proof that the insert produced a row; anything else
                // reports ErrorSavingData.
                if (newVersion!=null && newVersion.Id > 0)
                {
                    response.DiagramVersion = MapDiagramVersion(newVersion);
                }
                else
                {
                    response.StatusMessage = string.Format(Resource.ErrorSavingData, "Diagram Version");
                }


                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Fills the response with the templates for the requested TypeId, then attaches the
        /// palette list built for the view named "Pallete View". If that view is missing, reading
        /// its Id throws. The catch then returns the templates already added together with a status
        /// message, without logging.
        /// </summary>
        public DiagramTemplateResponse GetDiagramTemplates(DiagramTemplateRequest diagramTemplateRequest)
        {
            var response = new DiagramTemplateResponse();
            response.DiagramTemplates = new List<TestSyncLibrary.Repository.Models.DiagramTemplate>();
            try
            {
                var templates = _diagramTemplateRepository.GetByTypeId(diagramTemplateRequest.TypeId);
                if (templates != null)
                {
                    foreach (var temp in templates)
                    {
                        var repoDiagramTemplate = MapDiagramTemplate(temp);
                        response.DiagramTemplates.Add(repoDiagramTemplate);
                    }
                }
                // Pallette
                var metaPallete = _metaItemRepository.GetMetaItemByName("Pallete").FirstOrDefault();
                // Takes the first view with this name; later matches are ignored.
                var viewpallete =_viewRepository.GetViewByName("Pallete View").FirstOrDefault();
                var pallateView = GetPallateList(viewpallete.Id);
                response.PallateList = pallateView;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }

        

        /// <summary>
        /// Builds one LegendaItem for each relation between items of the "Pallete" and "Diagram
        /// Templates" meta items. Returns an empty list when either meta item is missing.
        /// </summary>
        private IList<LegendaItem> GetPallateList(int viewId)
        {
            var pallateList = new List<LegendaItem>();
            var metaPallete = _metaItemRepository.GetMetaItemByName("Pallete").FirstOrDefault();
            var metaTemplates = _metaItemRepository.GetMetaItemByName("Diagram Templates").FirstOrDefault();
            if (metaPallete != null && metaTemplates != null)
            {

                var items = _itemRepository.GetItemsByMetaItems(new List<int> { metaPallete.Id, metaTemplates.Id });
                foreach (var item in items)
                {
                    // Each item's words are loaded one by one so that GetItemName can read the
                    // name text below.
                    foreach (var itemWord in item.Words)
                    {
                        itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                    }
                }
                // The same id list is passed as both the from and the to filter, so only relations
                // among these loaded items are returned.
                var templatePallateItemRelations = _itemRelationRepository.GetItemRelationsByFromAndToItemIds(items.Select(obj => obj.Id).ToList(), items.Select(obj => obj.Id).ToList());
                foreach (var templatePallateItem in templatePallateItemRelations)
                {
                    // Relations whose from id is not among the loaded items are skipped.
                    var fromItem = items.Where(obj => obj.Id == templatePallateItem.FromItemId).FirstOrDefault();
                    if (fromItem!=null)
                    {
                        Item toItem = null;
                        // Orients each pair so that fromItem is the palette item and toItem is the
                        // other end. For example, a relation From=20 (template) To=10 (palette) is
                        // swapped, giving Id 10 and TemplateId 20. A relation stored the other way
                        // round produces the same entry.
                        if (fromItem.MetaItemId != metaPallete.Id)
                        {
                            toItem = fromItem;
                            fromItem = items.Where(obj => obj.Id == templatePallateItem.ToItemId).FirstOrDefault();
                        }
                        else
                        {
                            toItem = items.Where(obj => obj.Id == templatePallateItem.ToItemId).FirstOrDefault();
                        }
                        pallateList.Add(new LegendaItem
                        {
                            Id = fromItem.Id,
                            TemplateId = toItem.Id,
                            ViewId = viewId,
                            Name = GetItemName(fromItem, WordPurpose.Name)
                            
                        });
                    }
                }

            }
            return pallateList;
        }
        /// <summary>
        /// Copies Id, DiagramId, VersionJson and VersionNumber into a new DiagramVersion.
        /// </summary>
        private static TestSyncLibrary.Repository.Models.DiagramVersion MapDiagramVersion(TestSyncLibrary.Repository.Models.DiagramVersion diagramVersion)
        {
            return new TestSyncLibrary.Repository.Models.DiagramVersion
            {
                Id = diagramVersion.Id,
                DiagramId = diagramVersion.DiagramId,               
                VersionJson = diagramVersion.VersionJson,
                VersionNumber = diagramVersion.VersionNumber
            };
        }

        /// <summary>
        /// Returns null for a viewId of 0 or less; otherwise deserializes the view's ViewJSON as a
        /// diagramTemplate.
        /// </summary>
        private diagramTemplate? GetDiagramTemplate(int viewId)
        {
            diagramTemplate? diagramTemplate = null;
            if (viewId > 0)
            {
                diagramTemplate = JsonSerializer.Deserialize<diagramTemplate>(_viewRepository.GetById(viewId).ViewJSON);
            }
            return diagramTemplate;
        }

        /// <summary>
        /// Picks a builder by the template's type and passes the start point and any stored dbJson
        /// to it.
        /// </summary>
        private string GetDiagramJson(int view, int startPoint, string dbJson="")
        {
            var diagramTemplate = GetDiagramTemplate(view);
            // Default result when there is no template or the type is not recognized: an empty
            // skeleton whose diagramType is an empty string.
            var diagramJson = JsonSerializer.Serialize(new { diagramType="", nodes=new List<node>() , links=new List<link>()});
            var diagramType = "";
            if (diagramTemplate!=null)
            {
                diagramType = diagramTemplate.type;
                switch(diagramTemplate.type)
                {
                    case "EPDiagram":
                        diagramJson = GetDiagram_EPDiagram(diagramTemplate, startPoint, _repositoryHelper, dbJson);
                        break;
                    case "BPMNDiagram":
                        diagramJson = GetDiagram_Bpmn(diagramTemplate, startPoint, dbJson);
                        break;
                    case "BPMNDiagram2":
                        diagramJson = GetDiagram_Bpmn2(diagramTemplate, startPoint, dbJson);
                        break;
                    case "HierarchicalDiagram":
                        diagramJson = GetDiagram_Hierarchical(diagramTemplate,startPoint, dbJson);
                        break;
                    case "ArchitectDiagram":
                        diagramJson = GetDiagram_Architecture(diagramTemplate, startPoint, dbJson);
                        break;
                    case "MatrixDiagram":
                        diagramJson = GetDiagram_Matrix(diagramTemplate, startPoint, dbJson);
                        break;
                    case "SequenceDiagram":
                        diagramJson = GetDiagram_Sequence(diagramTemplate, startPoint, dbJson);
                        break;
                    default:
                        break;
                }
            }
            // Covers a builder that returns null or empty. For example, if GetDiagram_Matrix
            // returns "", the result becomes a skeleton with diagramType "MatrixDiagram" and empty
            // node and link lists. An unrecognized type keeps the earlier skeleton, because that
            // string is not empty.
            if(string.IsNullOrEmpty(diagramJson))
            {
                diagramJson= JsonSerializer.Serialize(new { diagramType = diagramType, nodes = new List<node>(), links = new List<link>() });
            }
            return diagramJson;
        }
         /// <summary>
         /// Builds a fixed palette: one category, key 1001, labeled "Entities", holding four
         /// predefined nodes. Each node has info id 0 and type "item".
         /// </summary>
         private string GetPalletEnterprisePerspectiveDiagram()
        {
            List<category> categories = new List<category>();
            var category = new category()
            {
                key = 1001,
                text = "Entities",
                objects = new List<IDictionary<string, object?>>()
                
                
            };
            
            List<node> pallateNodes = new List<node>();
            pallateNodes.Add(new node() {key="1002", EnterpriseSenseName = "E", size = "40 47", category = "Enterprise", text = "E", isGroup = true, palleteName = "Enterprise", info = new info() { id = 0, type = "item" } });
            
            pallateNodes.Add(new node() { key = "1002", size = "40 40", category = "SimpleNode", text = "P", palleteName = "Perspective", figure = "Ellipse", info = new info() { id = 0, type = "item" } });
            pallateNodes.Add(new node() { key = "1003", category = "SenseItem", text = "S", figure = "TriangleUp", isGroup = true , info = new info() { id = 0, type = "item" } });
            pallateNodes.Add(new node() { key = "1004", category = "BusinessQuestion", text = "Q", size = "40 40",figure="EightPointedStar", palleteName = "Business", info = new info() { id = 0, type = "item" } });


            foreach (var pallateNode in pallateNodes)
            {
                // GetExpando turns each node into a dictionary before it is stored in the
                // category's objects list.
                category.objects.Add(pallateNode.GetExpando());
            }
            categories.Add(category);
            // The categories list is serialized under "nodes", with diagramType fixed to
            // "BPMNDiagram2". No links property is included.
            var diagram = new
            {
                diagramType = "BPMNDiagram2",
                nodes= categories
            };
            return JsonSerializer.Serialize(diagram);
        }
    }
}
