/*
 * Sends an application record to one or more approvers. On submit, the record's process flag is
 * set and the form title is read. Each name from the approver box then gets a log entry, an
 * optional mail with links to the approval page and the waiting list, and an ispass value of -2 in
 * the form's backing table row. Names may be separated by ASCII or full-width commas or
 * semicolons. The record id and tree id are parsed from the query string on every load.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

namespace Portal.Portal
{
    public class auditpeople : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected TextBox txt_auditpeople;
        protected HiddenField hf_uid;
        protected TextBox txt_comm;
        protected CheckBox cb_sendmail;
        protected Button btnsubmit;

        public int itemid = 0;
        public int treeid = 0;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Both query values are required; a missing or non-numeric value makes int.Parse throw
            // before any handler runs.
            treeid = int.Parse(Request.QueryString["treeid"]);
            itemid =int.Parse(Request.QueryString["id"]);
        }

        protected void btnsubmit_Click(object sender, EventArgs e)
        {
            // Normalises the separators, so 'a，b;c' becomes 'a;b;c'; empty pieces left by doubled
            // separators are skipped below.
            string users = txt_auditpeople.Text.Replace(",", ";").Replace ("，",";").Replace ("；",";");
            // One batch marks the record as in process and selects the form title, which is then
            // used in the log and mail text for every approver.
            string voteTitle = (DBHelper.Instance.ExeScalar(" update survery_lists set process=1 where id=" + itemid +";  select title from survery_defineactive where treeid=" + treeid)).ToString();
            string[] userNames = users.Split(';');

            foreach (string username in userNames)
            {
                if (username != "")
                {
                    SubmitAudit(username, voteTitle);
                }
            }
            // Success is reported even when some names were not found; SubmitAudit shows its own
            // message for each of those.
            Helper.ResultAjax(this, "操作成功");
        }
        /// <summary>
        /// Looks up one approver by username, with quotes doubled. On a match it writes the log,
        /// optionally sends mail, and sets ispass to -2.
        /// </summary>
        public void SubmitAudit(string username　,　string voteTitle){
            DataSet ds = DBHelper.Instance.ExeDataSet(" select * from users_users where username='" + username.Replace("'", "''") + "'");
            if (ds.Tables[0].Rows.Count == 0)
            {
                Helper.Result(this, "没用" + username + "用户");
            }
            else if (ds.Tables[0].Rows.Count > 0)
            {
                string uid = ds.Tables[0].Rows[0]["uid"].ToString();
                string uemail = ds.Tables[0].Rows[0]["email"].ToString();
                string displayname = ds.Tables[0].Rows[0]["displayname"].ToString();
                // hf_uid is overwritten for each approver, so the log entry's target id is the
                // current approver's uid.
                hf_uid.Value = ds.Tables[0].Rows[0]["uid"].ToString();
                string sql ="";
                string commlog = UserHelper.GetUserName + "提交了《" + voteTitle + "》申请，等待" + displayname + "审批，留言：" + txt_comm.Text;
                LogHelper.InsertLog(itemid.ToString(), treeid.ToString(), UserHelper.GetUserName , commlog, "提交审批", UserHelper.GetUserId.ToString(), hf_uid.Value);

                // Mail needs both the global switch and the page's checkbox.
                if (Helper.IsSendmail)
                {
                    if (cb_sendmail.Checked)
                    {
                        string subject = "审批通知:" + UserHelper.GetUserName + " 请求审批ID为" + itemid + "的《" + voteTitle + "》申请";
                        string body = "<div style='font-size:12px; font-family:微软雅黑'>要审批此表单，请单击" + PortalHelper.GetFullUrl("portal/appform_Auditing.aspx?id=" + itemid + "&treeid=" + treeid) + " <br><br> 要查看我的审批列表，请单击 " + PortalHelper.GetFullUrl("portal/appform_waitingaudit.aspx") + "</div>";
                        Helper.Sendmail(uemail, subject, body);
                    }
                }

            
 

                // The table name is looked up from v_portalpage by id and tree id, so the ispass
                // update goes to the table that holds this form; this repeats once per approver.
                string tablename = (DBHelper.Instance.ExeScalar(" select tablename from v_portalpage where id=" + itemid + " and treeid=" + treeid)).ToString();
                sql = " update " + tablename + " set ispass=-2 where id=" + itemid;
                DBHelper.Instance.ExeNonquery(sql);
            }
        }
 

 

    }
}
