using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace Zalvatro.Web.Portal
{
    /// <summary>
    /// 验证码 (~/portal/yzm.ashx): draws a short random code and keeps it in the session as yzmcode, which WriteMessage
    /// compares with what the guest typed.
    /// </summary>
    public class Yzm : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            string code = new Random().Next(1000, 10000).ToString();
            context.Session["yzmcode"] = code;
            using (Bitmap image = new Bitmap(60, 22))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(code, font, Brushes.DarkBlue, 6, 2);
                image.Save(ms, ImageFormat.Png);
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.ContentType = "image/png";
                context.Response.BinaryWrite(ms.ToArray());
            }
        }

        public bool IsReusable
        {
            get { return false; }
        }
    }
}
