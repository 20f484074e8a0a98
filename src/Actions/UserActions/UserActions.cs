using System.Collections.Generic;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.DapperExtensions.Interfaces;


namespace TestSyncLibrary.Actions.UserActions
{
    /// <summary>
    /// Represents a request to get a BlitzMegaMenu system user.
    /// </summary>
    public class UserRequest : AbstractRequest<UserResponse>
    {
        /// <summary>
        /// Gets or sets the unique identifier for a user.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of a user.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Represents a request to get a BlitzMegaMenu system user.
    /// </summary>
    public class UserListRequest : AbstractRequest<UserListResponse>
    {
        /// <summary>
        /// An explicit parameterless constructor; the request has no filter fields of its own.
        /// </summary>
        public UserListRequest() { }
    }

    /// <summary>
    /// Represents a request to get a BlitzMegaMenu system user.
    /// </summary>
    public class AllUserDetailsRequest : AbstractRequest
    {

    }

    /// <summary>
    /// Carries no fields of its own; whatever it inherits from AbstractRequest is what it holds.
    /// </summary>
    public class AllUserListRequest : AbstractRequest
    {

    }

    /// <summary>
    /// Represents a request to get a BlitzMegaMenu system user.
    /// </summary>
    public class UserRolesRequest : AbstractRequest<UserRolesResponse>
    {
        /// <summary>
        /// Gets or sets the unique identifier for a user.
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// Represents a request to get permissions for a user.
    /// </summary>
    public class UserPermissionsRequest : AbstractRequest<UserPermissionsResponse>
    {
        /// <summary>
        /// Gets or sets the unique identifier for the user.
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// Carries no fields of its own; whatever it inherits from AbstractRequest is what it holds.
    /// </summary>
    public class RolesTasksRequest : AbstractRequest
    {
    }

    /// <summary>
    /// Carries the user name used to create a user.
    /// </summary>
    public class UserPostRequest : AbstractRequest
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Pairs a role with a user by their ids.
    /// </summary>
    public class UserRoleSelectedPostRequest : AbstractRequest
    {
        public int RoleId { get; set; }
        public int UserId { get; set; }
    }
    /// <summary>
    /// Represents a request to return the list of SystemMetaItems based on user of given type.
    /// </summary>
    public class SystemMetaItemByUserRequest : AbstractRequest
    {
        /// <summary>
        /// The Id of user for retrieving the list of SystemMetaItems.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Gets or sets the SystemMetaItem type.
        /// </summary>
        public string MetaItemType { get; set; }
    }

    /// <summary>
    /// The user is identified by OldName and given NewName; the class carries no id.
    /// </summary>
    public class UserPutRequest : AbstractRequest
    {
        public string OldName { get; set; }
        public string NewName { get; set; }
    }

    /// <summary>
    /// Represents a response for the user request.
    /// </summary>
    public class UserResponse : AbstractResponse
    {
        /// <summary>
        /// Gets or sets the user for response.
        /// </summary>
        public ItemDto User { get; set; }
    }

    /// <summary>
    /// Holds the users returned for a user list request.
    /// </summary>
    public class UserListResponse : AbstractResponse
    {
        public List<ItemDto> Users { get; set; }
    }

    /// <summary>
    /// Pairs column definitions with the row data, which is held as a single string.
    /// </summary>
    public class AllUserDetailsResponse : AbstractResponse
    {
        /// <summary>
        /// Gets or Sets the ViewColumns
        /// </summary>
        public List<ViewColumn> Columns { get; set; }

        public string Data { get; set; }
    }

    /// <summary>
    /// Holds the roles returned for a user.
    /// </summary>
    public class UserRolesResponse : AbstractResponse
    {
        public IList<BaseItemDto> Roles { get; set; }
    }

    public class UserPermissionsResponse : AbstractResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether the user has permission to manage users.
        /// </summary>
        public bool ManageUsers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user has permission to manage tenants.
        /// </summary>
        public bool ManageTenants { get; set; }
    }

    /// <summary>
    /// Holds roles as BaseItemDto entries, the same shape used for a user's roles.
    /// </summary>
    public class RolesTasksResponse : AbstractResponse
    {
        public IList<BaseItemDto> Roles { get; set; }
    }

    public class UserCRUDResponse : AbstractResponse
    {
        /// <summary>
        /// Gets or Set the user id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Carries the affected user alongside its id.
        /// </summary>
        public ItemDto User { get; set; }
    }

    /// <summary>
    /// Represents the response for SystemMetaItems of user.
    /// </summary>
    public class SystemMetaItemByUserResponse : AbstractResponse
    {
        /// <summary>
        /// Gets or sets the Enterprises list.
        /// </summary>
        public IList<MetaItemEnterpriseDto> Enterprises { get; set; }
    }
}
