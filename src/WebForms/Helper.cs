using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using OfficeOpenXml;
using SiteUtils;

namespace Zalvatro.Web
{
    /// <summary>
    /// The portal's utilities: messages as script alerts, the data cache, paging, mail, passwords, exports and config files.
    /// The global <c>Helper</c> is the same class under the name the pages outside <c>Zalvatro.Web</c> use.
    /// </summary>
    public class Helper
    {
        private static void Script(Page page, string msg, string then)
        {
            string js = "alert(" + HttpUtility.JavaScriptStringEncode(msg, true) + ");" + then;
            page.ClientScript.RegisterStartupScript(typeof(Helper), js, js, true);
        }

        /// <summary>Shows the message.</summary>
        public static void Result(Page page, string msg)
        {
            Script(page, msg, "");
        }

        /// <summary>Shows the message, then goes to the url.</summary>
        public static void Result(Page page, string msg, string url)
        {
            Script(page, msg, "location.href=" + HttpUtility.JavaScriptStringEncode(url, true) + ";");
        }

        /// <summary>Shows the message, then loads the page again (a GET, so nothing is posted twice).</summary>
        public static void ResultRefresh(Page page, string msg)
        {
            Script(page, msg, "location.href=location.href;");
        }

        /// <summary>Shows the message in a pop-up page, then closes it: an iframe pop-up by reloading the page around it.</summary>
        public static void ResultAjax(Page page, string msg)
        {
            Script(page, msg, "if(parent!=window)parent.location.reload();else window.close();");
        }

        public static bool IsSendmail
        {
            get { return ConfigurationManager.AppSettings["IsSendmail"] == "true"; }
        }

        public static bool IsUseAd
        {
            get { return ConfigurationManager.AppSettings["IsUseAd"] == "true"; }
        }

        /// <summary>An HTML mail through the SMTP server of Web.config (SmtpHost, SmtpPort, MailFrom); `to` may list several addresses.</summary>
        public static void Sendmail(string to, string subject, string htmlBody)
        {
            MailMessage mail = new MailMessage(ConfigurationManager.AppSettings["MailFrom"], to.Replace(';', ','), subject, htmlBody);
            mail.IsBodyHtml = true;
            mail.BodyEncoding = mail.SubjectEncoding = Encoding.UTF8;
            using (SmtpClient smtp = new SmtpClient(ConfigurationManager.AppSettings["SmtpHost"], int.Parse(ConfigurationManager.AppSettings["SmtpPort"])))
            {
                smtp.Send(mail);
            }
        }

        /// <summary>The stored form of a password: its MD5 hash, 32 upper-case hex digits.</summary>
        public static string Encrypt(string password)
        {
            return FormsAuthentication.HashPasswordForStoringInConfigFile(password, "MD5");
        }

        /// <summary>The sql's result sets, kept in the cache under the key for 10 minutes.</summary>
        public static DataSet GetCache(string key, string sql)
        {
            DataSet ds = HttpRuntime.Cache[key] as DataSet;
            if (ds == null)
            {
                ds = DBHelper.Instance.ExeDataSet(sql);
                HttpRuntime.Cache.Insert(key, ds, null, DateTime.Now.AddMinutes(10), Cache.NoSlidingExpiration);
            }
            return ds;
        }

        /// <summary>Empties the cache.</summary>
        public static void Refresh()
        {
            Refresh("");
        }

        /// <summary>Drops every cached entry whose key starts with the prefix.</summary>
        public static void Refresh(string keyPrefix)
        {
            List<string> keys = new List<string>();
            foreach (DictionaryEntry entry in HttpRuntime.Cache)
            {
                if (((string)entry.Key).StartsWith(keyPrefix, StringComparison.Ordinal))
                {
                    keys.Add((string)entry.Key);
                }
            }
            keys.ForEach(k => HttpRuntime.Cache.Remove(k));
        }

        /// <summary>Binds the repeater to the pager's current page of the rows.</summary>
        public static void PagedList(CollectionPager pager, Repeater repeater, DataView rows)
        {
            pager.DataSource = rows;
            pager.BindToControl = repeater;
            repeater.DataSource = pager.DataSourcePaged;
            repeater.DataBind();
        }

        public static void PagedList(CollectionPager pager, Repeater repeater, DataSet rows)
        {
            PagedList(pager, repeater, rows.Tables[0].DefaultView);
        }

        /// <summary>
        /// One page of a query that numbers its rows `rowindex` (row_number() over (...) as rowindex), in rowindex order.
        /// count is the caller's: the total is its own query.
        /// </summary>
        public static string PrepareSql(string sql, int currentPage, int pageSize, ref int count)
        {
            int first = (Math.Max(currentPage, 1) - 1) * pageSize + 1;
            return "select * from (" + sql + ") as T where rowindex between " + first + " and " + (first + pageSize - 1) + " order by rowindex";
        }

        /// <summary>The page links: urlPrefix (ending in ? or &amp;) + "currentpage=N".</summary>
        public static string Pagination(int count, int pageSize, int currentPage, string urlPrefix)
        {
            int pages = Math.Max((count + pageSize - 1) / pageSize, 1);
            StringBuilder html = new StringBuilder("<span class=\"pagination\">共" + count + "条 第" + currentPage + "/" + pages + "页 ");
            for (int i = 1; i <= pages; i++)
            {
                html.Append(i == currentPage ? "<b>" + i + "</b> " : "<a href=\"" + urlPrefix + "currentpage=" + i + "\">" + i + "</a> ");
            }
            return html.Append("</span>").ToString();
        }

        /// <summary>Sends the table as an Excel workbook (fileName.xlsx) and ends the response.</summary>
        public static void ToExcelByDataTable(DataTable table, HttpResponse response, string fileName)
        {
            using (ExcelPackage package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add(fileName).Cells["A1"].LoadFromDataTable(table, true);
                response.Clear();
                response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                response.AddHeader("Content-Disposition", "attachment;filename=" + fileName + ".xlsx");
                response.BinaryWrite(package.GetAsByteArray());
            }
            response.End();
        }

        /// <summary>
        /// The settings of a config file under the site, written as &lt;config&gt;&lt;add key="..." value="..." /&gt;...&lt;/config&gt;:
        /// one row per key.
        /// </summary>
        public static DataTable ReadConfigXml(string virtualPath)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(HttpContext.Current.Server.MapPath(virtualPath));
            return ds.Tables[0];
        }

        public static object ReadConfigValue(DataTable config, string key)
        {
            return config.Select("key='" + key.Replace("'", "''") + "'")[0]["value"];
        }
    }
}

/// <summary>Zalvatro.Web.Helper under its global name.</summary>
public class Helper : Zalvatro.Web.Helper
{
}
