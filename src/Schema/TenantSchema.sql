-- Tenant database of TestSyncLibrary (T-SQL, SQL Server). One table per entity class: the table
-- is named after the class, each mapped property is a column of the same name, and Id is the key
-- (an identity). Text comparisons rely on the server's default case-insensitive collation.
-- Status columns hold a JSON array such as [{"Status":1,"Date":"...","UserId":5}]; status 4 marks
-- a deleted row.

CREATE TABLE ApplicationExportLog (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemIdChild INT,
    ItemIdParent INT NOT NULL,
    RelationId INT,
    ResponseData NVARCHAR(MAX),
    ItemIdService INT,
    MetaitemPropertyId INT,
    ResponseData2 NVARCHAR(MAX),
    MadeFromImport INT,
    Status NVARCHAR(MAX),
    PropertyJSON NVARCHAR(MAX),
    ApplicationId INT
);

CREATE TABLE BusinessQuestion (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Style NVARCHAR(MAX),
    Status NVARCHAR(MAX)
);

CREATE TABLE BusinessQuestionWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BusinessQuestionId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE ComponentList (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    Path NVARCHAR(MAX)
);

CREATE TABLE CultureData (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WordId INT NOT NULL,
    Label NVARCHAR(MAX),
    Culture NVARCHAR(MAX)
);

CREATE TABLE Diagram (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(MAX),
    DiagramJson NVARCHAR(MAX),
    ViewId INT NOT NULL,
    StartPointItemId INT NOT NULL
);

CREATE TABLE DiagramTemplate (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    Name NVARCHAR(MAX),
    DiagramJson NVARCHAR(MAX),
    TypeId INT NOT NULL
);

CREATE TABLE DiagramVersion (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DiagramId INT NOT NULL,
    VersionNumber INT NOT NULL,
    VersionJson NVARCHAR(MAX)
);

CREATE TABLE Employees (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    First_Name NVARCHAR(MAX),
    Last_Name NVARCHAR(MAX),
    Email NVARCHAR(MAX)
);

CREATE TABLE Enterprise (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Status NVARCHAR(MAX),
    Style NVARCHAR(MAX)
);

