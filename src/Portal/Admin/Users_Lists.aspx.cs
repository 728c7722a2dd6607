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
        public string _sql = "";

        protected void btn_addbatch_Click(object sender, EventArgs e)
        {
            int num;
            string str = "";
            string s = "";
            string str3 = "";
            string str4 = "";
            string str5 = "";
            string str6 = "";
            string str7 = "";
            string str8 = "";
            for (num = 1; num < this.Table1.Rows.Count; num++)
            {
                str = ((TextBox) this.Table1.Rows[num].Cells[0].Controls[0]).Text;
                s = ((TextBox) this.Table1.Rows[num].Cells[1].Controls[0]).Text;
                if ((str + s) != "")
                {
                    if ((str == "") || (s == ""))
                    {
                        Helper.Result(this, "登录名或者密码无法为空");
                        return;
                    }
                }
            }
            for (num = 1; num < this.Table1.Rows.Count; num++)
            {
                str = ((TextBox) this.Table1.Rows[num].Cells[0].Controls[0]).Text;
                s = ((TextBox) this.Table1.Rows[num].Cells[1].Controls[0]).Text;
                str3 = ((TextBox) this.Table1.Rows[num].Cells[2].Controls[0]).Text;
                str4 = ((TextBox) this.Table1.Rows[num].Cells[3].Controls[0]).Text;
                str5 = ((TextBox) this.Table1.Rows[num].Cells[4].Controls[0]).Text;
                str6 = ((TextBox) this.Table1.Rows[num].Cells[5].Controls[0]).Text;
                str7 = ((TextBox) this.Table1.Rows[num].Cells[6].Controls[0]).Text;
                if ((str + s) != "")
                {
                    s = Helper.Encrypt(s);
                    str8 = str8 + " if(not exists(select * from users_users where username='" + EscapeSql(str) + @"' ))
                               begin  insert into users_users(username,password,displayname,tel,email,Department, staffcode, avtor,createdate,lastlogin)
                               values(N'" + EscapeSql(str) + "','" + EscapeSql(s) + "','" + EscapeSql(str3) + "','" + EscapeSql(str6) + "','" + EscapeSql(str5) + "', '" + EscapeSql(str4) + "', '" + EscapeSql(str7) + "','images/avtor.jpg', getdate(), getdate()); end  ";
                }
            }
            if (str8 != "")
            {
                DBHelper.Instance.ExeNonquery(str8);
                Helper.Result(this, "操作成功", "Users_Lists.aspx");
            }
        }

        protected void btn_del_Click(object sender, EventArgs e)
        {
            string str = "";
            string str2 = base.Request["hf_ids"];
            if (str2 != "" && IsIdList(str2))
            {
                str = str + " delete from users_users   where uid in (" + str2 + ")  ";
                if (str != "")
                {
                    DBHelper.Instance.ExeNonquery(str);
                    this.GridView1.DataBind();
                    Helper.Result(this, "操作成功");
                }
            }
        }

        protected void btn_export_Click(object sender, EventArgs e)
        {
            this._sql = " SELECT [uid], [username], [displayname], [Tel], [email], [StaffCode], [Office], [Department] FROM [users_users] where 1=1";
            if (this.txtsearchname.Text != "")
            {
                this._sql = this._sql + "  and  username+displayname like N'%" + EscapeSql(this.txtsearchname.Text) + "%' ";
            }
            if (this.ddl_dept.SelectedItem.Value != "")
            {
                this._sql = this._sql + " and department='" + EscapeSql(this.ddl_dept.SelectedItem.Value) + "'";
            }
            this._sql = this._sql + "   ORDER BY [uid] DESC ";
            DataSet set = DBHelper.Instance.ExeDataSet(this._sql);
            if (set != null)
            {
                Helper.ToExcelByDataTable(set.Tables[0], HttpContext.Current.Response, "UserList");
            }
        }

        public void GenerateTable(int numrows, int numcells, HtmlTable tb)
        {
            int num = 0;
            for (int i = 0; i < numrows; i++)
            {
                HtmlTableRow row = new HtmlTableRow();
                num++;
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
            this.GenerateTable(8, 7, this.Table1);
            if (!base.Page.IsPostBack)
            {
                DataSet set = DBHelper.Instance.ExeDataSet(" select catname from users_dept order by orderid asc, catname asc ");
                this.ddl_dept.DataSource = set;
                this.ddl_dept.DataTextField = "catname";
                this.ddl_dept.DataValueField = "catname";
                this.ddl_dept.DataBind();
            }
        }

        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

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
