-- Tenant-management database of TestSyncLibrary (T-SQL, SQL Server): users, tenants and orders,
-- reached through the TenantMgmtConnection connection string. String keys are assigned by the
-- caller; ObjectTenant.Id is an identity.

CREATE TABLE AspNetOrder (
    Id NVARCHAR(128) NOT NULL PRIMARY KEY,
    TenantId NVARCHAR(MAX),
    OrderNumber NVARCHAR(MAX),
    OrderDate NVARCHAR(MAX),
    DatabaseVersion NVARCHAR(MAX),
    CustomerEmail NVARCHAR(MAX),
    CustomerName NVARCHAR(MAX),
    CompanyName NVARCHAR(MAX),
    ProductTitle NVARCHAR(MAX),
    InfoJson NVARCHAR(MAX),
    Status INT NOT NULL,
    StatusText NVARCHAR(MAX)
);

CREATE TABLE AspNetTenant (
    Id NVARCHAR(128) NOT NULL PRIMARY KEY,
    TenantName NVARCHAR(MAX),
    ConnectionString NVARCHAR(MAX),
    MongoConnectionString NVARCHAR(MAX),
    MongoUserName NVARCHAR(MAX),
    MongoPassword NVARCHAR(MAX),
    SettingsJson NVARCHAR(MAX)
);

CREATE TABLE AspNetUsers (
    Id NVARCHAR(128) NOT NULL PRIMARY KEY,
    ConnectionString NVARCHAR(MAX),
    TenantId NVARCHAR(MAX),
    Email NVARCHAR(MAX),
    EmailConfirmed BIT NOT NULL,
    PasswordHash NVARCHAR(MAX),
    SecurityStamp NVARCHAR(MAX),
    PhoneNumber NVARCHAR(MAX),
    PhoneNumberConfirmed BIT NOT NULL,
    TwoFactorEnabled BIT NOT NULL,
    LockoutEndDateUtc DATETIME NOT NULL,
    LockoutEnabled BIT NOT NULL,
    AccessFailedCount INT NOT NULL,
    UserName NVARCHAR(MAX),
    Name NVARCHAR(MAX)
);

CREATE TABLE ObjectTenant (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(MAX),
    ConnectionString NVARCHAR(MAX),
    TenantId NVARCHAR(MAX),
    SharePointUrl NVARCHAR(MAX)
);
