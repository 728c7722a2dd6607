using System.Web.Mvc;

namespace Portal.Controllers
{
    public class BaseController : Controller
    {
    }
}