CREATE TABLE EnterpriseBusinessQuestion (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EnterpriseId INT NOT NULL,
    BusinessQuestionId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE EnterprisePerspective (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PerspectiveId INT,
    HostEnterpriseId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE EnterpriseWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EnterpriseId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE ExportLog (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ExportLogFileId INT NOT NULL,
    ItemId INT NOT NULL,
    ParentItemId INT,
    ServiceItemId INT,
    ServiceItemUniqueName NVARCHAR(MAX),
    Response NVARCHAR(MAX)
);

CREATE TABLE ExportLogFiles (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FileName NVARCHAR(MAX),
    ItemName NVARCHAR(MAX),
    ExportItemId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE GeaObjectProperty (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ObjectId INT NOT NULL,
    ObjectSemanticWordId INT NOT NULL,
    Sequence INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE GeaObjectPropertyWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GeaObjectPropertyId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE ICView (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CategoryId INT NOT NULL,
    TypeId INT NOT NULL,
    StartPointMetaItemId INT,
    ViewJSON NVARCHAR(MAX),
    Status NVARCHAR(MAX),
    EnterpriseId INT NOT NULL,
    IsAutoCreated BIT NOT NULL
);

CREATE TABLE Image (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(MAX),
    URL NVARCHAR(MAX),
    Status NVARCHAR(MAX)
);

CREATE TABLE ImportLog (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FIleName NVARCHAR(MAX),
    ItemName NVARCHAR(MAX),
    EntityName NVARCHAR(MAX),
    NewId INT NOT NULL,
    Comments NVARCHAR(MAX),
    IsExisting BIT NOT NULL,
    Status NVARCHAR(MAX),
    CSVRowNo INT NOT NULL,
    CSVHeaderName NVARCHAR(MAX)
);

CREATE TABLE ImportMappings (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(MAX),
    ViewId INT NOT NULL,
    ImportMappingJSON NVARCHAR(MAX),
    Status NVARCHAR(MAX),
    SpColumnMapping BIT NOT NULL
);

CREATE TABLE Item (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ParentId INT,
    MetaItemId INT NOT NULL,
    Status NVARCHAR(MAX),
    Style NVARCHAR(MAX),
    Name NVARCHAR(MAX),
    ValidatedName NVARCHAR(MAX),
    ItemJSON NVARCHAR(MAX),
    Sequence INT,
    IsHistoric BIT NOT NULL
);

CREATE TABLE ItemMetaitemRelation (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    MetaitemId INT,
    MetaitemPropertyId INT,
    IsExportId BIT NOT NULL,
    DependentId INT,
    DependentPath NVARCHAR(MAX),
    UseParentConfiguration BIT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE ItemMetaitemRelationProperty (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Sequence INT NOT NULL,
    ValueMetaItemId INT,
    ValueType INT NOT NULL,
    ItemMetaitemRelationId INT NOT NULL,
    IsMandatory BIT NOT NULL,
    Status NVARCHAR(MAX),
    CategoryId INT
);

CREATE TABLE ItemMetaitemRelationPropWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemMetaitemRelationPropertyId INT NOT NULL,
    WordId INT,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX),
    ObjectItemId NVARCHAR(MAX)
);

CREATE TABLE ItemMetaitemRelPropValue (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemMetaitemRelationPropertyId INT NOT NULL,
    ItemId INT NOT NULL,
    MetaitemId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE ItemProperty (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    MetaItemPropertyId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE ItemPropertyWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemPropertyId INT NOT NULL,
    WordId INT,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX),
    ObjectItemId NVARCHAR(MAX)
);

CREATE TABLE ItemRelation (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FromItemId INT NOT NULL,
    ToItemId INT NOT NULL,
    IsPrimary BIT NOT NULL,
    Status NVARCHAR(MAX),
    MetaItemRelationId INT NOT NULL
);

CREATE TABLE ItemRelationProperty (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemRelationId INT NOT NULL,
    MetaItemRelationPropertyId INT,
    ItemMetaItemRelationPropertyId INT,
    Status NVARCHAR(MAX)
);

CREATE TABLE ItemRelationPropertyWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemRelationPropertyId INT NOT NULL,
    WordId INT,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX),
    ObjectItemId NVARCHAR(MAX)
);

CREATE TABLE ItemServiceRelation (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    ServiceId INT NOT NULL,
    ParentItemServiceId INT,
    Status NVARCHAR(MAX),
    IsExported BIT NOT NULL,
    IsExportDeleted BIT NOT NULL,
    MetaItemPropertyId INT,
    RelatedItemId INT,
    PropertyJSON NVARCHAR(MAX),
    IsInheritedColumn BIT NOT NULL
);

CREATE TABLE ItemVersion (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    VersionNumber INT NOT NULL,
    ItemWordId INT NOT NULL
);

CREATE TABLE ItemWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE LingualWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(MAX),
    Value NVARCHAR(MAX),
    Culture NVARCHAR(MAX)
);

CREATE TABLE MetaItem (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ParentId INT NOT NULL,
    Type INT NOT NULL,
    ClonedMetaItemId INT,
    Style NVARCHAR(MAX),
    Status NVARCHAR(MAX),
    SortType INT NULL
);

CREATE TABLE MetaItemEnterprisePerspective (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MetaItemId INT NOT NULL,
    EnterprisePerspectiveId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE MetaItemProperty (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Sequence INT NOT NULL,
    ValueMetaItemId INT,
    ValueType INT NOT NULL,
    MetaItemId INT NOT NULL,
    IsMandatory BIT NOT NULL,
    Status NVARCHAR(MAX),
    CategoryId INT
);

CREATE TABLE MetaItemPropertyWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MetaItemPropertyId INT NOT NULL,
    WordId INT,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX),
    ObjectItemId NVARCHAR(MAX)
);

