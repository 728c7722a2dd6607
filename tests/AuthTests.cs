/*
 * Drives the MVC sign-in pages and the role admin through HTTP sessions and checks redirects,
 * status codes and the Roles, RolePermissions, UserRoles and UserPermissions tables. Users come
 * from `Site.NewUser` with chosen permissions, and `AddRole` creates a role through the add form
 * and returns its id from the database. The tests cover landing on the requested page after
 * sign-in, refusing bad or inactive accounts, adding, editing and deleting roles along with the
 * permissions they hand to their users, and Forbidden for users without the needed permission.
 */
using System;
using System.Net;
using Xunit;

namespace Portal.Tests
{
    public class AuthTests
    {
        /// <summary>
        /// Permission ids posted as the "pers" checkbox values of the role form.
        /// </summary>
        private const string RolesView = "96b4a38b-7ee9-4913-ab7f-453ad3add744", RolesList = "f015163e-20f4-427a-b37d-d942ab21789d";

        /// <summary>
        /// A signed-in user holding every role permission, so any role page can be used.
        /// </summary>
        private static Site Admin()
        {
            var site = new Site();
            site.SignIn(Site.NewUser("secret", true, "RolesList", "RolesView", "RolesAdd", "RolesEdit", "RolesDelete"), "secret");
            return site;
        }

        /// <summary>
        /// Each permission id is sent as one more "pers" field; a redirect means the form was
        /// accepted, and the new id is read back by the role's name.
        /// </summary>
        private static int AddRole(Site site, string name, params string[] permissionIds)
        {
            var fields = Site.Fields("Role.Name", name, "Role.Description", "about " + name);
            foreach (var id in permissionIds)
                fields.AddRange(Site.Fields("pers", id));
            Assert.Equal(HttpStatusCode.Redirect, site.Post("Auth/Roles/Add", fields).StatusCode);
            return Convert.ToInt32(Db.Scalar("select Id from Roles where Name = @p0", name));
        }

        [Fact]
        public void SignInLandsOnThePageAskedForAndSignOutGoesBackToTheLogin()
        {
            using (var site = new Site())
            {
                var name = Site.NewUser("right", true);
                // An anonymous request to a protected page is sent to the login page.
                Assert.Contains("Account/Login", site.Get("Meeting").Headers.Location.ToString());
                // The encoded returnUrl /Home becomes the redirect target after a good sign-in.
                var response = site.Post("Account/Login?returnUrl=%2FHome", Site.Fields("UserName", name, "Password", "right"), "Account/Login");
                Assert.Equal("/Home", response.Headers.Location.ToString());
                Assert.Contains(name, site.Page("Home"));
                Assert.Contains("Account/Login", site.Get("Account/LogOff").Headers.Location.ToString());
                // After LogOff the session is anonymous again, so Home redirects.
                Assert.Equal(HttpStatusCode.Redirect, site.Get("Home").StatusCode);
            }
        }

        [Fact]
        public void WrongPasswordUnknownUserAndInactiveUserGetTheFormAgain()
        {
            using (var site = new Site())
            {
                var active = Site.NewUser("right", true);
                var inactive = Site.NewUser("right", false);
                // A wrong password, an unknown name and an inactive user all get the same 200 form
                // and message, so the reply does not tell which one failed.
                foreach (var attempt in new[] { new[] { active, "wrong" }, new[] { "nobody" + active, "right" }, new[] { inactive, "right" } })
                {
                    var response = site.SignIn(attempt[0], attempt[1]);
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Contains("Invalid user name or password.", response.Content.ReadAsStringAsync().Result);
                }
            }
        }

        [Fact]
        public void AUserDeactivatedWhileSignedInIsSentToTheLogin()
        {
            using (var site = new Site())
            {
                var name = Site.NewUser("right", true);
                site.SignIn(name, "right");
                Assert.Contains(name, site.Page("Home"));
                // The account is deactivated in the database while its cookie is still valid; the
                // next request is sent to the login.
                Db.Scalar("update Users set IsActive = @p0 where UserName = @p1", false, name);
                Assert.Contains("Account/Login", site.Get("Home").Headers.Location.ToString());
            }
        }

