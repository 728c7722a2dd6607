/*
 * Admin page that soft-deletes one application record by setting isdelete to 1, matching both id
 * and treeid from the query string. Both values must be integers or the click throws before any
 * update.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Portal.Portal
{
    public class deletepagevote : AdminWritePage
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Button btn_del;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btn_del_Click(object sender, EventArgs e)
        {
            string sql = " update survery_lists set isdelete=1 where id=" + int.Parse(Request.QueryString["id"]) + " and treeid=" + int.Parse(Request.QueryString["treeid"]);
            DBHelper.Instance.ExeNonquery(sql);
            Helper.Result(this, "操作成功");
        }
    }
}
