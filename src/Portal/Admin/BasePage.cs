/*
 * Picks the page theme and its master page file in PreInit, the last stage in which ASP.NET lets
 * either be changed.
 */
using System;
using System.Web.UI;
using System.Data.SqlClient;
using System.Web;

using System.Web.Security;
using System.Web.SessionState;

public class Basepage : System.Web.UI.Page
{


    protected void Page_PreInit(object sender, EventArgs e)
    {

        // A theme value in the query, such as theme=blue, sets the theme and also selects
        // ~/portal/template_blue.master.
        if (!string.IsNullOrEmpty(Request.QueryString["theme"]))
        {
            Page.Theme = Request.QueryString["theme"];
            MasterPageFile = "~/portal/template_" + Request.QueryString["theme"] + ".master";
            
        }
        else
        {
            if (Page.Theme == null)
            {
                MasterPageFile=  this.Page.Theme;
            }
            else
            {
                // With no theme in the query, the theme already set for the page picks the master
                // file by the same naming rule.
                MasterPageFile = "~/portal/template_" + Page.Theme + ".master";
                
            }
        }

        
    }
   
}
