/*
 * Admin grid page over portal_photoes. Each row carries its item id in the Text of checkbox
 * CheckBox1. The handlers read the grid's current rows to delete the checked photos, save each
 * row's order value, or make one photo its group's top photo. GetId turns the checked rows into
 * the id list used by the delete. The row-bound handler renders the istop flag. On the first
 * request, CheckRight, Reback and Bind run in that order.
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
 

namespace Portal.Portal
{
    public class DeletePhoto : AdminWritePage
    {
        protected HtmlForm form1;
        protected Button Button1;
        protected Button Button3;
        protected Button Button2;
        protected GridView GridView1;
        protected SqlDataSource SqlDataSource1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {

                CheckRight();
                Reback();
                Bind();
            }
        }

        public void Bind()
        {
          
        }

        protected void Button2_Click(object sender, EventArgs e)
        {

            string ids = GetId();
            // An empty list means no row was checked, so nothing is deleted.
            if (ids == "")
            {
                return;
            }
            string sql = " delete from portal_photoes   where itemid in(" + ids + ")";
            DBHelper.Instance.ExeNonquery(sql);

            GridView1.DataBind();

        }

        public string GetId()
        {

            string idStr = "";
            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                if (((CheckBox)GridView1.Rows[i].FindControl("CheckBox1")).Checked == true)
                {

                    string itemid = ((CheckBox)GridView1.Rows[i].FindControl("CheckBox1")).Text;
                    // Each id goes through int.Parse, so the list holds integers only. For
                    // example, rows with ids 3 and 7 checked give "3,7,", which the trailing-comma
                    // trim below turns into "3,7".
                    idStr = idStr + int.Parse(itemid) + ",";

                }
            }
            if (idStr.StartsWith(","))
            {
                idStr = idStr.Substring(1, idStr.Length - 1);
            }
            if (idStr.EndsWith(","))
            {
                idStr = idStr.Substring(0, idStr.Length - 1);
            }
            return idStr;

        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Label lbl_istop = e.Row.FindControl("lbl_istop") as Label;
                DataRowView dr = e.Row.DataItem as DataRowView;

                // An istop of "1" renders a red 是. Any other value, including a null column,
                // renders 否.
                if (dr["istop"].ToString() == "1")
                {
                    lbl_istop.Text = "<font color=red>是</font>";
                }

                else
                {
                    lbl_istop.Text = "否";

                }
            }
        }

        protected void projorder_Click(object sender, EventArgs e)
        {

            string sqlstr = "";
            foreach (GridViewRow gRow in GridView1.Rows)
            {
                // One statement per grid row is appended to a single batch. Every int.Parse runs
                // while the batch is built, so a non-numeric order box throws before any update
                // executes. Two rows give, for example, "update ... orderid=2 where itemid=5 ;
                // update ... orderid=1 where itemid=9 ; ".
                sqlstr = sqlstr + @" update portal_photoes set orderid=" + int.Parse(((TextBox)gRow.Cells[3].FindControl("projOrderId")).Text)
                        + " where itemid="+ int.Parse(((CheckBox)gRow.Cells[0].FindControl("CheckBox1")).Text)+" ; ";


            }
            DBHelper.Instance.ExeNonquery(sqlstr);
            Helper.ResultRefresh(this, "更新成功");
        }
        protected void updatedefault_Click(object sender, EventArgs e)
        {

            string sqlstr = "";

            bool haschecked = false;
            string id = "";
            string groupid = "";
            // Only the first checked row counts, because the loop breaks there.
            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                if (((CheckBox)GridView1.Rows[i].FindControl("CheckBox1")).Checked == true)
                {
                    haschecked = true;
                    id = ((CheckBox)GridView1.Rows[i].FindControl("CheckBox1")).Text ;
                    groupid = ((Label)GridView1.Rows[i].FindControl("lbl_group")).Text;
                    break;

                }       
            }

            if (haschecked)
            {
                // The whole group's istop is cleared before it is set on the chosen item, which
                // leaves that item as the group's only top photo. In the reverse order, the
                // clearing statement would undo the new flag.
                sqlstr = " update portal_photoes set istop=0 where groupid=" + int.Parse(groupid) + "; update portal_photoes set istop=1 where itemid=" + int.Parse(id);

                DBHelper.Instance.ExeNonquery(sqlstr);
                Helper.ResultRefresh(this, "更新成功");
            }
        }
    }
}
