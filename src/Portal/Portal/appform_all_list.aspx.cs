/*
 * Admin list of application records in survery_lists, with bulk actions on the ids the client
 * posts in the hf_ids field. The delete action sets isdelete, and the full and not-full actions
 * set isfull. Each action runs only after the id string passes IsIdList, then rebinds the grid and
 * shows a result. auditstatus formats a row's status as coloured text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

namespace Portal.Portal
{
    public class appform_all_list : Basepage
    {
        protected global::Portal.UserControls.Menu Menu1;
        protected TextBox txt_username;
        protected TextBox txt_orderno;
        protected TextBox txt_title;
        protected Button btn_search;
        protected Button btn_del;
        protected Button btn_isfull;
        protected Button btn_isnotfull;
        protected GridView GridView1;
        protected SqlDataSource SqlDataSource1;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Returns a label only when process is 1: status 1 gives green 'agree', -1 gives red
        /// 'reject', and 0 gives black 'in progress'; any other combination gives '--'.
        /// </summary>
        public string auditstatus(object status, object process)
        {
            if (process.ToString() == "1")
            {
                if (status.ToString() == "1") return "<font color=green>同意</font>";
                if (status.ToString() == "-1") return "<font color=red>拒绝</font>";
                if (status.ToString() == "0") return "<font color=black>处理中</font>";
            }
            return "--";
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // The clicked button's CommandArgument becomes the isfull value written by the update.
            string isfull = ((Button)sender).CommandArgument;
            string hf_ids= Request["hf_ids"];
            // Strips one leading and one trailing comma, so ',3,7,' becomes '3,7' before
            // validation.
            if (hf_ids.StartsWith(","))
            {
                hf_ids = hf_ids.Substring(1, hf_ids.Length - 1);
            }
            if (hf_ids.EndsWith(","))
            {
                hf_ids = hf_ids.Substring(0, hf_ids.Length - 1);
            }

            // An empty or non-numeric list stops here with no update.
            if (hf_ids == "" || !IsIdList(hf_ids)) return;

            string sql = " update survery_lists set isfull=" + isfull + " where id in(" + hf_ids + ")";
            DBHelper.Instance.ExeNonquery(sql);

        }
        protected void Button3_Click(object sender, EventArgs e)
        {


        }

        protected void btn_del_Click(object sender, EventArgs e)
        {
            // Unlike Button1_Click, commas are not trimmed here, so a value such as ',3,7' fails
            // IsIdList and nothing happens.
            string hfids = Request["hf_ids"] ;
            if (hfids == "" || !IsIdList(hfids)) return;
            string sql = "  update survery_lists set isdelete=1   where id in (" + hfids + ")  ";
            DBHelper.Instance.ExeNonquery(sql);
            GridView1.DataBind();
            Helper.Result(this, "操作成功");
        }

        protected void btn_isfull_Click(object sender, EventArgs e)
        {
            isfull("1");
        }

        protected void btn_isnotfull_Click(object sender, EventArgs e)
        {
            isfull("0");
        }
        /// <summary>
        /// Shared by both full buttons: '1' marks the listed records full and '0' clears the flag.
        /// The posted list must already be bare ids.
        /// </summary>
        public void isfull(string isfull)
        {
            string hfids = Request["hf_ids"];
            if (hfids == "" || !IsIdList(hfids)) return;
            string sql = "  update survery_lists set isfull=" + isfull + "  where id in (" + hfids + ")  ";
            DBHelper.Instance.ExeNonquery(sql);
            GridView1.DataBind();
            Helper.Result(this, "操作成功");
        }

        private static bool IsIdList(string ids)
        {
            // Accepts digits separated by commas, with optional whitespace, for example ' 3, 7
            // ,12'. It rejects empty strings, leading or trailing commas, and any non-digit
            // content.
            return ids != null && System.Text.RegularExpressions.Regex.IsMatch(ids, @"^\s*\d+\s*(,\s*\d+\s*)*$");
        }

    }
}
