/*
 * Sets up the data-access objects the export action relies on and builds credentials from an
 * application item's properties. InitializeRepositories creates every item and meta-item action on
 * the shared TenantDbContext and MongoDatabase, and every repository on TenantDbContext alone.
 * GetAuthenticationDetails finds properties by name, ignoring case, and assembles an
 * AuthenticationInfo from them. Its failures are written to Logger and to exportLogFile instead of
 * being thrown, so callers receive null.
 */
using System;
using System.Linq;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Actions.Common;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        ///     To initialize repositories
        /// </summary>
        private bool InitializeRepositories()
        {
            // Without a tenant context nothing is assigned and the method returns false, so the
            // fields keep whatever values they had before; callers need to check the result before
            // using them.
            if (TenantDbContext != null)
            {
                itemAction = new ItemAction(TenantDbContext, MongoDatabase);
                itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
                itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
                itemServiceRelationAction = new ItemServiceRelationAction(TenantDbContext, MongoDatabase);
                itemRelationPropertyAction = new ItemRelationPropertyAction(TenantDbContext, MongoDatabase);
                _itemRepository = new ItemRepository(TenantDbContext);
                _metaItemRepository = new MetaItemRepository(TenantDbContext);
                _appExportLogRepository = new AppExportLogRepository(TenantDbContext);
                _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
                _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
                _metaItemTypeRepository = new MetaItemTypeRepository(TenantDbContext);
                _itemPropertyWordRepository = new ItemPropertyWordRepository(TenantDbContext);
                _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
                _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
                _exportLogFilesRepository = new ExportLogFilesRepository(TenantDbContext);
                _exportLogRepository = new ExportLogRepository(TenantDbContext);
                _metaItemPropertyWordRepository = new MetaItemPropertyWordRepository(TenantDbContext);
                _propertyCategorySequenceRepository = new PropertyCategorySequenceRepository(TenantDbContext);
                _viewRepository = new ViewRepository(TenantDbContext);
                _wordRepository = new WordRepository(TenantDbContext);
                metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
                metaItemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
                return true;
            }
            return false;
        }

        private AuthenticationInfo GetAuthenticationDetails(ItemDto applicationItem)
        {
            AuthenticationInfo authenticationInfo = null;
            try
            {
                // The property list is built once here and searched several times below; if
                // ItemProperties is null, ToList throws and the outer catch turns that into a null
                // result.
                var appProperties = applicationItem.ItemProperties.ToList();

                // With no properties, or (see below) no user name, no AuthenticationInfo is
                // created and the method returns null.
                if (appProperties.Count > 0)
                {
                    string? userName = string.Empty;
                    // Names are lowercased before comparison, so "UserName" and "USERNAME" both
                    // match; if several properties share a name, the first one in the list wins.
                    ItemPropertyDto? property = appProperties.Where(p => p.Name.ToLower().Equals("username")).FirstOrDefault();
                    if (property != null)
                    {
                        userName = property.PropertyValueWord;
                    }
                    // A missing or empty user name skips every other lookup, since credentials
                    // without a user are not built.
                    if (!string.IsNullOrEmpty(userName))
                    {
                        string? password = string.Empty;
                        ItemPropertyDto? servicePasswordProp = appProperties.Where(p => p.Name.ToLower().Equals("servicepassword")).FirstOrDefault();
                        try
                        {
                            if (servicePasswordProp != null)
                            {
                                // The stored value is first treated as encrypted; the second
                                // argument is passed as true to Decrypt.
                                password = CryptorEngine.Decrypt(servicePasswordProp.PropertyValueWord, true);
                            }
                        }
                        catch (Exception)
                        {
                            // This runs only when Decrypt threw, which requires
                            // servicePasswordProp to be non-null, so the stored text is used
                            // unchanged as the password.
                            password = servicePasswordProp.PropertyValueWord;
                        }
                        // Domain stays an empty string when the item has no domain property.
                        string? domain = string.Empty;
                        ItemPropertyDto? domainProperty = appProperties.Where(p => p.Name.ToLower().Equals("domain")).FirstOrDefault();
                        if (domainProperty != null)
                        {
                            domain = domainProperty.PropertyValueWord;
                        }

                        bool isApplicationKeyProperty = false;

                        ItemPropertyDto? applicationProperty = appProperties.Where(p => p.Name.ToLower().Equals("useapplicationkey")).FirstOrDefault();

                        if (applicationProperty != null)
                        {
                            string useApplicationKey = applicationProperty.PropertyValueWord;
                            // Only "ja", "yes" or "true", in any letter case, turn the flag on;
                            // for example "Yes" gives true, while "1" or "on" give false.
                            isApplicationKeyProperty = useApplicationKey.ToLower() == "ja" || useApplicationKey.ToLower() == "yes"
                                ||
                                useApplicationKey.ToLower() == "true";
                        }
                        // The object is assigned only at this final step, so any exception raised
                        // above leaves authenticationInfo null.
                        authenticationInfo = new AuthenticationInfo
                        {
                            UserName = userName,
                            Password = password,
                            Domain = domain,
                            UseApplication = isApplicationKeyProperty
                        };
                    }
                }
            }
            catch (Exception exe)
            {
                // The exception goes to both the general logger and the export log file, and the
                // method then returns null instead of passing the error on.
                Logger.Error(exe);
                WriteToLogFile(exportLogFile, exe.Message);
            }
            return authenticationInfo;
        }
    }
}
