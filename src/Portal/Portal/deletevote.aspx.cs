/*
 * Deletes one survery_defineactive row on a button click, using rules taken from the portal_pages
 * row for treeid. When that page needs audit, only a power user may delete, and any id is allowed.
 * Otherwise, the delete is limited to rows whose uid is the current user's.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

namespace Portal.Portal
{
    public class deletevote : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Button del;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void del_Click(object sender, EventArgs e)
        {
            string treeid = Request.QueryString["treeid"];
            string id = Request.QueryString["id"];
            // A treeid with no portal_pages row leaves Rows empty, so the index below throws.
            DataSet ds = DBHelper.Instance.ExeDataSet (" select needaudit, ispublic from portal_pages where id=" + int.Parse(treeid));
            bool needaudit = ds.Tables[0].Rows[0]["needaudit"].ToString() == "1" ? true : false;
            bool ispublic = ds.Tables[0].Rows[0]["ispublic"].ToString() == "1" ? true : false;
            string sql ="";
            if (needaudit)
            {
                if (PortalHelper.ispoweruser)
                {
                    sql = " delete from survery_defineactive where id=" + int.Parse(id);
                    DBHelper.Instance.ExeNonquery(sql);
                    
                }
                else
                {
                    // The refusal message is shown and nothing is deleted.
                    Helper.Result(this, "无权删除");
                }
            }
            else
            {
                // Because of the uid condition, a request for another user's row deletes nothing
                // and shows no message.
                sql = " delete from survery_defineactive where id=" + int.Parse(id) + " and uid=" + UserHelper.GetUserId;
                DBHelper.Instance.ExeNonquery(sql);
 
            }
        }
    }
}
