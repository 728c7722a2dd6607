using System.Web.Mvc;

namespace Portal.Controllers
{
    /// <summary>
    /// Lets through a signed-in user holding one of the permissions named in Roles;
    /// a signed-in user without it is denied (403), not sent back to the login page.
    /// </summary>
    public class CustomAuthorizeAttribute : AuthorizeAttribute
    {
        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            if (filterContext.HttpContext.Request.IsAuthenticated)
            {
                filterContext.HttpContext.Response.StatusCode = 403;
                filterContext.Result = new ViewResult { ViewName = "AccessDenied" };
            }
            else
                base.HandleUnauthorizedRequest(filterContext);
        }
    }
}
