/*
 * Serves as the single form for adding, editing or deleting one user. The id query value is read
 * into uid on every request, postbacks included, before click handlers run, which is how update
 * and delete know their target. With no positive id, the first load shows only Add and an editable
 * login name. Otherwise it loads the user with UsersHelper.GetUserInfoById, fills the fields, and
 * shows Update and Delete instead. Results are reported with Helper.Result or
 * Helper.ResultRefresh.
 */
namespace Vote.Admin
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class Users_EditUser : Page
    {
        protected TextBox email;
        protected Button del;
        protected TextBox fax;
        protected CheckBox cb_ismgr;
        protected CheckBox cb_issec;
        protected CheckBox cb_isstaff;
        protected DropDownList ddl_sex;
        protected Button @add;
        protected TextBox image_big;
        protected TextBox image_small;
        protected Literal lt_dept;
        protected TextBox office;
        protected TextBox password;
        protected TextBox tel;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected TextBox txt_department;
        protected TextBox txt_displayname;
        protected TextBox txt_intro;
        protected TextBox txt_staffcode;
        protected TextBox txt_title;
        protected TextBox username;
        protected Button update;
        /// <summary>
        /// Id of the user being edited; it stays 0 when the query has no id, and that value selects
        /// add mode.
        /// </summary>
        public int uid = 0;

        protected void add_Click(object sender, EventArgs e)
        {
            // AddUser returns the new id. Zero or less is reported as a login name that already
            // exists, while success refreshes the page.
            int newUid = UsersHelper.AddUser(this.username.Text, this.password.Text, this.txt_displayname.Text, this.office.Text, this.fax.Text, this.tel.Text, this.email.Text, this.txt_department.Text, this.image_small.Text, this.ddl_sex.SelectedItem.Value, this.txt_title.Text, this.txt_staffcode.Text, this.txt_intro.Text);
            if (newUid > 0)
            {
                Helper.ResultRefresh(this, "添加成功");
            }
            else
            {
                Helper.Result(this, "用户名存在");
            }
        }

        protected void del_Click(object sender, EventArgs e)
        {
            // uid was set from the query in Page_Load, which runs before this handler, so the user
            // deleted is the one named in the URL.
            UsersHelper.DeleteUser(this.uid);
            base.Response.Redirect("Users_Lists.aspx");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (base.Request.QueryString["id"] != null)
            {
                // int.Parse throws on non-numeric text, so an id given in the query must be an
                // integer.
                this.uid = int.Parse(base.Request.QueryString["id"]);
            }
            ConfHelper.SetPopDept(this.lt_dept);
            if (!base.Page.IsPostBack)
            {
                // Zero or a negative id means a new user: only Add is shown and the login name can
                // be typed.
                if (this.uid <= 0)
                {
                    this.update.Visible = false;
                    this.del.Visible = false;
                    this.add.Visible = true;
                    this.username.ReadOnly = false;
                }
                else
                {
                    // For an existing user the login name is read-only; only the other fields can
                    // be edited.
                    this.username.ReadOnly = true;
                    this.update.Visible = true;
                    this.del.Visible = true;
                    this.add.Visible = false;
                    DataTable userInfoById = UsersHelper.GetUserInfoById(this.uid);
                    // If no row matches the id, the fields stay empty while Update and Delete
                    // remain visible.
                    if (userInfoById.Rows.Count > 0)
                    {
                        DataRow row = userInfoById.Rows[0];
                        this.username.Text = row["username"].ToString();
                        this.email.Text = row["email"].ToString();
                        this.txt_department.Text = row["department"].ToString();
                        this.txt_displayname.Text = row["displayname"].ToString();
                        this.tel.Text = row["tel"].ToString();
                        this.fax.Text = row["fax"].ToString();
                        this.office.Text = row["office"].ToString();
                        this.txt_title.Text = row["title"].ToString();
                        this.txt_staffcode.Text = row["staffcode"].ToString();
                        this.image_small.Text = row["avtor"].ToString();
                        this.txt_intro.Text = row["intro"].ToString();
                        // Each flag box is checked only when the stored value's text is exactly
                        // "1".
                        this.cb_issec.Checked = row["issec"].ToString() == "1";
                        this.cb_ismgr.Checked = row["ismgr"].ToString() == "1";
                        this.cb_isstaff.Checked = row["isstaff"].ToString() == "1";
                        // FindByValue returns null when the stored sex value is not in the list;
                        // the empty catch keeps the page loading with the list's default choice.
                        try
                        {
                            this.ddl_sex.Items.FindByValue(row["sex"].ToString()).Selected = true;
                        }
                        catch
                        {
                        }
                        // Both script arguments are the same image path, passed through
                        // JavaScriptStringEncode so quotes in it are escaped inside the script
                        // literal.
                        base.Page.RegisterStartupScript("initimg", "<script>ResetImg('" + HttpUtility.JavaScriptStringEncode(this.image_small.Text) + "','" + HttpUtility.JavaScriptStringEncode(this.image_small.Text) + "');</script>");
                    }
                }
            }
        }

        protected void update_Click(object sender, EventArgs e)
        {
            // Both branches make the same UpdateUser call; only the message differs when
            // Helper.IsUseAd is true.
            if (Helper.IsUseAd)
            {
                UsersHelper.UpdateUser(this.uid, this.username.Text, this.password.Text, this.email.Text, this.txt_department.Text, this.txt_displayname.Text, this.tel.Text, this.fax.Text, this.office.Text, this.txt_title.Text, this.txt_staffcode.Text, this.image_small.Text, this.ddl_sex.SelectedItem.Value, this.txt_intro.Text);
                Helper.Result(this, "更新成功，但是在AD模式下，系统会再用户下次登陆时，重新从服务器上获取用户资料");
            }
            else
            {
                UsersHelper.UpdateUser(this.uid, this.username.Text, this.password.Text, this.email.Text, this.txt_department.Text, this.txt_displayname.Text, this.tel.Text, this.fax.Text, this.office.Text, this.txt_title.Text, this.txt_staffcode.Text, this.image_small.Text, this.ddl_sex.SelectedItem.Value, this.txt_intro.Text);
                Helper.Result(this, "更新成功");
            }
        }
    }
}
