/*
 * Message-board form. Page_Load reads the message settings on every request. On the first request
 * only, it also fills the category list and chooses which captcha panel and editor to show.
 * Button1_Click checks the category and the captcha and stores the message through
 * MessageHelper.InsertMessage. It then emails the category's sendto address when one is set and
 * reports whether the message awaits audit.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Zalvatro.Web.Portal
{
    public class WriteMessage : Basepage
    {
        string moduleid = "0";
        string NeedAudit;
        string UseSecurityCode;
        string UseHtmlCode;

        protected Panel pnlmessage;
        protected RadioButtonList lytype;
        protected TextBox username;
        protected TextBox mobile;
        protected TextBox email;
        protected TextBox title;
        protected Dotnet.Controls.HtmlEdit content;
        protected TextBox content_2;
        protected Panel pnlyzm;
        protected HtmlInputText VerifyCode;
        protected Button Button1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The three settings live in fields that do not survive between requests, so they are
            // reloaded on postbacks too, where Button1_Click reads them.
            global::Portal.BLL.MessageHelper.MessageConfig(pnlmessage, out NeedAudit, out UseSecurityCode, out UseHtmlCode);

            if (!Page.IsPostBack)
            {

                global::Portal.BLL.MessageHelper.BindCat(pnlmessage, lytype);

                moduleid = Request.QueryString["mid"];

                if (UseSecurityCode == "1")
                {
                    pnlyzm.Visible = true;
                }
                else
                {
                    pnlyzm.Visible = false;
                }

                // A UseHtmlCode of "1" shows the rich editor content, otherwise the plain box
                // content_2. Button1_Click reads the text from the same control by the same test.
                if (UseHtmlCode == "1")
                {
                    content.Visible = true;
                    content_2.Visible = false;

                }
                else
                {
                    content.Visible = false;
                    content_2.Visible = true;
                }

            }
        }


        protected void Button1_Click(object sender, EventArgs e)
        {
            if (lytype.SelectedIndex == -1)
            {
                Helper.Result(this, "请选择留言类型");
                return;

            }
            else
            {

                if (UseSecurityCode == "1")
                {
                    // The comparison ignores case. A missing session value does not match a typed
                    // code, so the message is rejected.
                    if (string.Compare(Session["yzmcode"] as string, VerifyCode.Value, true) != 0)
                    {
                        RegisterClientScriptBlock("err1", "<script>alert('验证码错误!')</script>");
                        return;
                    }
                }
                string name = username.Text;
                string message = "";
                if (UseHtmlCode == "1")
                {
                    message = content.Text;
                }
                else
                {
                    message = content_2.Text;

                }
                string mobile_1 = mobile.Text;
                string title_1 = title.Text;
                string email_1 = email.Text;
                string ip1 = Request.UserHostAddress;
                // createdate is the server's local time, formatted as text in the current culture.
                string createdate = System.DateTime.Now.ToString();
                string mtype = "0";
                if  (lytype.SelectedIndex!=-1)
                {
                   mtype=lytype.SelectedItem.Value;
                }
                
                global::Portal.BLL.MessageHelper.InsertMessage(0, title_1, message, createdate, name, mobile_1, email_1, ip1, mtype);

                //留言提醒
                string sql = "select sendto from portal_messagecat where id=" + int.Parse(lytype.SelectedItem.Value);
                // The category's sendto column is the notification address; null, DBNull or an
                // empty value skips the mail.
                object sendto = DBHelper.Instance.ExeScalar(sql);
                if (sendto == null || sendto==System.DBNull.Value)
                {

                }
                else
                {
                    if (sendto.ToString()!="")
                    {
                        // Mail errors are swallowed, so a failed notification still ends with the
                        // success message for the already saved entry.
                        try	{  Helper.Sendmail(sendto.ToString(), "有人给您留言:" + title_1, message); 	}
                        catch {  }
                    }
                }



                // Here NeedAudit only changes the wording shown, because the insert call above
                // does not receive it.
                if (NeedAudit == "1")
                {
                    Helper.Result(this, "您的留言发布成功，但是需要审核后才会对我公开"); 

                }
                else
                {
                    Helper.Result(this, "您的留言发布成功 ");  
                
                }
                Helper.Refresh("portal_messages_");
            }
        }

      

    }

}
