using System.Data.Entity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Portal.Models
{
    /// <summary>
    /// The users, their permissions and the roles that group permissions.
    /// Identity's users, roles and user roles are kept in Users, Permissions and UserPermissions, told apart by Discriminator.
    /// </summary>
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext() : base("Entity")
        {
        }

        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<Permission> Permissions { get; set; }
        public virtual DbSet<UserPermission> UserPermissions { get; set; }
        public virtual DbSet<Role> Roles { get; set; }
        public virtual DbSet<RolePermission> RolePermissions { get; set; }
        public virtual DbSet<UserRole> UserRoles { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<IdentityUser>().ToTable("Users").Map<User>(m => m.Requires("Discriminator").HasValue("User"));
            modelBuilder.Entity<IdentityRole>().ToTable("Permissions").Map<Permission>(m => m.Requires("Discriminator").HasValue("Permission"));
            modelBuilder.Entity<IdentityUserRole>().HasKey(r => new { r.UserId, r.RoleId }).ToTable("UserPermissions")
                .Map<UserPermission>(m => m.Requires("Discriminator").HasValue("UserPermission"));
            modelBuilder.Entity<User>().Ignore(u => u.Logins).Ignore(u => u.Claims);
            modelBuilder.Entity<Role>().ToTable("Roles");
            modelBuilder.Entity<RolePermission>().HasKey(r => new { r.RoleId, r.PermissionId }).ToTable("RolePermissions");
            modelBuilder.Entity<UserRole>().HasKey(r => new { r.UserId, r.RoleId }).ToTable("UserRoles");
        }
    }

    /// <summary>
    /// A user's membership of a role.
    /// </summary>
    public class UserRole
    {
        public string UserId { get; set; }
        public int RoleId { get; set; }
    }
}
