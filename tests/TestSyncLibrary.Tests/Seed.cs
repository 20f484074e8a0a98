using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds what no action creates (enterprise frame, meta item types, meta items and their words)
    /// through the project's own repositories. Job tests add their own parts to this partial class.
    /// </summary>
    public static partial class Seed
    {
        public const string Live = "[{\"Status\":1,\"Date\":\"2024-01-01\",\"UserId\":1}]";
        public const string Deleted = "[{\"Status\":4,\"Date\":\"2024-01-02\",\"UserId\":1}]";

        public static int Word(IGenericDatabase db, string value)
        {
            var word = new WordRepository(db).Add(new Word { Value = value, LanguageCulture = "en-US" });
            word.ExportId = word.Id;
            new WordRepository(db).Update(word);
            return word.Id;
        }

        /// <summary>An enterprise with its name, hosting one perspective; returns the EnterprisePerspective id.</summary>
        public static int EnterprisePerspective(IGenericDatabase db, string enterpriseName, string perspectiveName, out int enterpriseId)
        {
            enterpriseId = new EnterpriseRepository(db).Add(new Enterprise { Status = Live, Style = "{}" }).Id;
            new EnterpriseWordRepository(db).Add(new EnterpriseWord { EnterpriseId = enterpriseId, WordId = Word(db, enterpriseName), WordPurpose = (int)WordPurpose.Name, Status = Live });
            int perspectiveId = new PerspectiveRepository(db).Add(new Perspective { SelfEnterpriseId = enterpriseId, Status = Live, Style = "{}" }).Id;
            new PerspectiveWordRepository(db).Add(new PerspectiveWord { PerspectiveId = perspectiveId, WordId = Word(db, perspectiveName), WordPurpose = (int)WordPurpose.Name, Status = Live });
            return new EnterprisePerspectiveRepository(db).Add(new EnterprisePerspective { HostEnterpriseId = enterpriseId, PerspectiveId = perspectiveId, Status = Live }).Id;
        }

        public static int MetaItemType(IGenericDatabase db, string typeName)
        {
            return new MetaItemTypeRepository(db).Add(new MetaItemType { TypeName = typeName, AllowInstance = true, WordId = Word(db, typeName) }).Id;
        }

        /// <summary>A live meta item with its name word, linked to the enterprise perspective.</summary>
        public static int MetaItem(IGenericDatabase db, string name, int typeId, int enterprisePerspectiveId, int parentId = 0)
        {
            int id = new MetaItemRepository(db).Add(new MetaItem { Type = typeId, ParentId = parentId, Status = Live, Style = "{}" }).Id;
            new MetaItemWordRepository(db).Add(new MetaItemWord { MetaItemId = id, WordId = Word(db, name), WordPurpose = (int)WordPurpose.Name, Status = Live });
            new MetaItemEnterprisePerspectiveRepository(db).Add(new MetaItemEnterprisePerspective { MetaItemId = id, EnterprisePerspectiveId = enterprisePerspectiveId, Status = Live });
            return id;
        }
    }
}
