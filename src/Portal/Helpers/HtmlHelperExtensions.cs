/*
 * Navigation helpers for views: IsSelected compares route values with the current request to pick
 * a CSS class, PageClass gives the current action name, and IsShow checks the signed-in user's
 * group claim.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace Portal.Helpers
{
    public static class HtmlHelperExtensions
    {
        /// <summary>
        /// Any omitted argument defaults to the current request's value, so IsSelected(controller:
        /// "Home") returns "active" on every Home action. Matching is case-sensitive, and the area
        /// comes from route data tokens rather than route values.
        /// </summary>
        public static string IsSelected(this HtmlHelper html, string controller = null, string action = null, string cssClass = null, string area = null)
        {
            if (String.IsNullOrEmpty(cssClass))
                cssClass = "active";

            string currentAction = (string)html.ViewContext.RouteData.Values["action"];
            string currentController = (string)html.ViewContext.RouteData.Values["controller"];
            string currentArea = (string)html.ViewContext.RouteData.DataTokens["area"];

            if (String.IsNullOrEmpty(controller))
                controller = currentController;

            if (String.IsNullOrEmpty(action))
                action = currentAction;

            if (String.IsNullOrEmpty(area))
                area = currentArea;

            return controller == currentController && action == currentAction && area == currentArea ?
                cssClass : String.Empty;
        }

        public static string PageClass(this HtmlHelper html)
        {
            return (string)html.ViewContext.RouteData.Values["action"];
        }

        public static bool IsShow(this HtmlHelper html, string[] SubNavs)
        {
            try
            {
                // Groups come from a comma-separated "groupnames" claim that is split without
                // trimming, so "Admin,Sales" matches "Sales" but "Admin, Sales" does not. Any
                // exception, such as an identity that is not claims-based, yields false.
                var claimIdentity = (System.Security.Claims.ClaimsIdentity)HttpContext.Current.User.Identity;
                var CurrentGroup = claimIdentity.FindFirst("groupnames")?.Value;
                foreach (var item in SubNavs)
                {
                    if (CurrentGroup != null && CurrentGroup.Split(',').Contains(item))
                        return true;
                }
                return false;
            }
            catch (Exception)
            {

                return false;
            }


        }
    }
}
