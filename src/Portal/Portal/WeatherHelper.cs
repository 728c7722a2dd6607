using System;
using System.Data;
using System.IO;

public class WeatherHelper
{
    public static string getWeather()
    {
      string path = System.Web.HttpContext.Current.Server.MapPath("~/app_data/weather.txt");
      DateTime now = System.DateTime.Now;
      DateTime writetime = System.DateTime.Now;
      bool exit = false;
      if (System.IO.File.Exists(path))
      {
          writetime = System.IO.File.GetLastWriteTime(path);
          exit = true;
      }
      else
      {
          exit = false;
          File.Create(path).Close();
      }
      if (now.Subtract(writetime).TotalMinutes > 120 || !exit || new FileInfo(path).Length == 0)
      {
          if (WeatherHelper.GetWeather())
          {

              WeatherHelper.GetWeather();
          }
         
      }
      return File.ReadAllText(path);
    }

    public static bool  GetWeather()
    {
        try
        {
            string path = System.Web.HttpContext.Current.Server.MapPath("~/app_data/weather.txt");
            DataTable dt = Helper.ReadConfigXml("~/app_data/weather.xml");
            string url = Helper.ReadConfigValue(dt, "url").ToString();
            string resten = "";
            System.Net.WebRequest request = System.Net.WebRequest.Create(url);
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;
            using (System.Net.HttpWebResponse response
              = (System.Net.HttpWebResponse)request.GetResponse())
            {
                System.IO.Stream dataStream = response.GetResponseStream();
                System.IO.StreamReader reader
                    = new System.IO.StreamReader(dataStream);
                resten = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
                response.Close();
            }
            File.WriteAllText(path, resten);
            return true;
        }
        catch {
            return false; 
        
        }
    }


   
}
