/*
 * Supplies a role edit form with every permission, the role being edited and the ids of the
 * permissions it already holds. Each unit-of-work field opens its own ApplicationDbContext when
 * the model is built.
 */
using System.Collections.Generic;
using System.Linq;
using DAL;
using Portal.Models;

namespace Portal.Areas.Auth.ViewModels
{
    public class RolePermissionViewModel
    {
        readonly IUnitOfWork<Models.Role> _uowRole = new UnitOfWork<Models.Role>(new ApplicationDbContext());
        readonly IUnitOfWork<Models.Permission> _uowPermission = new UnitOfWork<Models.Permission>(new ApplicationDbContext());
        readonly IUnitOfWork<Models.RolePermission> _uowPermissionRole = new UnitOfWork<Models.RolePermission>(new ApplicationDbContext());

        public RolePermissionViewModel()
        {
            Role = new Role();
            Permissions = _uowPermission.DoWork.List().ToList();
            PermissionsUsed = new string[] { };
        }

        /// <summary>
        /// With a null id, Role and PermissionsUsed stay null, unlike the parameterless
        /// constructor, which sets an empty Role and an empty array. A bare new
        /// RolePermissionViewModel() call picks that parameterless overload.
        /// </summary>
        public RolePermissionViewModel(int? id = null)
        {
            Permissions = _uowPermission.DoWork.List().ToList();
            if (id == null) return;
            Role = _uowRole.DoWork.Find(id);
            // Collects the PermissionId of each RolePermission row for this role, so a role
            // holding two permissions gives a two-element array.
            PermissionsUsed = _uowPermissionRole.DoWork.List(c => c.RoleId == id).Select(c => c.PermissionId).ToArray();
        }

        public virtual Role Role { get; set; }

        public List<Portal.Models.Permission> Permissions { get; set; }

        public string[] PermissionsUsed { get; set; }


    }
}
