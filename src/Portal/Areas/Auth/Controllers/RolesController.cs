/*
 * Lets administrators list, view, add, edit and delete roles. Each action is gated by a
 * CustomAuthorize permission name such as "RolesAdd". Roles are created, found and removed through
 * the shared _db context. Role rows, role permissions, user permissions and user roles are read
 * and written through separate unit-of-work objects. Add saves the new role first so that its Id
 * can be used in its permission rows. Edit replaces the role's permission rows and rebuilds one
 * user permission row for each user who holds the role, for each selected permission.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using DAL;
using Microsoft.AspNet.Identity;
using Portal.Areas.Auth.ViewModels;
using Portal.Controllers;
using Portal.Models;

namespace Portal.Areas.Auth.Controllers
{
    //محفوظ لهذا المدير  RolesList للمدير ، وview-add-delete-edit  عرض القائمة لصفحات الـ index تعني أن هذه التحكم
    [Authorize]
    public class RolesController : BaseController
    {
        /// <summary>
        /// Shared context used directly for adding, finding and removing roles; it is also the only
        /// context that Dispose releases.
        /// </summary>
        private readonly ApplicationDbContext _db = new ApplicationDbContext();
        /// <summary>
        /// Each unit of work is given its own new ApplicationDbContext, so its saves are separate
        /// from _db and from the other units of work.
        /// </summary>
        private readonly IUnitOfWork<Role> _uowRole = new UnitOfWork<Role>(new ApplicationDbContext());

        private readonly IUnitOfWork<RolePermission> _uowPermissionRole =
            new UnitOfWork<RolePermission>(new ApplicationDbContext());

        private readonly IUnitOfWork<UserPermission> _uowUserPermissions =
            new UnitOfWork<UserPermission>(new ApplicationDbContext());

        private readonly IUnitOfWork<UserRole> _uowUserRole = new UnitOfWork<UserRole>(new ApplicationDbContext());

        #region Index --علاج عرض القائمة

        /// <summary>
        ///     في حال لم يخول المدير يتم اعادته إلى صفحة الخطأ --عرض القائمة
        /// </summary>
        [CustomAuthorize(Roles = "RolesList")]
        public ActionResult Index()
        {
            // The full list of roles is the model for the Index view.
            return View(_uowRole.DoWork.List());
        }

        #endregion Index --علاج عرض القائمة

        #region View --علاج عرض الصفحة

        [CustomAuthorize(Roles = "RolesView")]
        public ActionResult View(int? id)
        {
            // A missing id returns 400 before any lookup is made.
            if (!id.HasValue)
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            // The view model is built from the id, and its constructor decides how the role and
            // its permissions are loaded.
            var modelView = new RolePermissionViewModel(id);
            return View(modelView);
        }

        #endregion View --علاج عرض الصفحة

        #region Add --علاج عرض الصفحة

        [CustomAuthorize(Roles = "RolesAdd")]
        public ActionResult Add()
        {
            var modelView = new RolePermissionViewModel();
            return View(modelView);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorize(Roles = "RolesAdd")]
        public async Task<ActionResult> Add(RolePermissionViewModel obj, params string[] pers)
        {
            if (ModelState.IsValid)
            {
                // If another role already has this name, the form is shown again with an error on
                // "role.Name".
                if (!_uowRole.DoWork.IsExist(c => c.Name == obj.Role.Name))
                {
                    var role = new Role {Name = obj.Role.Name, Description = obj.Role.Description};
                    // The role is added through _db rather than the unit of work, and role.Id is
                    // read only after SaveChangesAsync, so the RolePermission rows below refer to
                    // the stored role.
                    _db.Roles.Add(role);
                    var res = await _db.SaveChangesAsync();
                    // If the save reports zero changed rows, the form is shown again with no model
                    // error.
                    if (res > 0)
                    {
                        // pers is null when no permission was posted. It is then treated as empty,
                        // so only the role itself is stored.
                        foreach (var per in pers ?? new string[0])
                            _uowPermissionRole.DoWork.Add(new RolePermission {RoleId = role.Id, PermissionId = per});
                        _uowPermissionRole.SaveResult();
                        return RedirectToAction("Index");
                    }
                }
                else
                {
                    ModelState.AddModelError("role.Name", "Role Name already exist.");
                }
            }

            // The posted permission ids are put back so the form that is shown again keeps the
            // user's selections.
            obj.PermissionsUsed = pers;
            return View(obj);
        }

        #endregion Add --علاج عرض الصفحة

        #region Edit --علاج عرض الصفحة

        [CustomAuthorize(Roles = "RolesEdit")]
        public ActionResult Edit(int? id)
        {
            if (!id.HasValue)
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            var modelView = new RolePermissionViewModel(id);
            return View(modelView);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorize(Roles = "RolesEdit")]
        public ActionResult Edit(RolePermissionViewModel obj, params string[] pers)
        {
            if (ModelState.IsValid)
            {
                // Leaving out the role's own Id lets it keep its current name. For example, role 3
                // named "Admin" passes this check unless some role with an Id other than 3 is also
                // named "Admin".
                if (!_uowRole.DoWork.IsExist(c => c.Name == obj.Role.Name && c.Id != obj.Role.Id))
                {
                    _uowRole.DoWork.Edit(obj.Role);
                    var res = _uowRole.SaveResult();
                    if (res.Succeeded)
                    {
                        // Permissions are replaced, not merged. Every RolePermission row for this
                        // role, and every UserPermission row whose ParentRoleId is this role, is
                        // deleted and then rebuilt from pers.
                        _uowPermissionRole.DoWork.DeleteRange(
                            _uowPermissionRole.DoWork.List(c => c.RoleId == obj.Role.Id).ToList());
                        _uowUserPermissions.DoWork.DeleteRange(
                            _uowUserPermissions.DoWork.List(c => c.ParentRoleId == obj.Role.Id).ToList());
                        // The role's users are loaded once. Each selected permission then gets one
                        // row per user: 2 permissions and 3 users give 2 role rows and 6 user
                        // rows.
                        var usersRole = _uowUserRole.DoWork.List(c => c.RoleId == obj.Role.Id).ToList();
                        foreach (var per in pers ?? new string[0])
                        {
                            _uowPermissionRole.DoWork.Add(new RolePermission
                                {RoleId = obj.Role.Id, PermissionId = per});
                            foreach (var userRole in usersRole)
                                _uowUserPermissions.DoWork.Add(new UserPermission
                                {
                                    RoleId = per,
                                    UserId = userRole.UserId,
                                    PermissionId = per,
                                    ParentRoleId = obj.Role.Id
                                });
                            // User permission changes are saved after each permission's rows are
                            // added, inside the loop.
                            _uowUserPermissions.SaveResult();
                        }

                        // The deletes and adds of role permissions are saved together in one call
                        // at the end.
                        _uowPermissionRole.SaveResult();
                        return RedirectToAction("Index");
                    }

                    // Each error string from the failed role save is used as the model-state key.
                    foreach (var err in res.Errors)
                        ModelState.AddModelError(err, "Error, can not insert on DB.");
                }
                else
                {
                    ModelState.AddModelError("role.Name", "Role Name already exist.");
                }
            }

            obj.PermissionsUsed = pers;
            return View(obj);
        }

        #endregion Edit --علاج عرض الصفحة

        #region Delete --علاج عرض الصفحة

        [CustomAuthorize(Roles = "RolesDelete")]
        public ActionResult Delete(int? id)
        {
            if (!id.HasValue)
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            // A role that is not found returns 404 rather than an empty confirmation view.
            var role = _db.Roles.Find(id);
            if (role == null)
                return HttpNotFound();
            return View(role);
        }

        [HttpPost]
        [ActionName("Delete")]
        [ValidateAntiForgeryToken]
        [CustomAuthorize(Roles = "RolesDelete")]
        public ActionResult DeleteConfirmed(int id)
        {
            var role = _db.Roles.Find(id);
            if (role == null)
                return HttpNotFound();
            // The GET Delete only shows the confirmation page. This POST, mapped to the same
            // action name, removes the role and saves through _db.
            _db.Roles.Remove(role);
            _db.SaveChanges();
            return RedirectToAction("Index");
        }

        #endregion Delete --علاج عرض الصفحة

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // Only _db is disposed here.
            if (disposing)
                _db.Dispose();
            base.Dispose(disposing);
        }

        #endregion
    }
}
