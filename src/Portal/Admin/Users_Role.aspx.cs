/*
 * Maintains the users_roles list. It adds a role name with a parameterized insert and deletes
 * roles whose ids arrive as a comma-separated hf_ids value. Both actions redirect to the same URL
 * so the grid reloads.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Data.SqlClient;
using Vote;


namespace Vote.Admin
{
	public class Users_Role : System.Web.UI.Page
	{

		private string sql = "";
		protected System.Web.UI.WebControls.LinkButton lb_delete;
		protected System.Web.UI.WebControls.TextBox txt_catname;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Button btn_add;
		protected System.Web.UI.WebControls.GridView RoleList;
		protected System.Web.UI.WebControls.SqlDataSource SqlDataSource1;


		protected void Page_Load(object sender, System.EventArgs e)
		{


		}
		  #region [web event]
		protected void lb_delete_Click(object sender, System.EventArgs e)
		{


			string sp_ids = Request["hf_ids"];
			// The ids are pasted into the IN clause, so anything other than a list of integers is
			// ignored.
			if (!IsIdList(sp_ids))
			{
				return;
			}
			sql=" delete from users_roles where id in ("+sp_ids+")";
			DBHelper.Instance.ExeNonquery(sql);
			Response.Redirect(Request.Url.PathAndQuery);
		}
		#endregion
		#region 添加栏目
		protected void btn_add_Click(object sender, System.EventArgs e)
		{
			SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@rolename", txt_catname.Text) };
			sql =" insert into users_roles (rolename) values(@rolename) ";
			DBHelper.Instance.ExeNonquery(sql, commandParameters);
			Response.Redirect(Request.Url.PathAndQuery);
		}

		#endregion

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
