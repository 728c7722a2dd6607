// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity.Core, .EntityFramework and .Owin), which is not served here.
// Only the members the site calls: the user, role and user-role entities the site derives from, a store over the
// site's own DbContext, and a user manager that finds users and builds their claims identity.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    /// <summary>
    /// Here Id has no default, whereas Identity 2's IdentityUser constructor assigns a new GUID
    /// string. A user built in code therefore keeps a null Id until one is set.
    /// </summary>
    public class IdentityUser
    {
        public virtual string Id { get; set; }
        public virtual string UserName { get; set; }
        public virtual string PasswordHash { get; set; }
        public virtual string Email { get; set; }
        public virtual string SecurityStamp { get; set; }
        public virtual bool TwoFactorEnabled { get; set; }
    }

    public class IdentityRole
    {
        public IdentityRole() { Id = Guid.NewGuid().ToString(); }
        public IdentityRole(string name) : this() { Name = name; }
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class IdentityUserRole
    {
        public virtual string UserId { get; set; }
        public virtual string RoleId { get; set; }
    }

    public class IdentityUserLogin { }

    public class IdentityUserClaim { }

    /// <summary>The users of a DbContext whose model holds IdentityUser, IdentityRole and IdentityUserRole.</summary>
    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context) { Context = context; }

        public DbContext Context { get; private set; }

        public TUser FindById(string userId)
        {
            return Context.Set<TUser>().Find(userId);
        }

        public TUser FindByName(string userName)
        {
            return Context.Set<TUser>().FirstOrDefault(u => u.UserName == userName);
        }

        public IList<string> GetRoles(TUser user)
        {
            return Context.Set<IdentityUserRole>().Where(r => r.UserId == user.Id)
                .Join(Context.Set<IdentityRole>(), r => r.RoleId, p => p.Id, (r, p) => p.Name).Distinct().ToList();
        }
    }
}

namespace Microsoft.AspNet.Identity
{
    /// <summary>
    /// Identity 2's IUserStore is asynchronous (CreateAsync, FindByIdAsync, FindByNameAsync and so
    /// on), and its role lookup sits on IUserRoleStore. This stub keeps three synchronous lookups
    /// in the one interface.
    /// </summary>
    public interface IUserStore<TUser> where TUser : IdentityUser
    {
        TUser FindById(string userId);
        TUser FindByName(string userName);
        IList<string> GetRoles(TUser user);
    }

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
    }

    public class IdentityResult
    {
        /// <summary>
        /// Here an empty error list gives Succeeded true, and null errors throw. As far as Identity
        /// 2 goes, its public constructor marks any result built from errors as failed and puts a
        /// default message in place of null.
        /// </summary>
        public IdentityResult(IEnumerable<string> errors)
        {
            Errors = errors.ToList();
            Succeeded = !Errors.Any();
        }

        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }
        public static IdentityResult Success { get { return new IdentityResult(new string[0]); } }
        public static IdentityResult Failed(params string[] errors) { return new IdentityResult(errors); }
    }

    public enum PasswordVerificationResult { Failed, Success }

    /// <summary>
    /// Identity 2's password hash: base64 of a 0x00 marker, a 16-byte salt and the 32-byte PBKDF2 (HMAC-SHA1, 1000 rounds) of the password.
    /// </summary>
    public class PasswordHasher
    {
        public string HashPassword(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, 1000))
            {
                var hash = new byte[49];
                Buffer.BlockCopy(pbkdf2.Salt, 0, hash, 1, 16);
                Buffer.BlockCopy(pbkdf2.GetBytes(32), 0, hash, 17, 32);
                return Convert.ToBase64String(hash);
            }
        }

        public PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            byte[] hash;
            try { hash = Convert.FromBase64String(hashedPassword ?? ""); }
            catch (FormatException) { return PasswordVerificationResult.Failed; }
            // A null provided password gives Failed here, where Identity 2's
            // Crypto.VerifyHashedPassword throws ArgumentNullException.
            if (hash.Length != 49 || hash[0] != 0 || providedPassword == null)
                return PasswordVerificationResult.Failed;
            var salt = new byte[16];
            Buffer.BlockCopy(hash, 1, salt, 0, 16);
            using (var pbkdf2 = new Rfc2898DeriveBytes(providedPassword, salt, 1000))
                return pbkdf2.GetBytes(32).SequenceEqual(hash.Skip(17)) ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }
    }

    public class UserManager<TUser> where TUser : IdentityUser
    {
        public UserManager(IUserStore<TUser> store) { Store = store; }

        public IUserStore<TUser> Store { get; private set; }

        public TUser FindById(string userId)
        {
            return Store.FindById(userId);
        }

        /// <summary>The user of that name whose stored password hash matches the password, else null.</summary>
        public TUser Find(string userName, string password)
        {
            var user = Store.FindByName(userName);
            return user != null && new PasswordHasher().VerifyHashedPassword(user.PasswordHash, password) == PasswordVerificationResult.Success ? user : null;
        }

        /// <summary>The user's id, name, identity provider and security stamp, and a role claim for each of the user's roles.</summary>
        public Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            identity.AddClaim(new Claim("http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider", "ASP.NET Identity"));
            if (user.SecurityStamp != null)
                identity.AddClaim(new Claim("AspNet.Identity.SecurityStamp", user.SecurityStamp));
            foreach (var role in Store.GetRoles(user))
                identity.AddClaim(new Claim(ClaimTypes.Role, role));
            return Task.FromResult(identity);
        }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
    public enum SignInStatus { Success, LockedOut, RequiresVerification, Failure }
}
