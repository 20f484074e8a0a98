/*
 * Plain data types for meta item property requests and their results, with no behaviour beyond
 * setting starting values. The post and put requests share their editable fields through
 * MetaItemPropertyCommonRequest, and only the put request adds the Id of the property to change.
 * Most requests build on AbstractRequest, some typed with MetaItemPropertyDto, and all responses
 * build on AbstractResponse.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;

namespace TestSyncLibrary.Actions.MetaItemPropertyActions
{
	public class MetaItemPropertyRequest : AbstractRequest<MetaItemPropertyDto>
	{
		public int Id { get; set; }

		/// <summary>
		/// A public field rather than a property, and the only request member that starts
		/// non-default: a new request has it true unless the caller sets it to false.
		/// </summary>
		public bool CheckInUse = true;
	}
	public class MetaItemPropertyDeleteRequest : AbstractRequest<MetaItemPropertyDto>
	{
		public int Id { get; set; }
		public bool IgnoreColumnCheck { get; set; }
	}
	public class MetaItemPropertyTypesRequest : AbstractRequest
	{
		public string Culture { get; set; }
	}
	public class MetaItemPropertyListRequest : AbstractRequest<MetaItemPropertyDto>
	{
		public int Id { get; set; }
		public bool IgnoreIsInUseCheck { get; set; }
		public bool IncludeCategoryName { get; set; }
	}

	public class MetaItemPropertyByNameRequest : AbstractRequest
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}

	/// <summary>
	/// There is no Id here, unlike the put request, so a post request cannot name an existing
	/// property.
	/// </summary>
	public class MetaItemPropertyPostRequest : MetaItemPropertyCommonRequest
	{
		public bool PostProcessing { get; set; }
	}

	public class MetaItemPropertyPutRequest : MetaItemPropertyCommonRequest
	{
		public int Id { get; set; }
		public bool PostProcessing { get; set; }
		public bool AfterEdit { get; set; }
	}

	public class MetaItemPropertyCommonRequest : AbstractRequest
	{
		public string Name { get; set; }
		public string ShortName { get; set; }
		public string Description { get; set; }
		public string DisplayName { get; set; }
		public int? ValueMetaItemId { get; set; }
		public string ValueType { get; set; }
		public MetaItemPropertyValueType PropertyValueType { get; set; }
		public int MetaItemId { get; set; }
		public bool IsMandatory { get; set; }
		public string DefaultWordValue { get; set; }
		public string DefaultObjectItemIds { get; set; }
		public int? CategoryId { get; set; }
	}

	public class MetaItemPropertyInUseRequest : AbstractRequest
	{
		public int Id { get; set; }
	}
	public class MetaItemPropertyInUseDeleteRequest : AbstractRequest<MetaItemPropertyDto>
	{
		public int Id { get; set; }

	}
	public class MetaItemPropertySequencePostRequest : AbstractRequest
	{
		/// <summary>
		/// List keeps the ids in the order the caller adds them.
		/// </summary>
		public List<int> PropertyIds { get; set; }
		public int MetaItemId { get; set; }
	}
	public class MetaItemPropertyCategorySequencePostRequest : AbstractRequest
	{
		public List<int> CategoryIds { get; set; }
		public int MetaItemId { get; set; }
		public int ItemId { get; set; }
	}

	public class MetaItemPropertyResponse : AbstractResponse
	{
		public MetaItemPropertyDto MetaItemProperty { get; set; }

		/// <summary>
		/// Starts with an empty MetaItemPropertyDto, so MetaItemProperty is not null on a new
		/// response unless a caller assigns null.
		/// </summary>
		public MetaItemPropertyResponse()
		{
			MetaItemProperty = new MetaItemPropertyDto();
		}
	}
	public class MetaItemPropertyCRUDResponse : AbstractResponse
	{
		public int Id { get; set; }
		public string PreviousValue { get; set; }
	}

	public class MetaItemPropertiesResponse : AbstractResponse
	{
		public IList<MetaItemPropertyDto> MetaItemProperties { get; set; }

		/// <summary>
		/// Starts with an empty list, so callers can add or enumerate results without a null check.
		/// </summary>
		public MetaItemPropertiesResponse()
		{
			MetaItemProperties = new List<MetaItemPropertyDto>();
		}
	}

	public class ItemPropertiesInUseResponse : AbstractResponse
	{
		/// <summary>
		/// This list has no initializer, so it is null on a new response until it is set.
		/// </summary>
		public List<ItemObjectColumn> Columns { get; set; }
		public string Data { get; set; }
	}

	public class MetaItemPropertyTypesResponse : AbstractResponse
	{
		/// <summary>
		/// This list has no initializer either and stays null until it is assigned.
		/// </summary>
		public List<MetaItemPropertyTypeDto> MetaItemPropertyTypes { get; set; }
	}
	public class ItemObjectColumn
	{
		public string Name { get; set; }
		public bool isKey { get; set; }
	}

}
