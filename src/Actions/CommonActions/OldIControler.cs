namespace TestSyncLibrary.Actions.CommonActions
{
    /// <summary>
    /// Represents a staic class that holds constant values
    /// </summary>
    public static class OldIControler
    {
        #region Constant Values

        /// <summary>
        /// AUDIT_TRAIL 
        /// </summary>
        public const string AUDIT_TRAIL = "AUDIT_TRAIL";

        /// <summary>  
        /// APPLICATION_SETTING 
        /// </summary>
        public const string APPLICATION_SETTING = "APPLICATION_SETTING";

        /// <summary>  
        /// APPLICATION_EXPORT_LOG
        /// </summary>
        public const string APPLICATION_EXPORT_LOG = "APPLICATION_EXPORT_LOG";

        /// <summary>  
        /// APPLICATION_EXPORT_LOG_STATUS
        /// </summary>
        public const string APPLICATION_EXPORT_LOG_STATUS = "APPLICATION_EXPORT_LOG_STATUS";

        /// <summary>  
        /// DIAGRAM 
        /// </summary>
        public const string DIAGRAM = "DIAGRAM";

        /// <summary>  
        /// DIAGRAM_STATUS 
        /// </summary>
        public const string DIAGRAM_STATUS = "DIAGRAM_STATUS";

        /// <summary>  
        /// DIAGRAM_WORD 
        /// </summary>
        public const string DIAGRAM_WORD = "DIAGRAM_WORD";

        /// <summary>  
        /// DIAGRAM_WORD_STATUS 
        /// </summary>
        public const string DIAGRAM_WORD_STATUS = "DIAGRAM_WORD_STATUS";

        /// <summary>  
        /// DIAGRAM_VERSION 
        /// </summary>
        public const string DIAGRAM_VERSION = "DIAGRAM_VERSION";

        /// <summary>  
        /// EVENT 
        /// </summary>
        public const string EVENT = "EVENT";

        /// <summary>  
        /// EVENT_STATUS 
        /// </summary>
        public const string EVENT_STATUS = "EVENT_STATUS";

        /// <summary>  
        /// EVENT_RECORD 
        /// </summary>
        public const string EVENT_RECORD = "EVENT_RECORD";

        /// <summary>  
        /// ITEM 
        /// </summary>
        public const string ITEM = "ITEM";

        /// <summary>  
        /// ITEM_STATUS 
        /// </summary>
        public const string ITEM_STATUS = "ITEM_STATUS";

        /// <summary>  
        /// ITEM_WORD 
        /// </summary>
        public const string ITEM_WORD = "ITEM_WORD";

        /// <summary>  
        /// ITEM_WORD_STATUS 
        /// </summary>
        public const string ITEM_WORD_STATUS = "ITEM_WORD_STATUS";

        /// <summary>  
        /// ITEM_CONTENT 
        /// </summary>
        public const string ITEM_CONTENT = "ITEM_CONTENT";

        /// <summary>  
        /// ITEM_CONTENT_STATUS 
        /// </summary>
        public const string ITEM_CONTENT_STATUS = "ITEM_CONTENT_STATUS";

        /// <summary>  
        /// ITEM_PROPERTY 
        /// </summary>
        public const string ITEM_PROPERTY = "ITEM_PROPERTY";

        /// <summary>  
        /// ITEM_PROPERTY_STATUS 
        /// </summary>
        public const string ITEM_PROPERTY_STATUS = "ITEM_PROPERTY_STATUS";

        /// <summary>  
        /// ITEM_PROPERTY_WORD 
        /// </summary>
        public const string ITEM_PROPERTY_WORD = "ITEM_PROPERTY_WORD";

        /// <summary>  
        /// ITEM_PROPERTY_WORD_STATUS 
        /// </summary>
        public const string ITEM_PROPERTY_WORD_STATUS = "ITEM_PROPERTY_WORD_STATUS";

        /// <summary>  
        /// ITEM_RIGHT 
        /// </summary>
        public const string ITEM_RIGHT = "ITEM_RIGHT";

        /// <summary>  
        /// ITEM_RIGHT_STATUS 
        /// </summary>
        public const string ITEM_RIGHT_STATUS = "ITEM_RIGHT_STATUS";

        /// <summary>  
        /// ITEM_SERVICE_PERMISSION 
        /// </summary>
        public const string ITEM_SERVICE_PERMISSION = "ITEM_SERVICE_PERMISSION";

        /// <summary>  
        /// ITEM_SERVICE_RELATION 
        /// </summary>
        public const string ITEM_SERVICE_RELATION = "ITEM_SERVICE_RELATION";

        /// <summary>  
        /// ITEM_SERVICE_RELATION_ST 
        /// </summary>
        public const string ITEM_SERVICE_RELATION_ST = "ITEM_SERVICE_RELATION_ST";

        /// <summary>  
        /// LANGUAGE 
        /// </summary>
        public const string LANGUAGE = "LANGUAGE";

        /// <summary>  
        /// LANGUAGE_STATUS 
        /// </summary>
        public const string LANGUAGE_STATUS = "LANGUAGE_STATUS";

        /// <summary>  
        /// LANGUAGE_WORD 
        /// </summary>
        public const string LANGUAGE_WORD = "LANGUAGE_WORD";

        /// <summary>  
        /// LANGUAGE_WORD_STATUS 
        /// </summary>
        public const string LANGUAGE_WORD_STATUS = "LANGUAGE_WORD_STATUS";

        /// <summary>  
        /// LAYER 
        /// </summary>
        public const string LAYER = "LAYER";

        /// <summary>  
        /// LAYER_STATUS 
        /// </summary>
        public const string LAYER_STATUS = "LAYER_STATUS";

        /// <summary>  
        /// LAYER_WORD 
        /// </summary>
        public const string LAYER_WORD = "LAYER_WORD";

        /// <summary>  
        /// LAYER_WORD_STATUS 
        /// </summary>
        public const string LAYER_WORD_STATUS = "LAYER_WORD_STATUS";

        /// <summary>  
        /// LAYER_META_ITEM 
        /// </summary>
        public const string LAYER_META_ITEM = "LAYER_META_ITEM";

        /// <summary>  
        /// LAYER_META_ITEM_STATUS 
        /// </summary>
        public const string LAYER_META_ITEM_STATUS = "LAYER_META_ITEM_STATUS";

        /// <summary>  
        /// META_ITEM 
        /// </summary>
        public const string META_ITEM = "META_ITEM";

        /// <summary>  
        /// META_ITEM_STATUS 
        /// </summary>
        public const string META_ITEM_STATUS = "META_ITEM_STATUS";

        /// <summary>  
        /// META_ITEM_WORD 
        /// </summary>
        public const string META_ITEM_WORD = "META_ITEM_WORD";

        /// <summary>  
        /// META_ITEM_WORD_STATUS 
        /// </summary>
        public const string META_ITEM_WORD_STATUS = "META_ITEM_WORD_STATUS";

        /// <summary>  
        /// META_ITEM_TYPE 
        /// </summary>
        public const string META_ITEM_TYPE = "META_ITEM_TYPE";

        /// <summary>  
        /// META_ITEM_TYPE_STATUS 
        /// </summary>
        public const string META_ITEM_TYPE_STATUS = "META_ITEM_TYPE_STATUS";

        /// <summary>  
        /// META_ITEM_TYPE_WORD 
        /// </summary>
        public const string META_ITEM_TYPE_WORD = "META_ITEM_TYPE_WORD";

        /// <summary>  
        /// META_ITEM_TYPE_WORD_STATUS 
        /// </summary>
        public const string META_ITEM_TYPE_WORD_STATUS = "META_ITEM_TYPE_WORD_STATUS";

        /// <summary>  
        /// META_ITEM_PROPERTY 
        /// </summary>
        public const string META_ITEM_PROPERTY = "META_ITEM_PROPERTY";

        /// <summary>  
        /// META_ITEM_PROP_TYPE_WORD_ST 
        /// </summary>
        public const string META_ITEM_PROP_TYPE_WORD_ST = "META_ITEM_PROP_TYPE_WORD_ST";

        /// <summary>  
        /// META_ITEM_PROPERTY_TYPE 
        /// </summary>
        public const string META_ITEM_PROPERTY_TYPE = "META_ITEM_PROPERTY_TYPE";

        /// <summary>  
        /// META_ITEM_PROPERTY_TYPE_WORD 
        /// </summary>
        public const string META_ITEM_PROPERTY_TYPE_WORD = "META_ITEM_PROPERTY_TYPE_WORD";

        /// <summary>  
        /// META_ITEM_PROPERTY_TYPE_STATUS 
        /// </summary>
        public const string META_ITEM_PROPERTY_TYPE_STATUS = "META_ITEM_PROPERTY_TYPE_STATUS";

        /// <summary>  
        /// META_ITEM_PROPERTY_WORD 
        /// </summary>
        public const string META_ITEM_PROPERTY_WORD = "META_ITEM_PROPERTY_WORD";

        /// <summary>  
        /// META_ITEM_PROPERTY_WORD_STATUS 
        /// </summary>
        public const string META_ITEM_PROPERTY_WORD_STATUS = "META_ITEM_PROPERTY_WORD_STATUS";

        /// <summary>  
        /// META_ITEM_PROPERTY_STATUS 
        /// </summary>
        public const string META_ITEM_PROPERTY_STATUS = "META_ITEM_PROPERTY_STATUS";

        /// <summary>  
        /// META_ITEM_PROPERTY_CATEGORY 
        /// </summary>
        public const string META_ITEM_PROPERTY_CATEGORY = "META_ITEM_PROPERTY_CATEGORY";

        /// <summary>  
        /// MODEL 
        /// </summary>
        public const string MODEL = "MODEL";

        /// <summary>  
        /// MODEL_STATUS 
        /// </summary>
        public const string MODEL_STATUS = "MODEL_STATUS";

        /// <summary>  
        /// MODEL_WORD 
        /// </summary>
        public const string MODEL_WORD = "MODEL_WORD";

        /// <summary>  
        /// MODEL_WORD_STATUS 
        /// </summary>
        public const string MODEL_WORD_STATUS = "MODEL_WORD_STATUS";

        /// <summary>  
        /// MODEL_LAYER 
        /// </summary>
        public const string MODEL_LAYER = "MODEL_LAYER";

        /// <summary>  
        /// MODEL_LAYER_STATUS 
        /// </summary>
        public const string MODEL_LAYER_STATUS = "MODEL_LAYER_STATUS";

        /// <summary>  
        /// PATTERN 
        /// </summary>
        public const string PATTERN = "PATTERN";

        /// <summary>  
        /// PATTERN_STATUS 
        /// </summary>
        public const string PATTERN_STATUS = "PATTERN_STATUS";

        /// <summary>  
        /// PATTERN_WORD 
        /// </summary>
        public const string PATTERN_WORD = "PATTERN_WORD";

        /// <summary>  
        /// PATTERN_WORD_STATUS 
        /// </summary>
        public const string PATTERN_WORD_STATUS = "PATTERN_WORD_STATUS";

        /// <summary>  
        /// PATTERN_FUNCTIONALITY 
        /// </summary>
        public const string PATTERN_FUNCTIONALITY = "PATTERN_FUNCTIONALITY";

        /// <summary>  
        /// PATTERN_USER 
        /// </summary>
        public const string PATTERN_USER = "PATTERN_USER";

        /// <summary>  
        /// RELATED_ITEM 
        /// </summary>
        public const string RELATED_ITEM = "RELATED_ITEM";

        /// <summary>  
        /// RELATED_ITEM_STATUS 
        /// </summary>
        public const string RELATED_ITEM_STATUS = "RELATED_ITEM_STATUS";

        /// <summary>  
        /// RELATED_ITEM_DUMMY_MI 
        /// </summary>
        public const string RELATED_ITEM_DUMMY_MI = "RELATED_ITEM_DUMMY_MI";

        /// <summary>  
        /// RELATED_ITEM_OBJECT 
        /// </summary>
        public const string RELATED_ITEM_OBJECT = "RELATED_ITEM_OBJECT";

        /// <summary>  
        /// RELATED_ITEM_OBJECT_STATUS 
        /// </summary>
        public const string RELATED_ITEM_OBJECT_STATUS = "RELATED_ITEM_OBJECT_STATUS";

        /// <summary>  
        /// RELATED_META_ITEM 
        /// </summary>
        public const string RELATED_META_ITEM = "RELATED_META_ITEM";

        /// <summary>  
        /// RELATED_META_ITEM_STATUS 
        /// </summary>
        public const string RELATED_META_ITEM_STATUS = "RELATED_META_ITEM_STATUS";

        /// <summary>  
        /// SEARCH_RELATION 
        /// </summary>
        public const string SEARCH_RELATION = "SEARCH_RELATION";

        /// <summary>  
        /// SEARCH_RELATION_STATUS 
        /// </summary>
        public const string SEARCH_RELATION_STATUS = "SEARCH_RELATION_STATUS";

        /// <summary>  
        /// SEARCH_WORD 
        /// </summary>
        public const string SEARCH_WORD = "SEARCH_WORD";

        /// <summary>  
        /// SEARCH_WORD_STATUS 
        /// </summary>
        public const string SEARCH_WORD_STATUS = "SEARCH_WORD_STATUS";

        /// <summary>  
        /// SERVICE_IMPORT_DATES 
        /// </summary>
        public const string SERVICE_IMPORT_DATES = "SERVICE_IMPORT_DATES";

        /// <summary>  
        /// SETTING 
        /// </summary>
        public const string SETTING = "SETTING";

        /// <summary>  
        /// SETTING_WORD 
        /// </summary>
        public const string SETTING_WORD = "SETTING_WORD";

        /// <summary>  
        /// SETTING_WORD_STATUS 
        /// </summary>
        public const string SETTING_WORD_STATUS = "SETTING_WORD_STATUS";

        /// <summary>  
        /// SHAPE 
        /// </summary>
        public const string SHAPE = "SHAPE";

        /// <summary>  
        /// USER_SETTING 
        /// </summary>
        public const string USER_SETTING = "USER_SETTING";

        /// <summary>  
        /// VIEW_CONTENT 
        /// </summary>
        public const string VIEW_CONTENT = "VIEW_CONTENT";

        /// <summary>  
        /// VIEW_DIFINITION 
        /// </summary>
        public const string VIEW_DEFINITION = "VIEW_DEFINITION";

        /// <summary>  
        /// VIEW_DIFINITION_STATUS 
        /// </summary>
        public const string VIEW_DEFINITION_STATUS = "VIEW_DEFINITION_STATUS";

        /// <summary>  
        /// VIEW_DIFINITION_WORD 
        /// </summary>
        public const string VIEW_DEFINITION_WORD = "VIEW_DEFINITION_WORD";

        /// <summary>  
        /// VIEW_DIFINITION_WORD_STATUS 
        /// </summary>
        public const string VIEW_DEFINITION_WORD_STATUS = "VIEW_DEFINITION_WORD_STATUS";

        /// <summary>  
        /// VIEW_VISIBILITY 
        /// </summary>
        public const string VIEW_VISIBILITY = "VIEW_VISIBILITY";

        /// <summary>  
        /// WORD 
        /// </summary>
        public const string WORD = "WORD";

        /// <summary>  
        /// WORD_STATUS 
        /// </summary>
        public const string WORD_STATUS = "WORD_STATUS";

        /// <summary>  
        /// WORD_HISTORY 
        /// </summary>
        public const string WORD_HISTORY = "WORD_HISTORY";

        /// <summary>  
        /// WORD_HISTORY_STATUS 
        /// </summary>
        public const string WORD_HISTORY_STATUS = "WORD_HISTORY_STATUS";

        /// <summary>  
        /// WORD_SYNONYM 
        /// </summary>
        public const string WORD_SYNONYM = "WORD_SYNONYM";

        /// <summary>  
        /// WORD_SYNONYM_STATUS 
        /// </summary>
        public const string WORD_SYNONYM_STATUS = "WORD_SYNONYM_STATUS";

        /// <summary>  
        /// WORD_VALUE 
        /// </summary>
        public const string WORD_VALUE = "WORD_VALUE";

        #endregion
    }

    /// <summary>
    /// Represents a staic class that holds constant values
    /// </summary>
    public static class StatusCode
    {
        #region Constant Values

        /// <summary>  
        /// Success 
        /// </summary>
        public const string Success = "200";
        /// <summary>  
        /// Failed 
        /// </summary>
        public const string Failed = "300";
        /// <summary>  
        /// BadRequest 
        /// </summary>
        public const string BadRequest = "400";
        /// <summary>  
        /// NotFound 
        /// </summary>
        public const string NotFound = "404";
        /// <summary>  
        /// Error 
        /// </summary>
        public const string Error = "500";
        /// <summary>  
        /// UnAutorized 
        /// </summary>
        public const string UnAutorized = "401";
        /// <summary>
        /// IsDeleted: the entity status that marks a soft-deleted row in its Status JSON
        /// </summary>
        public const int IsDeleted = (int)TestSyncLibrary.Common.Enums.EntityStatus.Deleted;
        

        #endregion
    }

    /// <summary>
    /// Represents a class having constants values
    /// </summary>
    public static class SystemViewTypes
    {
        /// <summary>
        /// Accross Related View
        /// </summary>
        public const string AccrossRelatedView = "Accross Related View";

        /// <summary>
        /// Related View
        /// </summary>
        public const string RelatedView = "Related View";

        /// <summary>
        /// Tree View
        /// </summary>
        public const string TreeView = "Tree View";

        /// <summary>
        /// Table View
        /// </summary>
        public const string TableView = "Table View";

        /// <summary>
        /// Process
        /// </summary>
        public const string Process = "Process";

        /// <summary>
        /// HierarchicalView
        /// </summary>
        public const string HierarchicalView = "HierarchicalView";

        /// <summary>
        /// GridView
        /// </summary>
        public const string GridView = "GridView";

        /// <summary>
        /// XMLView
        /// </summary>
        public const string XMLView = "XMLView";

        /// <summary>
        /// ApplicationView
        /// </summary>
        public const string ApplicationView = "ApplicationView";

        /// <summary>
        /// InfrastructureView
        /// </summary>
        public const string InfrastructureView = "InfrastructureView";

        /// <summary>
        /// ERView
        /// </summary>
        public const string ERView = "ERView";

        /// <summary>
        /// ERRelatedView
        /// </summary>
        public const string ERRelatedView = "ERRelatedView";

        /// <summary>
        /// InfrastructureRelatedView
        /// </summary>
        public const string InfrastructureRelatedView = "InfrastructureRelatedView";


        /// <summary>
        /// ApplicationRelatedView
        /// </summary>
        public const string ApplicationRelatedView = "ApplicationRelatedView";

        /// <summary>
        /// CustomGridView
        /// </summary>
        public const string CustomGridView = "CustomGridView";

        /// <summary>
        /// CustomDiagramView
        /// </summary>
        public const string CustomDiagramView = "CustomDiagramView";

        /// <summary>
        /// CustomMatrixView
        /// </summary>
        public const string CustomMatrixView = "CustomMatrixView";

        /// <summary>
        /// BPMN view
        /// </summary>
        public const string BPMNView = "BPMNView";

        /// <summary>
        /// MetaItemArchitectureView
        /// </summary>
        public const string MetaItemArchitectureView = "MetaItemArchitectureView";

        /// <summary>
        /// DrawingBPMNView
        /// </summary>
        public const string DrawingBPMNView = "DrawingBPMNView";

        /// <summary>
        /// ContentEditorView
        /// </summary>
        public const string ContentEditorView = "ContentEditorView";

        /// <summary>
        /// DynamicXMLView
        /// </summary>
        public const string DynamicXMLView = "DynamicXMLView";

        /// <summary>
        /// DatabaseView
        /// </summary>
        public const string DatabaseView = "DatabaseView";

        /// <summary>
        /// BPMNSubProcessView
        /// </summary>
        public const string BPMNSubProcessView = "BPMNSubProcessView";

        /// <summary>
        /// EnterpriseMindmap
        /// </summary>
        public const string EnterpriseMindmap = "Enterprise Mindmap";

        /// <summary>
        /// Specific Views
        /// </summary>
        public const string SpecificViews = "Specific View";
    }

    /// <summary>
    /// Represents a class having constant values
    /// </summary>
    public static class SystemItems
    {
        /// <summary>
        /// GEA View Category
        /// </summary>
        public const string ViewCategory_GEA = "GEA";

        /// <summary>
        /// Regular View Category
        /// </summary>
        public const string ViewCategory_Regular = "Regular";

        /// <summary>
        /// Tree View Category
        /// </summary>
        public const string ViewCategory_Tree = "Tree";

        /// <summary>
        /// Table View Category
        /// </summary>
        public const string ViewCategory_Table = "Table";

        /// <summary>
        /// GEA and Regular View Category
        /// </summary>
        public const string ViewCategory_GEAandRegular = "GEA & Regular";

        /// <summary>
        /// View Category
        /// </summary>
        public const string View = "View";
    }
}