CREATE TABLE MetaItemRelation (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FromMetaItemId INT NOT NULL,
    ToMetaItemId INT NOT NULL,
    IsPrimary BIT NOT NULL,
    Status NVARCHAR(MAX),
    IsSynchronizationRelation BIT NOT NULL
);

CREATE TABLE MetaItemRelationProperty (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Sequence INT NOT NULL,
    ValueMetaItemId INT,
    ValueType INT NOT NULL,
    MetaItemRelationId INT NOT NULL,
    IsMandatory BIT NOT NULL,
    Status NVARCHAR(MAX),
    CategoryId INT
);

CREATE TABLE MetaItemRelationPropertyWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MetaItemRelationPropertyId INT NOT NULL,
    WordId INT,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX),
    ObjectItemId NVARCHAR(MAX)
);

CREATE TABLE MetaItemType (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TypeName NVARCHAR(MAX),
    IsRecursive BIT NOT NULL,
    AllowInstance BIT NOT NULL,
    WordId INT NOT NULL
);

CREATE TABLE MetaItemWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MetaItemId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE Migration (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerName NVARCHAR(MAX),
    DataSourceType NVARCHAR(MAX),
    SourceConnectionString NVARCHAR(MAX),
    DestinationConnectionString NVARCHAR(MAX)
);

CREATE TABLE MigrationDetails (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    OldEntity NVARCHAR(MAX),
    OldId INT NOT NULL,
    OldStatus NVARCHAR(MAX),
    NewEntity NVARCHAR(MAX),
    NewId INT NOT NULL,
    NewStatus NVARCHAR(MAX)
);

CREATE TABLE PermissionItem (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    EmployeeItemId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE PermissionMetaItem (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    MetaItemId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE Perspective (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SelfEnterpriseId INT,
    Style NVARCHAR(MAX),
    Status NVARCHAR(MAX)
);

CREATE TABLE PerspectiveBusinessQuestion (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PerspectiveId INT NOT NULL,
    BusinessQuestionId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE PerspectiveGuidingStatement (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PerspectiveId INT NOT NULL,
    GuidingStatementId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE PerspectiveRelationWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PerspectiveRelationId INT NOT NULL,
    Type INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE PerspectiveWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PerspectiveId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE PropertyCategorySequence (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MetaItemId INT NOT NULL,
    ItemId INT,
    CategoryId INT NOT NULL,
    Sequence INT NOT NULL
);

CREATE TABLE RelaventRelation (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FromPerspectiveId INT NOT NULL,
    ToPerspectiveId INT NOT NULL,
    Style NVARCHAR(MAX),
    Status NVARCHAR(MAX)
);

CREATE TABLE SensePropertyWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SensePropertyId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE Shape (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Geometry NVARCHAR(MAX),
    Properties NVARCHAR(MAX),
    ParentId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE ShapeWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ShapeId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE UserPreference (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserId INT NOT NULL,
    PreferenceJson NVARCHAR(MAX)
);

CREATE TABLE UserRoleCategoryPermission (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemId INT NOT NULL,
    CategoryId INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE ViewWord (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ViewId INT NOT NULL,
    WordId INT NOT NULL,
    WordPurpose INT NOT NULL,
    Status NVARCHAR(MAX)
);

CREATE TABLE Word (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Value NVARCHAR(MAX),
    SemanticWordId INT,
    ExportId INT NOT NULL,
    LanguageCulture NVARCHAR(MAX)
);

-- The semantic words of the enterprise-architecture objects, at the ids that
-- Common/Enums/GeaObjectSemanticWord gives them (the value is the enum member's name).
SET IDENTITY_INSERT Word ON;
INSERT INTO Word (Id, Value, ExportId) VALUES
    (2, 'Enterprise', 0),
    (3, 'Perspective', 0),
    (1463, 'SenseMetaItem', 0),
    (1464, 'RelaventRelation', 0),
    (1465, 'BusinessQuestion', 0),
    (1466, 'GuidingStatement', 0);
SET IDENTITY_INSERT Word OFF;
