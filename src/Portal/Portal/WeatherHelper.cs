/*
 * Keeps a copy of a weather feed in app_data/weather.txt. GetWeather returns the file's text,
 * first calling DownloadWeather when the file is missing, empty, or older than 120 minutes.
 * DownloadWeather reads the feed address from the url value in app_data/weather.xml, fetches it
 * and overwrites the file, returning false on any failure.
 */
using System;
using System.Data;
using System.IO;

public class WeatherHelper
{
    public static string GetWeather()
    {
      string path = System.Web.HttpContext.Current.Server.MapPath("~/app_data/weather.txt");
      DateTime now = System.DateTime.Now;
      // A missing file leaves writetime at now, so the exists flag is what forces the refresh. A
      // file written 150 minutes ago is refreshed; one written 90 minutes ago is not.
      DateTime writetime = System.DateTime.Now;
      bool exists = false;
      if (System.IO.File.Exists(path))
      {
          writetime = System.IO.File.GetLastWriteTime(path);
          exists = true;
      }
      else
      {
          exists = false;
          File.Create(path).Close();
      }
      if (now.Subtract(writetime).TotalMinutes > 120 || !exists || new FileInfo(path).Length == 0)
      {
          if (WeatherHelper.DownloadWeather())
          {

              WeatherHelper.DownloadWeather();
          }
         
      }
      // The file is read whether or not the download worked, so a failed refresh returns the older
      // text or an empty string.
      return File.ReadAllText(path);
    }

    public static bool  DownloadWeather()
    {
        try
        {
            string path = System.Web.HttpContext.Current.Server.MapPath("~/app_data/weather.txt");
            DataTable dt = Helper.ReadConfigXml("~/app_data/weather.xml");
            string url = Helper.ReadConfigValue(dt, "url").ToString();
            string responseText = "";
            System.Net.WebRequest request = System.Net.WebRequest.Create(url);
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;
            using (System.Net.HttpWebResponse response
              = (System.Net.HttpWebResponse)request.GetResponse())
            {
                System.IO.Stream dataStream = response.GetResponseStream();
                System.IO.StreamReader reader
                    = new System.IO.StreamReader(dataStream);
                responseText = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
                response.Close();
            }
            File.WriteAllText(path, responseText);
            return true;
        }
        catch {
            return false; 
        
        }
    }


   
}
