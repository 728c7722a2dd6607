/*
 * Lists the images stored for one tree node and module in a paged DataList. InitData reads the
 * node's needaudit and ispublic flags from portal_pages. It picks a query over portal_pageimage
 * from those flags and canviewall, counts that query's rows, has Helper.PrepareSql narrow it to
 * the requested page, and binds the result. dl_photo_ItemDataBound then reads the needaudit field
 * set during InitData, so InitData must run before binding. The node row must exist, or reading
 * Rows[0] throws.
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
    public partial class Pagephoto : BLL.ModuleControl
    {
        /// <summary>
        /// Current user's id, taken in InitData and embedded in the visibility filters below.
        /// </summary>
        private int uid = 0;
        public int module = 0;
        /// <summary>
        /// Set from the node's needaudit column in InitData. Read again for every bound item.
        /// </summary>
        public bool needaudit = false;
        public bool ispublic = true;
        public bool canviewall = false;
        public string treeid = "0";
        protected void Page_Load(object sender, EventArgs e)
        {
            treeid = Request.QueryString["treeid"];
           
        }

        public void InitData(int _moduleid,string treeid,bool canwrite)
        {
            uid = UserHelper.GetUserId;
            module = _moduleid;
            int currentpage = 1;
            int count = 0;

            // The page number defaults to 1 when currentpage is absent. A non-numeric value makes
            // int.Parse throw.
            if (Request.QueryString["currentpage"] != null)
            {
                currentpage = int.Parse(Request.QueryString["currentpage"]);
            }
            string sql = "";

            DataSet ds = DBHelper.Instance.ExeDataSet(@"    select needaudit,ispublic from portal_pages where id=" + treeid);
            // Only the string "1" counts as true, so 0 or a null column gives false. The same rule
            // applies to ispublic.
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
                // With canviewall, every non-deleted image of the node is listed, whether passed
                // or not.
                if (canviewall)
                {
                    sql = "select ispass, filename,ext,size,username,createdate,id, row_number() over (order by id desc) as rowindex from portal_pageimage where treeid=" + treeid + " and mid=" + _moduleid + " and isdelete=0  ";
                }
                else
                {


                    //公开
                    if (ispublic)
                    {
                        sql = "  select ispass, filename,ext,size,username,createdate,id, row_number() over (order by id desc) as rowindex from portal_pageimage where treeid=" + treeid + " and mid=" + _moduleid + " and isdelete=0  ";
                        // Public node under audit: other users' images show only once ispass=1.
                        // The user's own images always show, as does any image whose audit log row
                        // names this user as toid for this node.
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
                        // Private node under audit: only the user's own images, plus images routed
                        // to the user in portal_page_audit_log.
                        sql = "  select ispass, filename,ext,size,username,createdate,id, row_number() over (order by id desc) as rowindex from portal_pageimage where treeid=" + treeid + " and mid=" + _moduleid + " and isdelete=0  ";
                        sql += " " +
        "   and " +
        "   ((uid=" + uid + ")  or (uid=" + uid + ")  " +
        "   or  (id in " +
        " ( " +
        " select distinct itemid   from portal_page_audit_log where treeid=" + treeid + " and toid=" + uid + " ) ))                    ";
                    }

                }


            }
            else
            {
                if (canviewall)
                {
                    sql = "  select ispass, filename,ext,size,username,createdate,id, row_number() over (order by id desc) as rowindex from portal_pageimage  where treeid=" + treeid + " and mid=" + _moduleid + " and isdelete=0  ";
                }
                else
                {
                    if (ispublic)
                    {
                        // Without auditing, a public node shows every non-deleted image to all
                        // viewers.
                        sql = "  select ispass, filename,ext,size,username,createdate,id, row_number() over (order by id desc) as rowindex from portal_pageimage  where treeid=" + treeid + " and mid=" + _moduleid + " and isdelete=0  ";
                    }
                    else
                    {
                        // Private node without auditing: a user sees only images carrying their
                        // own uid.
                        sql = "  select ispass, filename,ext,size,username,createdate,id, row_number() over (order by id desc) as rowindex from portal_pageimage  where treeid=" + treeid + " and mid=" + _moduleid + " and isdelete=0  and uid=" + uid;
                    }
                }
            }
            // The chosen query is wrapped as a derived table, so the total always matches the
            // filter in force. Every branch numbers rows newest first through row_number over id
            // descending.
            count = int.Parse(DBHelper.Instance.ExeScalar(" select count(*)  from (" + sql + ") as C").ToString());
            // The page size comes from hf_pagesize, which must hold an integer. count is passed by
            // ref, so PrepareSql may change it before Pagination uses it.
            sql = Zalvatro.Web.Helper.PrepareSql(sql, currentpage, int.Parse(hf_pagesize.Value), ref count);
            DataSet dsp = DBHelper.Instance.ExeDataSet(sql);
            // Pager links repeat treeid, types, node and tabid, so every page stays on the same
            // node. The trailing & lets further parameters be appended.
            lbl_pagesize.Text =Zalvatro.Web.Helper.Pagination(count, int.Parse(hf_pagesize.Value), currentpage, "?treeid=" + treeid + "&types=" + HttpUtility.UrlEncode(Request.QueryString["types"]) + "&node=" + HttpUtility.UrlEncode(Request.QueryString["node"]) + "&tabid=" + Request.QueryString["tabid"] + "&");

            dl_photo.DataSource = dsp;
            dl_photo.DataBind();
        }

        protected void dl_photo_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Only item and alternating item rows carry data and the audit panel. The panel shows
            // just when the node needs auditing.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataRowView rowview = e.Item.DataItem as DataRowView;
                Panel pnl_audit = e.Item.FindControl("pnl_audit") as Panel;
                if (needaudit)
                {
                    pnl_audit.Visible = true;
                }
                else
                {
                    pnl_audit.Visible = false;
                }
            }
        }
    }
}
