/*
 * Admin page that, on a button click, deletes one message and every row whose pid points to it in
 * a single batch. It then tells the user the change may take a few minutes to show because of
 * caching.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Portal.Portal
{
    public class Deletemessage : AdminWritePage
    {
        protected Button Button1;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            string id = int.Parse(Request.QueryString["itemid"]).ToString();
            string sql = "";
            sql = " delete from portal_messages  where itemid=" + id + "; delete from portal_messages where pid=" + id + "";
            DBHelper.Instance.ExeNonquery(sql);
            Helper.Result(this, "删除成功，系统缓存，可能需要等几分钟才会显示");
        }
    }
}
