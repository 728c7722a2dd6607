/*
 * Lists vote entries from the v_pagevote view for one tree node in a paged Repeater. InitData
 * checks page security, takes canviewall from the design right and reads the node's needaudit and
 * ispublic flags. It then chooses a filtered query from those flags, counts and pages the rows,
 * and binds them. rpt_list_ItemDataBound later uses needaudit and the edit mode to show each
 * item's audit and edit panels. cedit records the edit right, which holds only in edit mode.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Portal.Modules
{
    public partial class Pagevote : System.Web.UI.UserControl
    {
        public bool needaudit = false;
        public bool ispublic = true;
        public bool canviewall = false;
        public int uid = 0;
        public int module = 0;
        public bool cedit = false;
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }

        public void InitData(int _moduleid, string treeid, bool canedit)
        {
            // canviewall comes from the design right, so designers skip the audit and privacy
            // filters below.
            PageSecurity psi = PortalHelper.GetPageSecurity();
            canviewall = psi.MayDesignTree;
            // A user without the read right gets a message pointing back to the referring page, or
            // to the site default page when there is no referrer.
            if (!psi.MayReadTree)
            {
                if (Request.UrlReferrer != null)
                {
                    Helper.Result(this.Page, "无权查看", Request.UrlReferrer.ToString());
                }
                else
                {
                    Helper.Result(this.Page, "无权查看", "../default.aspx");
                }
               
            }
            // The current user's id is embedded in the uid and toid conditions of the queries.
            uid = UserHelper.GetUserId;
            module = _moduleid;
            int currentpage = 1;
            int count = 0;

            if (Request.QueryString["currentpage"] != null)
            {
                // A non-numeric currentpage makes int.Parse throw. An absent one means page 1.
                currentpage = int.Parse(Request.QueryString["currentpage"]);
            }
            string sql = "";

            DataSet ds = DBHelper.Instance.ExeDataSet(" select needaudit, ispublic from portal_pages where id=" + treeid);
            // Only the string "1" counts as true for needaudit and ispublic. The node row must
            // exist, or Rows[0] throws.
            if (ds.Tables[0].Rows[0]["needaudit"].ToString() == "1")
            {
                needaudit = true;
            }
            else
            {
                needaudit = false;
            }
            if (ds.Tables[0].Rows[0]["ispublic"].ToString() == "1")
            {
                ispublic = true;
            }
            else
            {
                ispublic = false;
            }
            //需要审核
            if (needaudit)
            {
                if (canviewall)
                {
                    // Under audit, designers see every non-deleted entry of the node.
                    sql = "  select *, row_number() over (order by id desc) as rowindex from v_pagevote  where treeid=" + treeid + " and isdelete=0 ";
                }
                else
                {


                    //公开
                    if (ispublic)
                    {
                        // Public node under audit: other users' passed entries, all of the user's
                        // own entries, and entries routed to the user in portal_page_audit_log for
                        // this node.
                        sql = "   select *, row_number() over (order by id desc) as rowindex from v_pagevote  where treeid=" + treeid + " and isdelete=0  ";
                        sql += " " +
        "   and " +
        "   ((ispass=1 and uid<>" + uid + ")  or (uid=" + uid + ")  " +
        "   or  (id in " +
        " ( " +
        " select distinct itemid   from portal_page_audit_log where treeid=" + treeid + " and toid=" + uid + " ) ))                    ";
                    }
                    //不公开
                    else
                    {
                        // Private node under audit: the user's own entries plus those routed to
                        // the user through the audit log.
                        sql = "   select *, row_number() over (order by id desc) as rowindex from v_pagevote  where treeid=" + treeid + " and isdelete=0  ";
                        sql += " " +
        "   and " +
        "   ((uid=" + uid + ")  or  (id in " +
        " ( " +
        " select distinct itemid   from portal_page_audit_log where treeid=" + treeid + " and toid=" + uid + " ) ))                    ";
                    }

                }


            }
            else
            {
                if (canviewall)
                {
                    sql = "  select *, row_number() over (order by id desc) as rowindex from v_pagevote  where treeid=" + treeid + " and isdelete=0  ";
                }
                else
                {
                    if (ispublic)
                    {
                        // Without auditing, a public node shows every non-deleted entry.
                        sql = "  select *, row_number() over (order by id desc) as rowindex from v_pagevote  where treeid=" + treeid + " and isdelete=0  ";
                    }
                    else
                    {
                        // Private node without auditing: only entries carrying the user's uid.
                        sql = "  select *, row_number() over (order by id desc) as rowindex from v_pagevote   where uid=" + uid + " and  treeid=" + treeid + " and isdelete=0 ";
                    }
                }
            }
            // The chosen query is wrapped as a derived table, so the total matches the filter in
            // force. Each branch numbers rows newest first through row_number over id descending.
            count = int.Parse(DBHelper.Instance.ExeScalar(" select count(*)  from (" + sql + ") as C").ToString());
            // The page size comes from hf_pagesize, which must parse as an integer. count is
            // passed by ref, so PrepareSql may change it before Pagination runs.
            sql = Zalvatro.Web.Helper.PrepareSql(sql, currentpage, int.Parse(hf_pagesize.Value), ref count);
            DataSet dsp = DBHelper.Instance.ExeDataSet(sql);
            // Pager links repeat treeid, types, node and tabid, so paging stays on the same node.
            lbl_pagesize.Text = Zalvatro.Web.Helper.Pagination(count, int.Parse(hf_pagesize.Value), currentpage, "?treeid=" + treeid + "&types=" + HttpUtility.UrlEncode(Request.QueryString["types"]) + "&node=" + HttpUtility.UrlEncode(Request.QueryString["node"]) + "&tabid=" + Request.QueryString["tabid"] + "&");
            // cedit takes canedit only in edit mode and is false in every other case.
            if (PortalHelper.iseditmode)
            {               
                cedit = canedit;                
            }
            else
            {
                cedit = false;
            }
            rpt_list.DataSource = dsp;
            rpt_list.DataBind();
        }

        protected void rpt_list_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only data rows are touched. The audit panel follows needaudit, while the edit panel
            // follows edit mode alone, not canedit.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataRowView rowview = e.Item.DataItem as DataRowView;
                Panel pnl_audit = e.Item.FindControl("pnl_audit") as Panel;
                HtmlGenericControl pnl_edit = e.Item.FindControl("pnl_edit") as HtmlGenericControl;

                if (needaudit)
                {
                    pnl_audit.Visible = true;
                }
                else
                {
                    pnl_audit.Visible = false;
                }
                if (PortalHelper.iseditmode)
                {
                    pnl_edit.Visible = true;
              
                }
                else
                {
                    pnl_edit.Visible = false;
                   
                }
       
               
            }
        }
    }
}
