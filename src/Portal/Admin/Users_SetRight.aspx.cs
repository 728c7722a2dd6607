/*
 * Assigns roles either to one user, given by the id query value, or to several users, given as a
 * comma-separated uids value. For one user, the picker starts with the user's current roles and
 * saving hands the selection to UsersHelper.UpdateUserRoles. For several users, saving only adds
 * role rows that are missing, while reset first deletes all their role rows and then inserts the
 * chosen ones. uid and uids are read from the query on every request, so the click handlers always
 * see them.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Collections;
using System.Data;
using Vote;
using Zalvatro.Controls;
namespace Vote.Admin
{
	public class Users_SetRight : AdmBase
	{


		private int uid = 0;
		private string uids = "";
		private System.Collections.ArrayList userRoles = new System.Collections.ArrayList();
		protected Zalvatro.Controls.ListPicker ctlRoles;
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Label lbl_username;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Button reset;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!string.IsNullOrEmpty(Request.QueryString["id"]))
			{
				uid = int.Parse(Request.QueryString["id"]);
			}

			if (!string.IsNullOrEmpty(Request.QueryString["uids"]))
			{
				uids = Request.QueryString["uids"];
			}

			if (!Page.IsPostBack)
			{
				if (uid>0)
				{
					DataTable dt = UsersHelper.GetUserInfoById(uid);
					if( dt.Rows.Count > 0 )
					{
						DataRow drUserInfo = dt.Rows[0];
						lbl_username.Text = drUserInfo["displayname"].ToString();
					}
					reset.Visible=false;

					ctlRoles.DataSource = UsersHelper.GetAllRoles().DefaultView;
					ctlRoles.DataField="RoleName";
					// GetUserRolesString gives the role names joined by ';', split here to
					// preselect them in the picker.
					ctlRoles.SelectedItems = UsersHelper.GetUserRolesString(uid).Split(';');
					ctlRoles.DataBind();
				}

				if (!string.IsNullOrEmpty(uids))
				{
					// For several users the button asks for confirmation, noting that existing
					// roles are kept.
					Button1.Attributes.Add("onclick","return confirm('更新角色会保留原有角色');");
					reset.Visible=true;
					uids = Request.QueryString["uids"];
					ctlRoles.DataSource = UsersHelper.GetAllRoles().DefaultView;
					ctlRoles.DataField="RoleName";
					ctlRoles.DataBind();

				}


			}
		}


		protected void Button1_Click(object sender, System.EventArgs e)
		{

			// A single user id takes precedence when both id and uids are given.
			if (uid>0)
			{
				UsersHelper.UpdateUserRoles(uid,ctlRoles.SelectedItems);
				Helper.Result(this,"操作成功");

			}
			else
			{
				// uids is placed into the SQL unquoted, so it is used only when it is a
				// comma-separated integer list.
				if (uids!="" && IsIdList(uids))
				{
					string []sel_roles=ctlRoles.SelectedItems;
					string []sel_users =uids.Split(',');
					string sql="";

					foreach(string selrole in sel_roles)
					{
						foreach (string seluserid in sel_users)
						{
							// Adds one guarded insert per role and user pair, so 2 roles and 3
							// users give 6 IF NOT EXISTS blocks in one batch, and pairs already
							// present are left alone.
							sql+= @" if(not exists(select * from users_usersinroles where uid="+seluserid+" and rolename='"+EscapeSql(selrole)+@"' ))
                        begin
                        insert into users_usersinroles(uid,rolename) values("+seluserid+",'"+EscapeSql(selrole)+@"' )
                        end ";
						}
					}

					if (sql!="")
					{
					DBHelper.Instance.ExeNonquery(sql);
					Helper.Result(this,"操作成功");
					}

				}




			}



		}

		protected void reset_Click(object sender, System.EventArgs e)
		{
			if (uids!="" && IsIdList(uids))
			{
				// Every existing role row for these users is removed first, so afterwards they
				// hold exactly the selected roles; with no role selected, they end up with none.
				DBHelper.Instance.ExeNonquery(" delete from users_usersinroles where uid in ("+uids+") ");
				string []sel_roles=ctlRoles.SelectedItems;
				string []sel_users =uids.Split(',');
				string sql="";

				foreach(string selrole in sel_roles)
				{
					foreach (string seluserid in sel_users)
					{
						// Empty role names produce no insert.
						if (selrole!="")
						{
							sql+=@"  insert into users_usersinroles(uid,rolename) values("+seluserid+",'"+EscapeSql(selrole)+@"' );  ";

						}

					}
				}

				if (sql!="")
				{
					DBHelper.Instance.ExeNonquery(sql);
				}

				// The success message is shown even when no insert was needed.
				Helper.Result(this,"操作成功");

			}



		}

		private static string EscapeSql(string value)
		{
			// Doubles single quotes so a role name stays inside its quoted SQL literal; null
			// becomes an empty string.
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
