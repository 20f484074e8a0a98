/*
 * Base class for actions that work against one tenant database and a Mongo database, on behalf of
 * an optional user. It turns DTOs into JSON and back with System.Text.Json, and keeps status
 * histories as JSON arrays of StatusDto entries, each stamped with a status code, the local time
 * as text and the user id when one is set. Word helpers find or create Word rows through a
 * WordRepository passed in by the caller. Meta item helpers follow a cloned meta item to its
 * source before reading its word. Dispose closes the tenant connection by casting the context to
 * the DapperExtensions Database type, so the context must be of that type.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.Common
{
    public abstract class AbstractAction : IDisposable
    {
        /// <summary>
        /// Static, so one value is shared by every instance and subclass rather than held per
        /// tenant or per action.
        /// </summary>
        public static string ConnectionString;
        public IGenericDatabase TenantDbContext;
        public MongoDatabase MongoDatabase;

        private string _tenantId;

        /// <summary>
        /// Leaves TenantDbContext and MongoDatabase null, so Dispose then has no connection to
        /// close.
        /// </summary>
        public AbstractAction()
        {
        }

        public AbstractAction(IGenericDatabase tenantDbContext, MongoDatabase mongoDatabase)
        {
            TenantDbContext = tenantDbContext;
            MongoDatabase = mongoDatabase;
        }

        /// <summary>
        /// The user id given here is written into every StatusDto that the status helpers below
        /// create.
        /// </summary>
        public AbstractAction(IGenericDatabase tenantDbContext, MongoDatabase mongoDatabase, int? userId)
        {
            TenantDbContext = tenantDbContext;
            MongoDatabase = mongoDatabase;
            UserId = userId;
        }

        public string TenantId
        {
            get
            {
                return _tenantId;
            }
            set
            {
                _tenantId = value;
            }
        }
        public int? UserId { get; set; }
        public bool IsPermissionOnMetaItemRequired { get; set; }
        /// <summary>
        /// Passing typeof(T) makes the serializer use the declared type T, so when T is a base
        /// type, properties that exist only on the runtime subtype are not written.
        /// </summary>
        public virtual string GetJsonString<T>(T dtoObject)
        {
            return System.Text.Json.JsonSerializer.Serialize(dtoObject, typeof(T));
        }
        public virtual T GetDtoObject<T>(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(json);
        }

        /// <summary>
        /// Accepts either a JSON array or a single JSON object. Null or empty input gives an empty
        /// list. If parsing as a list throws, the text is parsed again as one T and wrapped in a
        /// one-element list, so "[{..},{..}]" gives two items and "{..}" gives one. The literal
        /// null returns null, not an empty list, and an exception from the second parse is not
        /// caught.
        /// </summary>
        public virtual IList<T> GetDtoListObject<T>(string json)
        {
            if (String.IsNullOrEmpty(json))
            {
                return new List<T>();
            }
            IList<T> result = null;
            try
            {
                result = System.Text.Json.JsonSerializer.Deserialize<List<T>>(json);
            }
            catch (Exception ex)
            {
                T nonListObject = System.Text.Json.JsonSerializer.Deserialize<T>(json);
                if (nonListObject != null)
                {
                    result = new List<T> { nonListObject };
                }
            }
            return result;
        }

        public string GetWordStatusJson(WordStatus wordStatus)
        {
            return GetJsonString(new List<StatusDto> { PrepareStatusDto((int)wordStatus, UserId) });
        }

        /// <summary>
        /// The date is DateTime.Now.ToString(), so the stored text depends on the server's local
        /// time zone and current culture format.
        /// </summary>
        private static StatusDto PrepareStatusDto(int statusCode, int? userId)
        {
            if (userId != null)
            {
                return new StatusDto { Status = statusCode, Date = DateTime.Now.ToString(), UserId = userId };
            }
            else
            {
                return new StatusDto { Status = statusCode, Date = DateTime.Now.ToString() };
            }
        }

        /// <summary>
        /// existingStatus must hold a JSON array. An empty or null string makes the parse throw,
        /// and the literal null makes Add throw, so this cannot start a new history. Entries are
        /// always appended, duplicates included.
        /// </summary>
        public string AppendAndGetWordStatusJson(WordStatus wordStatus, string existingStatus)
        {
            List<StatusDto> statusDtos = GetDtoObject<List<StatusDto>>(existingStatus);
            statusDtos.Add(PrepareStatusDto((int)wordStatus, UserId));
            return GetJsonString(statusDtos);
        }

        public string GetEntityStatusJson(EntityStatus entityStatus)
        {
            return GetJsonString(new List<StatusDto> { PrepareStatusDto((int)entityStatus, UserId) });
        }

        /// <summary>
        /// When the history already holds a Deleted entry, the new status is not added; only the
        /// date of the first Deleted entry is refreshed. For example, [A, Deleted] plus any status
        /// gives two entries, with the Deleted date set to now. Without a Deleted entry the new
        /// status is appended as usual.
        /// </summary>
        public string AppendAndGetEntityStatusJson(EntityStatus entityStatus, string existingStatus)
        {
            List<StatusDto> statusDtos = GetDtoObject<List<StatusDto>>(existingStatus);
            if (statusDtos.Any(s => s.Status.Equals((int)EntityStatus.Deleted)))
            {
                statusDtos.Where(s => s.Status.Equals((int)EntityStatus.Deleted)).FirstOrDefault().Date = DateTime.Now.ToString();
            }
            else
            {
                statusDtos.Add(PrepareStatusDto((int)entityStatus, UserId));
            }
            return GetJsonString(statusDtos);
        }

        /// <summary>
        /// Removes only the first Deleted entry, and returns the history re-serialized but
        /// otherwise unchanged when there is none.
        /// </summary>
        public string RemoveAndGetEntityStatusJson(string existingStatus)
        {
            List<StatusDto> statusDtos = GetDtoObject<List<StatusDto>>(existingStatus);
            StatusDto deletedStatus = statusDtos.Where(s => s.Status.Equals((int)EntityStatus.Deleted)).FirstOrDefault();
            if (deletedStatus != null)
            {
                statusDtos.Remove(deletedStatus);
            }
            return GetJsonString(statusDtos);
        }

        /// <summary>
        /// Returns the id of the first word the repository finds for this value and semantic id.
        /// That word's Value is overwritten when String.Compare, case-sensitive and culture-aware,
        /// reports a difference. Otherwise a new word is inserted with ExportId 0 and the current
        /// UI culture name.
        /// </summary>
        public int CreateUpdateWord(string wordValue, int semanticWordId, WordRepository wordRepository)
        {
            int result;
            var existingWords = wordRepository.GetWordByValueAndSemanticId(wordValue, semanticWordId);
            Word existingWord = existingWords.FirstOrDefault();
            if (existingWord != null)
            {
                result = existingWord.Id;
                // The ignoreCase argument false makes a difference only in letter case enough to
                // trigger the update.
                if (String.Compare(wordValue, existingWord.Value, false) != 0)
                {
                    existingWord.Value = wordValue;
                    wordRepository.Update(existingWord);
                }
            }
            else
            {
                Word word = new Word
                {
                    ExportId = 0,
                    Value = wordValue,
                    SemanticWordId = semanticWordId,
                    LanguageCulture = CultureInfo.CurrentUICulture.Name
                };
                wordRepository.Add(word);
                // Reads word.Id after Add, so it relies on Add filling in the generated key.
                // ExportId is then set equal to Id and saved with a second write.
                result = word.ExportId = word.Id;
                wordRepository.Update(word);
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string when metaItemId is zero or negative, or when no MetaItemWord
        /// matches. A MetaItemWord whose word GetById does not return makes the Value access throw.
        /// </summary>
        public string GetMetaItemWordValue(int metaItemId, WordPurpose wordPurpose, MetaItemWordRepository _metaItemWordRepository, WordRepository _wordRepository, MetaItemRepository _metaItemRepository)
        {
            string result = string.Empty;
            if (metaItemId > 0)
            {
                MetaItemWord metaItemWord = GetMetaItemWord(metaItemId, wordPurpose, _metaItemWordRepository, _metaItemRepository);
                if (metaItemWord != null)
                {
                    result = _wordRepository.GetById(metaItemWord.WordId).Value;
                }
            }
            return result;
        }

        /// <summary>
        /// If the meta item has a positive ClonedMetaItemId, its words are read from that source
        /// item instead. Only one level of cloning is followed, and the first word with the given
        /// purpose is returned. The meta item from GetById is used without a null check.
        /// </summary>
        public MetaItemWord GetMetaItemWord(int metaItemId, WordPurpose wordPurpose, MetaItemWordRepository _metaItemWordRepository, MetaItemRepository _metaItemRepository)
        {
            var metaItem = _metaItemRepository.GetById(metaItemId);
            if (metaItem.ClonedMetaItemId != null && metaItem.ClonedMetaItemId > 0)
            {
                metaItemId = metaItem.ClonedMetaItemId.Value;
            }

            return _metaItemWordRepository.GetMetaitemWordByMetaitemId(metaItemId, (int)wordPurpose).FirstOrDefault();
        }

        /// <summary>
        /// Builds a new array of eight value types on each call, so callers may change it.
        /// </summary>
        public int[] GetObjectPropertyValueTypes()
        {
            return new int[] { (int)MetaItemPropertyValueType.Object, (int)MetaItemPropertyValueType.ObjectMultiSelect, (int)MetaItemPropertyValueType.MetaItemObject, (int)MetaItemPropertyValueType.MetaItemObjectMultiSelect, (int)MetaItemPropertyValueType.Many, (int)MetaItemPropertyValueType.Exclusive, (int)MetaItemPropertyValueType.RelationObjectStrong, (int)MetaItemPropertyValueType.RelationObjectWeak };
        }

        /// <summary>
        /// Same array-or-single-object fallback as GetDtoListObject, fixed to ObjectItemDto.
        /// </summary>
        public IList<ObjectItemDto> GetDeserializedObjectItems(string ObjectItems)
        {
            if (String.IsNullOrEmpty(ObjectItems))
            {
                return new List<ObjectItemDto>();
            }
            IList<ObjectItemDto> result = null;
            try
            {
                result = System.Text.Json.JsonSerializer.Deserialize<List<ObjectItemDto>>(ObjectItems);
            }
            catch (Exception ex)
            {
                ObjectItemDto nonListObject = System.Text.Json.JsonSerializer.Deserialize<ObjectItemDto>(ObjectItems);
                if (nonListObject != null)
                {
                    result = new List<ObjectItemDto> { nonListObject };
                }
            }
            return result;
        }

        #region IDisposable Support

        /// <summary>
        /// Setting TenantDbContext to null after closing makes a second Dispose do nothing.
        /// MongoDatabase is not touched. A context of another IGenericDatabase type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public void Dispose()
        {
            if (TenantDbContext != null)
            {
                ((TestSyncLibrary.DapperExtensions.Database)TenantDbContext).Connection.Close();
                TenantDbContext = null;
            }
        }
        #endregion IDisposable Support
    }
}
