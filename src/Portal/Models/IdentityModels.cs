using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Models;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
namespace Portal.Models
{
    // You can add profile data for the user by adding more properties to your User class, please visit http://go.microsoft.com/fwlink/?LinkID=317594 to learn more.
    public class User : IdentityUser
    {
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<User> manager)
        {
            // Note the authenticationType must match the one defined in CookieAuthenticationOptions.AuthenticationType
            var userIdentity = await manager.CreateIdentityAsync(this, DefaultAuthenticationTypes.ApplicationCookie);
            // Add custom user claims here
            userIdentity.AddClaim(new Claim("UserName",this.UserName));
            userIdentity.AddClaim(new Claim("Email", this.Email));
            userIdentity.AddClaim(new Claim("FirstName", this.FirstName));
            userIdentity.AddClaim(new Claim("LastName", this.LastName));
            string[] groups;
            using (var db = new ApplicationDbContext())
                groups = db.UserPermissions.Where(c => c.UserId == this.Id).Select(x=>x.Permission.GroupName).Distinct().ToArray();
            var all = string.Join(",",groups.ToArray());
            userIdentity.AddClaim(new Claim("GroupNames", all));
            if (!String.IsNullOrEmpty(this.ProfilePicture)) {
                userIdentity.AddClaim(new Claim("profilePicture", this.ProfilePicture));
            }
            return userIdentity;
        }
       public User()
        {
            this.Roles = new HashSet<UserRole>();
            this.Permissions = new List<UserPermission>();
            this.Logins = new List<IdentityUserLogin>();
            this.Claims = new List<IdentityUserClaim>();
        }
        /// <summary>
        /// The First Name of the User
        /// </summary>
        [Required]
        [Display(Description = "Enter user's First Name")]
        public string FirstName { get; set; }
        /// <summary>
        /// The Last Name of the User
        /// </summary>
        [Required]
        public string LastName { get; set; }
        /// <summary>
        /// The User Name Of the User.
        /// </summary>
        [Required]
        public override string UserName { get; set; }
        /// <summary>
        /// The Password of the User
        /// </summary>
        [Required]
        public override string PasswordHash { get; set; }
        /// <summary>
        /// Email of The User.
        /// </summary>
        [Required]
        [EmailAddress]
        public override string Email { get; set; }
        /// <summary>
        /// Is the User Active to access the System.
        /// </summary>
        [Display(Name = "Is Active User ?", Description = "This is enables or disables user to use the system .")]
        [Required]
        public bool IsActive { get; set; }
        /// <summary>
        /// The Path to the Profile PIcture of The User.
        /// </summary>
        public string ProfilePicture { get; set; }
        /// <summary>
        /// Which roles the user has..
        /// </summary>
        public virtual ICollection<UserRole> Roles { get; set; }
        /// <summary>
        /// The Permissions of the User
        /// </summary>
        public virtual ICollection<UserPermission> Permissions { get; set; }
        /// <summary>
        /// Which Logins theis user has...
        /// </summary>
        public virtual ICollection<IdentityUserLogin> Logins { get; private set; }
        /// <summary>
        /// Which Claims The User has....
        /// </summary>
        public virtual ICollection<IdentityUserClaim> Claims { get; set; }
    }
}