        [Fact]
        public void AddListAndViewARole()
        {
            using (var site = Admin())
            {
                var name = "Role " + Guid.NewGuid().ToString("N");
                int id = AddRole(site, name, RolesView, RolesList);
                Assert.Equal(2, Convert.ToInt32(Db.Scalar("select count(*) from RolePermissions where RoleId = @p0", id)));
                // Finds the list page holding the role, assuming 25 rows a page in Id order: with
                // 26 roles up to this Id, (26 - 1) / 25 + 1 = page 2; with 25 it is page 1.
                Assert.Contains("Auth/Roles/Edit/" + id, site.Page("Auth/Roles?page=" + ((Convert.ToInt32(Db.Scalar("select count(*) from Roles where Id <= @p0", id)) - 1) / 25 + 1)));
                var view = site.Page("Auth/Roles/View/" + id);
                Assert.Contains(name, view);
                Assert.Contains("value=\"" + RolesView + "\" checked", view);
                // View without an id is a 400, not a not-found.
                Assert.Equal(HttpStatusCode.BadRequest, site.Get("Auth/Roles/View").StatusCode);

                // A second role with the same name is refused on the form.
                var again = site.Post("Auth/Roles/Add", Site.Fields("Role.Name", name, "Role.Description", "x"));
                Assert.Contains("Role Name already exist.", again.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void EditReplacesThePermissionsOfTheRoleAndOfItsUsers()
        {
            using (var site = Admin())
            {
                var name = "Role " + Guid.NewGuid().ToString("N");
                int id = AddRole(site, name, RolesView);
                var member = Site.NewUser("pw", true);
                var memberId = (string)Db.Scalar("select Id from Users where UserName = @p0", member);
                // The member joins the role directly, so the edit can be seen reaching the
                // permissions of the role's users.
                Db.Scalar("insert into UserRoles (UserId, RoleId) values (@p0, @p1)", memberId, id);

                var fields = Site.Fields("Role.Id", id.ToString(), "Role.Name", name, "Role.Description", "changed", "pers", RolesList);
                Assert.Equal(HttpStatusCode.Redirect, site.Post("Auth/Roles/Edit/" + id, fields).StatusCode);
                Assert.Equal("changed", Db.Scalar("select Description from Roles where Id = @p0", id));
                // After the edit, RolesList is the role's only permission and the member's
                // permission row from this role, replacing RolesView.
                Assert.Equal(RolesList, Db.Scalar("select PermissionId from RolePermissions where RoleId = @p0", id));
                Assert.Equal(RolesList, Db.Scalar("select PermissionId from UserPermissions where UserId = @p0 and ParentRoleId = @p1", memberId, id));

                using (var memberSite = new Site())
                {
                    memberSite.SignIn(member, "pw");
                    // The member now reaches the role list through the permission the edit gave.
                    Assert.Equal(HttpStatusCode.OK, memberSite.Get("Auth/Roles").StatusCode);
                }
            }
        }

        [Fact]
        public void DeleteAsksThenRemovesTheRoleWithThePermissionsItGave()
        {
            using (var site = Admin())
            using (var memberSite = new Site())
            {
                var name = "Role " + Guid.NewGuid().ToString("N");
                var rolesAdd = (string)Db.Scalar("select Id from Permissions where Name = 'RolesAdd'");
                int id = AddRole(site, name, rolesAdd);
                var member = Site.NewUser("pw", true);
                // Gives the member the role and the permission that comes from it, as an
                // assignment through the app would.
                Db.Scalar("insert into UserRoles (UserId, RoleId) select Id, @p1 from Users where UserName = @p0; " +
                    "insert into UserPermissions (UserId, RoleId, PermissionId, ParentRoleId, Discriminator) select Id, @p2, @p2, @p1, 'UserPermission' from Users where UserName = @p0", member, id, rolesAdd);
                memberSite.SignIn(member, "pw");
                // Before the delete the member can open the add page.
                Assert.Equal(HttpStatusCode.OK, memberSite.Get("Auth/Roles/Add").StatusCode);

                Assert.Contains(name, site.Page("Auth/Roles/Delete/" + id));
                // GET shows the confirmation with the role's name; the POST with no fields does
                // the delete.
                Assert.Equal(HttpStatusCode.Redirect, site.Post("Auth/Roles/Delete/" + id, Site.Fields()).StatusCode);
                Assert.Null(Db.Scalar("select Id from Roles where Id = @p0", id));
                Assert.Equal(HttpStatusCode.NotFound, site.Get("Auth/Roles/Delete/" + id).StatusCode);
                // The role's permissions, memberships and the permissions it gave users are all
                // gone.
                Assert.Equal(0, Db.Scalar("select (select count(*) from RolePermissions where RoleId = @p0) + (select count(*) from UserRoles where RoleId = @p0) + (select count(*) from UserPermissions where ParentRoleId = @p0)", id));
                // Permissions are checked on each request, so the signed-in member loses access
                // right away.
                Assert.Equal(HttpStatusCode.Forbidden, memberSite.Get("Auth/Roles/Add").StatusCode);
            }
        }

        [Fact]
        public void AUserWithoutThePermissionIsDeniedAndWithItIsLetThrough()
        {
            using (var site = new Site())
            {
                site.SignIn(Site.NewUser("pw", true, "RolesList"), "pw");
                Assert.Equal(HttpStatusCode.OK, site.Get("Auth/Roles").StatusCode);
                var denied = site.Get("Auth/Roles/Add");
                Assert.Equal(HttpStatusCode.Forbidden, denied.StatusCode);
                Assert.Contains("Access denied", denied.Content.ReadAsStringAsync().Result);
                // ServiceStatus needs no role permission here; RolesList alone opens the list but
                // not the add page.
                Assert.Equal(HttpStatusCode.OK, site.Get("Auth/ServiceStatus").StatusCode);
            }
            using (var site = new Site())
            {
                site.SignIn(Site.NewUser("pw", true, "RolesAdd"), "pw");
                Assert.Equal(HttpStatusCode.OK, site.Get("Auth/Roles/Add").StatusCode);
            }
        }
    }
}
