/*
 * Carries a user account record with a string Id and a tenant link, plus email, phone, password
 * hash, security stamp, two-factor and lockout fields.
 */
using System;

namespace TestSyncLibrary.Repository.Models
{
    public class AspNetUsers : EntityBase<string>, IEntity<string>
    {
        public string ConnectionString { get; set; }
        public string TenantId { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime LockoutEndDateUtc { get; set; }
        public bool LockoutEnabled { get; set; }
        public int AccessFailedCount { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
    }
}
