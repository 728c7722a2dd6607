/*
 * Lets an approver act on one application. The first load finds the latest log entry that sends
 * this item and tree id to the current user, and keeps its id and the applicant's uid and email in
 * hidden fields; with no such entry, the submit buttons are disabled. Submitting marks the user's
 * entries as processed and adds a log line. A button whose CommandArgument is 'finished' also
 * writes the chosen value into the form table's auditstatus and shows success; the other button
 * redirects to choosing the next approver.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Portal.Portal.audit
{
    public class Audit : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected RadioButtonList rbl_audit;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected TextBox txt_notes;
        protected HiddenField hf_logid;
        protected HiddenField hf_appuid;
        protected HiddenField hf_appemail;
        protected Button btn_submit;
        protected Button btn_submit_2;
        protected CheckBox cb_sendmail;

        public string itemid="0";
        public string treeid="0";
        public int uid = 0;
        string username = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            uid  = UserHelper.GetUserId;
            username =UserHelper.GetUserName;
            if (Request.QueryString["id"] != null)
            {
                // Parsing and converting back to a string keeps only a valid integer in itemid; a
                // non-numeric value throws.
                itemid = int.Parse(Request.QueryString["id"]).ToString();
            }
            if (Request.QueryString["treeid"] != null)
            {
                treeid = int.Parse(Request.QueryString["treeid"]).ToString();
            }
            if (!IsPostBack)
            {
                string sql ="";
                string logid="";
                string isprocess ="";
                // Ordered newest first, so row 0 is the latest request to this user for the item.
                sql = " select   id,  isprocess ,fromid from Portal_page_audit_log where itemid=" + itemid + "   and treeid=" + treeid + " and  toid=" + uid + " order by id desc ";
                DataSet ds = DBHelper.Instance.ExeDataSet(sql);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    hf_appuid.Value = ds.Tables[0].Rows[0]["fromid"].ToString();
                    // The applicant is the fromid of that entry, and their email is kept for the
                    // result mail.
                    hf_appemail.Value = (DBHelper.Instance.ExeScalar(" select email from users_users where uid=" + hf_appuid.Value)).ToString();
                    hf_logid.Value = logid =ds.Tables[0].Rows[0]["id"].ToString(); 
                    isprocess = ds.Tables[0].Rows[0]["isprocess"].ToString();
                }

                // An empty logid means no log entry addresses this user, so both buttons are
                // disabled and the load stops here.
                if (logid== "")
                {
                    btn_submit.Enabled=false; 
                    btn_submit_2.Enabled=false;
                    Helper.Result(this, "您无权审批本假单");
                    return;
                }
                // An entry that is already processed only shows a message; the buttons stay
                // enabled.
                if (isprocess == "1") {
                    Helper.Result(this, "您已经审批过此申请");
                }
            }
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // SelectedIndex -1 means nothing was chosen, so the handler stops before any update.
            if (rbl_audit.SelectedIndex == -1)
            {
                Helper.Result(this, "请选择审批项");
                return;
            }
            bool isfinished =false;
            string itemText = rbl_audit.SelectedItem.Text;
            string itemValue = rbl_audit.SelectedItem.Value;
            string notes = txt_notes.Text ;
            string sql ="";
            // Marks every entry for this item, tree and user as processed, not only the entry
            // saved in hf_logid.
            sql = " update portal_page_audit_log set isprocess=1 where   itemid=" + itemid + "   and treeid=" + treeid + " and  toid=" + uid + "";
            DBHelper.Instance.ExeNonquery(sql);
            LogHelper.InsertLog(itemid, treeid, UserHelper.GetUserName, UserHelper.GetUserName + "审批" + itemText + "了该申请,留言为：" + notes, "审批" + itemText, uid.ToString (), hf_appuid.Value);

            // Only a button whose CommandArgument is 'finished' closes the approval; any other
            // button leaves auditstatus unchanged.
            if (((Button)sender).CommandArgument == "finished")
            {
                isfinished = true;
            }
            if (isfinished)
            {
                sql = " update portal_page_audit_log set isprocess=1 where itemid=" + itemid + "   and treeid=" + treeid + " and  toid=" + uid + "";
                DBHelper.Instance.ExeNonquery(sql);
                // The backing table is looked up from v_portalpage so that the selected radio
                // value is written to that table's auditstatus.
                string tablename = (DBHelper.Instance.ExeScalar(" select tablename from v_portalpage where id=" + itemid + " and treeid=" + treeid)).ToString();
                sql = " update " + tablename + " set auditstatus=" + itemValue + " where id=" + itemid;
                DBHelper.Instance.ExeNonquery(sql);
            }
            else
            {
                sql = " update portal_page_audit_log set isprocess=1 where itemid=" + itemid + "   and treeid=" + treeid + " and  toid=" + uid + "";
                DBHelper.Instance.ExeNonquery(sql);
            }
            if (Helper.IsSendmail)
            {
                if (cb_sendmail.Checked)
                {
                    string subject = "审批结果通知:您申请的ID为" + itemid + "的申请已经被审批" + itemText;
                    string body = "具体请访问门户网站";
                    // Mail goes to the applicant address saved at first load, and only when both
                    // the global switch and the checkbox allow it.
                    Helper.Sendmail(hf_appemail.Value, subject, body);
                }
            }
            if (isfinished)
            {
                Helper.Result(this, "操作成功");
            }
            else
            {
                // When the approval is not finished, the user is sent on to pick further approvers
                // for the same item and tree.
                Response.Redirect("appform_auditpeople.aspx?id=" + itemid + "&treeid=" + treeid);
            }
        }
    }
}
