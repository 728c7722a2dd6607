/*
 * Lists users in a grid, exports a filtered list to Excel, deletes checked users, and adds several
 * users at once from a table of text boxes. Page_Load rebuilds that text-box table on every
 * request, so the boxes exist again when the posted text is restored and the batch-add handler can
 * read what was typed. The department drop-down is filled from users_dept only on the first
 * request. Text placed into SQL goes through EscapeSql, and id lists are checked with IsIdList.
 */
namespace Vote.Admin
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class Users_Lists : Page
    {
        protected DropDownList ddl_dept;
        protected TextBox txtsearchname;
        protected Button btn_search;
        protected LinkButton btn_del;
        protected LinkButton btn_export;
        protected HtmlTable Table1;
        protected Button btn_addbatch;
        protected GridView GridView1;
        protected SqlDataSource SqlDataSource1;
        /// <summary>
        /// Holds the export query that btn_export_Click builds.
        /// </summary>
        public string _sql = "";

        protected void btn_addbatch_Click(object sender, EventArgs e)
        {
            int row;
            string userName = "";
            string password = "";
            string displayName = "";
            string department = "";
            string email = "";
            string tel = "";
            string staffCode = "";
            string sql = "";
            // First pass checks every row before anything is written. A row with only one of login
            // name and password filled stops the whole batch with a message, while a fully empty
            // row is ignored. The first row of the table is skipped in both passes.
            for (row = 1; row < this.Table1.Rows.Count; row++)
            {
                // Cell 0 holds the login name and cell 1 the password, each as the single TextBox
                // that GenerateTable placed there.
                userName = ((TextBox) this.Table1.Rows[row].Cells[0].Controls[0]).Text;
                password = ((TextBox) this.Table1.Rows[row].Cells[1].Controls[0]).Text;
                if ((userName + password) != "")
                {
                    if ((userName == "") || (password == ""))
                    {
                        Helper.Result(this, "登录名或者密码无法为空");
                        return;
                    }
                }
            }
            for (row = 1; row < this.Table1.Rows.Count; row++)
            {
                userName = ((TextBox) this.Table1.Rows[row].Cells[0].Controls[0]).Text;
                password = ((TextBox) this.Table1.Rows[row].Cells[1].Controls[0]).Text;
                displayName = ((TextBox) this.Table1.Rows[row].Cells[2].Controls[0]).Text;
                department = ((TextBox) this.Table1.Rows[row].Cells[3].Controls[0]).Text;
                email = ((TextBox) this.Table1.Rows[row].Cells[4].Controls[0]).Text;
                tel = ((TextBox) this.Table1.Rows[row].Cells[5].Controls[0]).Text;
                staffCode = ((TextBox) this.Table1.Rows[row].Cells[6].Controls[0]).Text;
                if ((userName + password) != "")
                {
                    // The password is passed through Helper.Encrypt before it goes into the
                    // insert.
                    password = Helper.Encrypt(password);
                    // Each filled row adds its own IF NOT EXISTS block, and all blocks run as one
                    // batch. A login name already in users_users is skipped silently, so two new
                    // names plus one existing name insert two rows. New rows get images/avtor.jpg
                    // as avatar and the current time as both creation and last-login date.
                    sql = sql + " if(not exists(select * from users_users where username='" + EscapeSql(userName) + @"' ))
                               begin  insert into users_users(username,password,displayname,tel,email,Department, staffcode, avtor,createdate,lastlogin)
                               values(N'" + EscapeSql(userName) + "','" + EscapeSql(password) + "','" + EscapeSql(displayName) + "','" + EscapeSql(tel) + "','" + EscapeSql(email) + "', '" + EscapeSql(department) + "', '" + EscapeSql(staffCode) + "','images/avtor.jpg', getdate(), getdate()); end  ";
                }
            }
            // When every row is empty, nothing runs and no message appears.
            if (sql != "")
            {
                DBHelper.Instance.ExeNonquery(sql);
                Helper.Result(this, "操作成功", "Users_Lists.aspx");
            }
        }

        protected void btn_del_Click(object sender, EventArgs e)
        {
            string sql = "";
            string ids = base.Request["hf_ids"];
            // The ids go straight into the IN clause, so deletion happens only for a
            // comma-separated integer list. The grid is rebound afterwards so removed users
            // disappear.
            if (ids != "" && IsIdList(ids))
            {
                sql = sql + " delete from users_users   where uid in (" + ids + ")  ";
                if (sql != "")
                {
                    DBHelper.Instance.ExeNonquery(sql);
                    this.GridView1.DataBind();
                    Helper.Result(this, "操作成功");
                }
            }
        }

        protected void btn_export_Click(object sender, EventArgs e)
        {
            // Starting from WHERE 1=1 lets each optional filter be appended with AND.
            this._sql = " SELECT [uid], [username], [displayname], [Tel], [email], [StaffCode], [Office], [Department] FROM [users_users] where 1=1";
            if (this.txtsearchname.Text != "")
            {
                // The search runs against user name and display name joined together, so with
                // username "ab" and displayname "cd" a search for "bc" also matches.
                this._sql = this._sql + "  and  username+displayname like N'%" + EscapeSql(this.txtsearchname.Text) + "%' ";
            }
            // An empty drop-down value leaves the department filter out.
            if (this.ddl_dept.SelectedItem.Value != "")
            {
                this._sql = this._sql + " and department='" + EscapeSql(this.ddl_dept.SelectedItem.Value) + "'";
            }
            this._sql = this._sql + "   ORDER BY [uid] DESC ";
            DataSet set = DBHelper.Instance.ExeDataSet(this._sql);
            if (set != null)
            {
                // Only the first table of the result is exported, under the name UserList.
                Helper.ToExcelByDataTable(set.Tables[0], HttpContext.Current.Response, "UserList");
            }
        }

        /// <summary>
        /// Adds numrows rows of numcells cells, each holding one TextBox whose CssClass is "txt"
        /// plus its column index, e.g. txt0 to txt6 for seven columns.
        /// </summary>
        public void GenerateTable(int numrows, int numcells, HtmlTable tb)
        {
            for (int i = 0; i < numrows; i++)
            {
                HtmlTableRow row = new HtmlTableRow();
                for (int j = 0; j < numcells; j++)
                {
                    HtmlTableCell cell = new HtmlTableCell();
                    TextBox child = new TextBox {
                        CssClass = "txt" + j
                    };
                    cell.Controls.Add(child);
                    row.Cells.Add(cell);
                }
                tb.Rows.Add(row);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Seven columns match cells 0 to 6, which btn_addbatch_Click reads in each row.
            this.GenerateTable(8, 7, this.Table1);
            if (!base.Page.IsPostBack)
            {
                // Department names serve as both text and value, so the export filter compares
                // that name with users_users.department.
                DataSet set = DBHelper.Instance.ExeDataSet(" select catname from users_dept order by orderid asc, catname asc ");
                this.ddl_dept.DataSource = set;
                this.ddl_dept.DataTextField = "catname";
                this.ddl_dept.DataValueField = "catname";
                this.ddl_dept.DataBind();
            }
        }

        /// <summary>
        /// Doubles each single quote so the text stays inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// True only for a non-empty string whose comma-separated parts all parse as integers.
        /// </summary>
        private static bool IsIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return false;
            }
            foreach (string id in ids.Split(','))
            {
                int number;
                if (!int.TryParse(id, out number))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
