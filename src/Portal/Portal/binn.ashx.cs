/*
 * HTTP handler that streams stored binary content. With a types query value, it serves an image
 * from portal_pageimage: the thumbnail column for 's' in any case, and the full image otherwise.
 * Without that value, it serves a document from portal_pagedoc matched by id and guid. Both paths
 * read one row, set the content type and an inline or attachment disposition with a URL-encoded
 * UTF-8 filename, write the bytes and end the response. IsReusable returns false.
 */
using System;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
namespace Portal.Portal
{
    /// <summary>
    /// Summary description for binn
    /// </summary>
    public class Binn : IHttpHandler
    {
        #region IHttpHandler 成员

        public void ProcessRequest(HttpContext context)
        {

            context.Response.ClearContent();
            string types = context.Request.QueryString["types"];
            string guid = context.Request.QueryString["guid"];
            string id = context.Request.QueryString["id"];
            
            if (types != null)
            {
                if (types.Equals("s", StringComparison.InvariantCultureIgnoreCase))
                {
                    ProcessImg(context, "s");
                }
                else
                {
                    ProcessImg(context, "o");
                }
            }
            else
            {
                context.Response.ClearContent();
                ProcessDoc(context, id, guid);
            }
        }
        /// <summary>
        /// This two-argument form defaults to showing the document inline in the browser.
        /// </summary>
        public  void ProcessDoc(HttpContext context, string id, string guid)
        {
            ProcessDoc(context, id, guid, true);
        }
        public void ProcessDoc(HttpContext context, string id, string guid, bool isOpenInBroswer)
        {

            // A missing guid returns before any query runs, leaving an empty response.
            if (guid == null) return;
            // A guid longer than 100 characters is cut to its first 80 before the lookup, so it
            // can only match a stored guid of that shortened form.
            if (guid.Length > 100)
            {
                guid = guid.Substring(0, 80);
            }
            // id is parsed as an int, and quotes in guid are doubled, before both go into the
            // query.
            SqlDataReader sdr = DBHelper.Instance.ExeDataReader(" select * from portal_pagedoc where id=" + int.Parse(id) + " and guid='" + guid.Replace("'", "''") + "'");
            Byte[] buffer;
            try
            {
                // If no row matches, reading a column throws; the finally closes the reader either
                // way.
                sdr.Read();
                string contentType = sdr["contenttype"].ToString();  //Content Type
                int ContentLength = int.Parse(sdr["length"].ToString());  //Size
                buffer = (Byte[])sdr["docs"];         //Binary data
                context.Response.Charset = "utf-8";
                context.Response.ContentType = contentType;
                if (isOpenInBroswer)
                {
                    // The filename is turned into UTF-8 bytes and then URL-encoded, so spaces and
                    // non-ASCII letters survive in the header. Inline asks the browser to display
                    // the file, and attachment asks it to download.
                    context.Response.AddHeader("Content-Disposition", "inline;filename=" + HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(sdr["filename"].ToString())));
                }
                else
                {
                    context.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(sdr["filename"].ToString())));
                }
            }
            finally
            {
                sdr.Close();
            }
            // The bytes are written after the reader closes because buffer already holds the whole
            // column value.
            context.Response.BinaryWrite(buffer);
            // End stops the request here, so nothing else is appended to the binary body.
            context.Response.End();


        }

        public void ProcessImg(HttpContext context, string types)
        {
            string id = context.Request.QueryString["id"];

            string sql = "";
            if (types == "s")
            {
                //小图预览
                sql = " select filename,imagethumdata,contenttype,length from portal_pageimage where id=" + int.Parse(id);
            }
            else
            {
                //原图预览
                sql = " select filename, imagedata as imagethumdata,contenttype,length from portal_pageimage where id=" + int.Parse(id);
            }

            SqlDataReader sdr = DBHelper.Instance.ExeDataReader(sql);
            Byte[] buffer;
            try
            {
                sdr.Read();

                context.Response.Charset = "utf-8";
                string contentType = sdr["contenttype"].ToString();  //Content Type
                int ContentLength = int.Parse(sdr["length"].ToString());  //Size
                buffer = (Byte[])sdr["imagethumdata"];         //Binary data
                context.Response.AddHeader("Content-Disposition", "inline;filename=" + HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(sdr["filename"].ToString())));
            }
            finally
            {
                sdr.Close();
            }
            context.Response.BinaryWrite(buffer);
            context.Response.End();
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        #endregion
    }

}
