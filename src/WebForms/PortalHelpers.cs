using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>Tabs and their modules (portal_tabs, portal_modules).</summary>
public class TabHelper
{
    /// <summary>The first tab by orderid, 0 when there is none.</summary>
    public static int GetDefaultTab()
    {
        return Convert.ToInt32(DBHelper.Instance.ExeScalar(" select top 1 tabid from portal_tabs order by orderid, tabid") ?? 0);
    }

    public static DataView GetModulesByTabId(int tabId)
    {
        return DBHelper.Instance.ExeDataSet(" select * from portal_modules where tabid=" + tabId + " order by orderid, moduleid").Tables[0].DefaultView;
    }

    public static DataView GetModulesById(int moduleId)
    {
        return DBHelper.Instance.ExeDataSet(" select * from portal_modules where moduleid=" + moduleId).Tables[0].DefaultView;
    }
}

public class NavHelper
{
    /// <summary>The breadcrumb home &gt; tab &gt; category &gt; item (a job: its title).</summary>
    public static string BuildLevel3Nav(string tabid, string catid, int itemid, string type)
    {
        return PortalHelper.BuildLevel3Nav(tabid, catid, type) + " &gt; " + HttpUtility.HtmlEncode(DBHelper.Instance.ExeScalar(" select jobtitle from portal_job where itemid=" + itemid));
    }
}

public class JobHelper
{
    /// <summary>The job categories of a jobs module.</summary>
    public static DataView GetJobCat(int mid)
    {
        return DBHelper.Instance.ExeDataSet(" select * from portal_jobcat where moduleid=" + mid + " order by orderid, catid").Tables[0].DefaultView;
    }
}

public class LogHelper
{
    /// <summary>A row of an item's audit log (portal_page_audit_log), from the user fromUid to the user toUid, not yet processed nor read.</summary>
    public static void InsertLog(string itemid, string treeid, string userName, string logText, string action, string fromUid, string toUid)
    {
        DBHelper.Instance.ExeNonquery(" insert into portal_page_audit_log(itemid,treeid,username,notes,action,fromid,toid,isprocess,isread,createdate) values(@itemid,@treeid,@username,@notes,@action,@fromid,@toid,0,0,getdate())",
            new SqlParameter[] { new SqlParameter("@itemid", int.Parse(itemid)), new SqlParameter("@treeid", int.Parse(treeid)), new SqlParameter("@username", userName), new SqlParameter("@notes", logText),
                new SqlParameter("@action", action), new SqlParameter("@fromid", int.Parse(fromUid)), new SqlParameter("@toid", int.Parse(toUid)) });
    }
}

public class PhotoHelper
{
    /// <summary>The photos of the item's group (portal_photoes.groupid), its default photo (istop=1) first.</summary>
    public static DataSet GetGroupPhoto(int itemid)
    {
        return DBHelper.Instance.ExeDataSet(" select * from portal_photoes where groupid=(select groupid from portal_photoes where itemid=" + itemid + ") order by istop desc, orderid, itemid");
    }

    /// <summary>Tables[0]: the previous group of the category, Tables[1]: the next one (each by its default photo).</summary>
    public static DataSet GetPreNextPhoto(int itemid, string photocat)
    {
        string sql = " select top 1 m.tabid, p.moduleid, p.itemid, p.catid, p.title from portal_photoes p join portal_modules m on m.moduleid=p.moduleid where p.istop=1 and p.catid=" + int.Parse(photocat);
        return DBHelper.Instance.ExeDataSet(sql + " and p.itemid<" + itemid + " order by p.itemid desc;" + sql + " and p.itemid>" + itemid + " order by p.itemid asc");
    }
}

public class ConfHelper
{
    /// <summary>A department list that fills the page's txt_department box.</summary>
    public static void SetPopDept(Literal literal)
    {
        literal.Text = "<select onchange=\"document.querySelector('[id$=txt_department]').value=this.value\"><option value=''>选择部门</option>" +
            string.Concat(DBHelper.Instance.ExeDataSet(" select catname from users_dept order by orderid, catname").Tables[0].Rows.Cast<DataRow>()
                .Select(r => "<option>" + HttpUtility.HtmlEncode(r[0]) + "</option>")) + "</select>";
    }
}

namespace Portal.BLL
{
    /// <summary>The guest message board: its settings (portal_messageconfig), categories (portal_messagecat) and messages (portal_messages).</summary>
    public class MessageHelper
    {
        private static DataRow Config()
        {
            DataTable dt = DBHelper.Instance.ExeDataSet(" select top 1 needaudit, usesecuritycode, usehtmlcode from portal_messageconfig").Tables[0];
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>The board's settings as "1" / "0": messages need audit, a security code is asked, the content is HTML.</summary>
        public static void MessageConfig(Panel panel, out string needAudit, out string useSecurityCode, out string useHtmlCode)
        {
            DataRow row = Config();
            needAudit = row == null ? "0" : row["needaudit"].ToString();
            useSecurityCode = row == null ? "0" : row["usesecuritycode"].ToString();
            useHtmlCode = row == null ? "0" : row["usehtmlcode"].ToString();
        }

        public static void BindCat(Panel panel, RadioButtonList list)
        {
            list.DataSource = DBHelper.Instance.ExeDataSet(" select id, catname from portal_messagecat order by orderid, id");
            list.DataTextField = "catname";
            list.DataValueField = "id";
            list.DataBind();
        }

        /// <summary>A message (pid: the message it answers, 0 for none); it waits for audit (ispass=0) when the board says so.</summary>
        public static void InsertMessage(int pid, string title, string message, string createdate, string name, string mobile, string email, string ip, string mtype)
        {
            DataRow config = Config();
            DBHelper.Instance.ExeNonquery(" insert into portal_messages(pid,title,contents,createdate,username,mobile,email,ip,catid,ispass) values(@pid,@title,@contents,@createdate,@username,@mobile,@email,@ip,@catid,@ispass)",
                new SqlParameter[] { new SqlParameter("@pid", pid), new SqlParameter("@title", title), new SqlParameter("@contents", message), new SqlParameter("@createdate", DateTime.Parse(createdate)),
                    new SqlParameter("@username", name), new SqlParameter("@mobile", mobile), new SqlParameter("@email", email), new SqlParameter("@ip", ip),
                    new SqlParameter("@catid", int.Parse(mtype)), new SqlParameter("@ispass", config != null && config["needaudit"].ToString() == "1" ? 0 : 1) });
        }
    }
}
