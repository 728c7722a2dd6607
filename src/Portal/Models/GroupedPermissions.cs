using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Portal.Models
{
    /// <summary>
    /// The UserPermission, which ties a Permission to a particular User.
    /// </summary>
    public class UserPermission:IdentityUserRole
    {
        /// <summary>
        /// The ID of the User.
        /// </summary>
        [Required]
        public override string UserId { get; set; }
        /// <summary>
        /// The ID of the Permission.
        /// </summary>
        [Required]
        public string PermissionId { get; set; }
        /// <summary>
        /// The ID of the Parent Role.
        /// </summary>
        public int ParentRoleId { get; set; }
        /// <summary>
        /// Navigation Property to the User this permission belongs to.
        /// </summary>
        public virtual User User { get; set; }
        /// <summary>
        /// Navigation Property to the Permission which is associated with the User.
        /// </summary>
        public virtual Permission Permission { get; set; }
        /// <summary>
        /// Navigation Property to the Role which the User belongs to....
        /// </summary>
        [ForeignKey("ParentRoleId")]
        public virtual Role Role { get; set; }
    }
}
