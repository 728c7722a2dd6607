/*
 * Renders the HTML text blocks stored for one module and tree node. InitData reads the non-deleted
 * rows of portal_pagescontents. For each row it appends a title label, an edit link, the contents
 * and a separator div to pnl_holder. The canwrite argument from the host decides whether the edit
 * link can show.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace Portal.Modules
{
    public partial class PageHtml : BLL.ModuleControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        public void InitData(int _moduleid, string treeid,bool canwrite)
        {
            // Rows come back in ascending orderid, so blocks appear in that order on the page. The
            // reader is closed only after the loop has read every row.
            SqlDataReader dr=DBHelper.Instance.ExeDataReader("select * from portal_pagescontents where moduleid="+_moduleid+" and treeid="+treeid+" and isdeleted=0 order by orderid asc ");
            while (dr.Read())
            {
                Label lbl_title = new Label();
                lbl_title.CssClass = "m_title";
                lbl_title.Text = dr["title"].ToString();
                
                LiteralControl lb_edit = new LiteralControl();
                // Opens pagecontents.aspx for this row in a popup. The current tabid and treeid
                // query values are JavaScript-encoded and then attribute-encoded, so they stay
                // inside the quoted onclick string.
                lb_edit.Text = @"<a href='#' onclick=""ShowIframeNoScroll('"+this.Page.ResolveUrl("~/portal/pagecontents.aspx?id=" + dr["id"].ToString()) + @"&tabid="+HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(Request.QueryString["tabid"])) + @"&treeid="+HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(Request.QueryString["treeid"]))+@"',850,610,'编辑HTML文本控件'); return false;""   > <img class=m_edit src="+this.Page.ResolveUrl("~/images/edit.png")+"></a>";
                // The link starts hidden and only edit mode lets canwrite decide its visibility.
                lb_edit.Visible = false;
                if(PortalHelper.iseditmode)
                {
                    lb_edit.Visible = canwrite;
                }
                // The title shows only when isshowtitle reads as the string "1". A 0 or null value
                // hides it.
                if (dr["isshowtitle"].ToString() == "1")
                {
                    lbl_title.Visible = true;
                }
                else
                {
                    lbl_title.Visible = false;
                }
                Label lbl_contents = new Label();
                // A Label writes its Text without encoding, so stored HTML is rendered as markup.
                lbl_contents.Text = dr["contents"].ToString();
                lbl_contents.CssClass = "m_contents";
                pnl_holder.Controls.Add(lbl_title);
                pnl_holder.Controls.Add(lb_edit);
                pnl_holder.Controls.Add(lbl_contents);
                pnl_holder.Controls.Add(new LiteralControl("<div class=p_sep></div>"));
            }
            dr.Close();

        } 
    }
}
