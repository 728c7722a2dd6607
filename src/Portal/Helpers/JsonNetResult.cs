/*
 * JSON action result that serializes Data with Json.NET, using the settable SerializerSettings and
 * Formatting, in place of the base JsonResult serializer.
 */
using System;
using System.IO;
using System.Web.Mvc;
using Newtonsoft.Json;


namespace Portal.Helpers
{
    public class JsonNetResult : JsonResult
    {
        /// <summary>
        /// Builds and returns a separate instance and leaves the current one untouched; the new one
        /// permits GET requests and has the largest length limit.
        /// </summary>
        public JsonNetResult Return(Object Data)
        {
            JsonNetResult jsonNetResult = new JsonNetResult();
            jsonNetResult.Data = Data;
            jsonNetResult.MaxJsonLength = int.MaxValue;
            jsonNetResult.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            return jsonNetResult;
        }

        public JsonSerializerSettings SerializerSettings { get; set; }
        public Formatting Formatting { get; set; }

        public JsonNetResult()
        {
            SerializerSettings = new JsonSerializerSettings();
            this.MaxJsonLength = int.MaxValue;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            var response = context.HttpContext.Response;
            response.ContentType = !String.IsNullOrEmpty(ContentType) ? ContentType : "application/json";
            if (ContentEncoding != null)
                response.ContentEncoding = ContentEncoding;
            // When Data is null only the headers are set and the body stays empty. The writer is
            // flushed so that buffered JSON reaches the response output.
            if (Data != null)
            {
                var writer = new JsonTextWriter(response.Output) { Formatting = Formatting };
                var serializer = JsonSerializer.Create(SerializerSettings);
                serializer.Serialize(writer, Data);
                writer.Flush();
            }
        }
    }
}
