using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.AspNet.Identity;
using Xunit;

namespace Portal.Tests
{
    /// <summary>
    /// The started site (../start.sh), at $PORTAL_URL or http://127.0.0.1:8080/, seen by one browser with its cookies.
    /// </summary>
    public class Site : IDisposable
    {
        public static readonly Uri Root = new Uri(Environment.GetEnvironmentVariable("PORTAL_URL") ?? "http://127.0.0.1:8080/");

        private readonly HttpClient client;

        public Site()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = Root };
        }

        public static HttpClient Client()
        {
            return new HttpClient { BaseAddress = Root };
        }

        public HttpResponseMessage Get(string url)
        {
            return client.GetAsync(url).Result;
        }

        public string Page(string url)
        {
            var response = Get(url);
            Assert.True(response.IsSuccessStatusCode, url + ": " + response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the fields to url, with the anti-forgery token of the form page (by default url itself).</summary>
        public HttpResponseMessage Post(string url, IEnumerable<KeyValuePair<string, string>> fields, string formPage = null)
        {
            var token = Regex.Match(Page(formPage ?? url), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            var all = new[] { new KeyValuePair<string, string>("__RequestVerificationToken", token) }.Concat(fields);
            return client.PostAsync(url, new FormUrlEncodedContent(all)).Result;
        }

        /// <summary>
        /// Posts a WebForms page back: its hidden fields (__VIEWSTATE, __EVENTVALIDATION, ...) as the page gave them,
        /// then the fields (a button's name and value among them, or __EVENTTARGET for a link button), like a browser pressing that button.
        /// page: the page as a post back gave it (by default url is got first).
        /// </summary>
        public HttpResponseMessage PostBack(string url, IEnumerable<KeyValuePair<string, string>> fields, string page = null)
        {
            return client.PostAsync(url, new FormUrlEncodedContent(Hidden(page ?? Page(url), fields))).Result;
        }

        /// <summary>PostBack as a browser uploading a file in the file field (a multipart form).</summary>
        public HttpResponseMessage PostFile(string url, IEnumerable<KeyValuePair<string, string>> fields, string fileField, string fileName, byte[] bytes)
        {
            var form = new MultipartFormDataContent();
            foreach (var field in Hidden(Page(url), fields))
                form.Add(new StringContent(field.Value), "\"" + field.Key + "\"");
            var file = new ByteArrayContent(bytes);
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "\"" + fileField + "\"", "\"" + fileName + "\"");
            return client.PostAsync(url, form).Result;
        }

        private static IEnumerable<KeyValuePair<string, string>> Hidden(string page, IEnumerable<KeyValuePair<string, string>> fields)
        {
            var hidden = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value)));
            return hidden.Where(h => fields.All(f => f.Key != h.Key)).Concat(fields);
        }

        /// <summary>Signs in to the portal (login.aspx) as a users_users user.</summary>
        public HttpResponseMessage PortalSignIn(string userName, string password, string returnUrl = "")
        {
            return PostBack("login.aspx?ReturnUrl=" + WebUtility.UrlEncode(returnUrl), Fields("txt_username", userName, "txt_password", password, "btn_login", "登录"));
        }

        public HttpResponseMessage SignIn(string userName, string password)
        {
            return Post("Account/Login", Fields("UserName", userName, "Password", password));
        }

        public static List<KeyValuePair<string, string>> Fields(params string[] namesAndValues)
        {
            var fields = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(namesAndValues[i], namesAndValues[i + 1]));
            return fields;
        }

        /// <summary>Puts a back-office user in (active or not) with the named permissions of a role of their own, and gives back the user name.</summary>
        public static string NewUser(string password, bool active, params string[] permissions)
        {
            var id = Guid.NewGuid().ToString();
            var name = "u" + id.Substring(0, 8);
            Db.Scalar("insert into Users (Id, Email, PasswordHash, UserName, FirstName, LastName, IsActive, Discriminator) values (@p0, @p1, @p2, @p3, 'First', 'Last', @p4, 'User')",
                id, name + "@example.com", new PasswordHasher().HashPassword(password), name, active);
            int role = Db.Insert("insert into Roles (Name) values (@p0)", name);
            foreach (var permission in permissions)
                Db.Scalar("insert into UserPermissions (UserId, RoleId, PermissionId, ParentRoleId, Discriminator) select @p0, Id, Id, @p2, 'UserPermission' from Permissions where Name = @p1", id, permission, role);
            return name;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
