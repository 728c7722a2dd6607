/*
 * Carries an admin user form between MVC views and ASP.NET Identity, turning posted fields into a
 * User entity and filling the fields back from a stored user for editing. Creating an instance
 * opens its own database contexts through the UserManager and two unit-of-work fields, and loads
 * every role into Roles. FindUser is called to prepare an edit form, while GetNewUser and GetUser
 * build the entity to save from the posted values.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Portal.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CompareAttribute = System.ComponentModel.DataAnnotations.CompareAttribute;
namespace Portal.Areas.Auth.ViewModels
{
	public class NewUserViewModel
	{
        /// <summary>
        /// Builds a User for creation with a fresh GUID string as Id, ignoring the Id property; the
        /// form's Password value is placed in PasswordHash as it stands.
        /// </summary>
        public User GetNewUser()
        {
            return new User
            {
                Id = Guid.NewGuid().ToString(),
                FirstName = FirstName,
                LastName = LastName,
                PasswordHash = Password,
                Email = Email,
                UserName = UserName,
                IsActive = IsActive,
                TwoFactorEnabled = EnableTwoFactorAuthentication
            };
        }
        /// <summary>
        /// Builds a User for update that keeps the existing Id, formatted as a GUID string, and
        /// sets a newly generated SecurityStamp on each call.
        /// </summary>
        public User GetUser()
        {
            return new User
            {
                Id = Id.ToString(),
                FirstName = FirstName,
                LastName = LastName,
                PasswordHash = Password,
                SecurityStamp = Guid.NewGuid().ToString(),
                Email = Email,
                UserName = UserName,
                IsActive = IsActive,
                TwoFactorEnabled = EnableTwoFactorAuthentication
            };
        }
        /// <summary>
        /// Each view model instance creates its own ApplicationDbContext for this manager, separate
        /// from the contexts behind the two unit-of-work fields.
        /// </summary>
        private Microsoft.AspNet.Identity.UserManager<User> UserManager { get; } = new Microsoft.AspNet.Identity.UserManager<User>(new Microsoft.AspNet.Identity.EntityFramework.UserStore<User>(new ApplicationDbContext()));

        readonly DAL.IUnitOfWork<UserRole> _uowUserRole = new DAL.UnitOfWork<UserRole>(new ApplicationDbContext());
        readonly DAL.IUnitOfWork<Role> _uowRole = new DAL.UnitOfWork<Role>(new ApplicationDbContext());
        public void FindUser(string id)
        {
            var user = UserManager.FindById(id);

            // Guid.Parse throws a FormatException if id is not a GUID string, before any user
            // field is read.
            this.Id = Guid.Parse(id);
            this.FirstName = user.FirstName;
            this.LastName = user.LastName;
            this.UserName = user.UserName;
            this.Password = user.PasswordHash;
            // The confirmation fields get the same values as the fields they are compared with, so
            // the Compare checks pass when an unchanged edit form is posted back.
            this.ConfirmPassword = user.PasswordHash;
            this.Email = user.Email;
            this.ConfirmEmailAddress = user.Email;
            this.IsActive = user.IsActive;
            this.EnableTwoFactorAuthentication = user.TwoFactorEnabled;
			// A stored file name such as "a.png" becomes "/uploads/profiles/a.png"; a null name
			// becomes an empty string.
			this.ProfilePicture = user.ProfilePicture != null ? $"/uploads/profiles/{user.ProfilePicture}" : "";
            // Collects the role ids linked to this user so the view can mark which roles are
            // assigned.
            this.UsedRoles = _uowUserRole.DoWork.List(filter: c => c.UserId == id).Select(c => c.RoleId).ToArray();
        }
        /// <summary>
        /// Pairs the current Id with every role in Roles, one UserRole per role, so the result is
        /// as long as Roles.
        /// </summary>
        private List<UserRole> UserRoles()
        {
            List<UserRole> userRoles = new List<UserRole>();
            userRoles.AddRange(Roles.Select(role => new UserRole { RoleId = role.Id, UserId = Id.ToString() }));
            return userRoles;
        }

        /// <summary>
        /// Flattens the permissions of every role into UserPermission rows for the current Id;
        /// roles with 2 and 3 permissions give 5 rows, and a permission shared by two roles appears
        /// twice.
        /// </summary>
        private List<UserPermission> UserPermissions()
        {
            List<UserPermission> userPermissions = new List<UserPermission>();
            userPermissions.AddRange(Roles.SelectMany(role => role.Permissions, (role, per) => new UserPermission { UserId = Id.ToString(), PermissionId = per.PermissionId }));
            return userPermissions;
        }
        /// <summary>
        /// Field initializers run before this body, so _uowRole already has its context when the
        /// role list is loaded here.
        /// </summary>
        public NewUserViewModel()
        {
            Roles = _uowRole.DoWork.List();
            Permissions = new HashSet<Permission>();
        }

        public Guid Id { get; set; }
        [Required]
        [Display(Description = "Enter user's First Name")]
        public string FirstName { get; set; }
        [Required]
        [Display(Description = "Enter user's First Name")]
        public string LastName { get; set; }

        [Required]
        [Display(Description = "Enter user's Username")]
        public string UserName { get; set; }

        [Required]
        [Display(Description = "Enter user's Password")]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Required]
        [Display(Description = "Compare if the password you entered is match, just to be sure.")]
        [DataType(DataType.Password)]
        [Compare("Password", ErrorMessage = "The new password and confirmation password do not match.")]
        public string ConfirmPassword { get; set; }

        [Required]
        [EmailAddress]
        [DataType(DataType.EmailAddress)]
        [Display(Description = "Enter user's Email Address")]
        public string Email { get; set; }

        [Required]
        [Display(Description = "Compare if the email you entered match , just to be sure.")]
        [DataType(DataType.EmailAddress)]
        [Compare("Email", ErrorMessage = "The new email and confirmation email do not match.")]
        public string ConfirmEmailAddress { get; set; }

        [Display(Name = "Is Active User ?", Description = "This is enables or disables user to use the system .")]
        public bool IsActive { get; set; }

        [Display(Name = "Is Two Factor Authentication Enabled ?", Description = "This is enables or disables Two Factor Authentication (2FA) using phone number or email address and provide more security for each user.")]
        public bool EnableTwoFactorAuthentication { get; set; }

        [DataType(DataType.ImageUrl)]
        [Display(Name = "Profile Picture", Description = "Change default avatar to user's profile picture .")]
        public string ProfilePicture { get; set; }

        [Display(Description = "Roles is important to handle user authorizations across the site.")]
        public IEnumerable<Role> Roles { get; set; }
        public IEnumerable<Permission> Permissions { get; set; }

        /// <summary>
        /// Filled by FindUser with the ids of the user's assigned roles.
        /// </summary>
        public int[] UsedRoles { get; set; }
        public HttpPostedFileBase ProfileFile { get; set; }
    }
}
