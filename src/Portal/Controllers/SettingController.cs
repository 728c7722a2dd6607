/*
 * Lets signed-in users list and bulk-edit named Setting rows, edit or view one setting by name,
 * and view a Meeting or clear its finalcamaginId. Saving a template also writes a Log row. Each
 * unit of work has its own Entity context, so setting, meeting and log saves are committed
 * separately. TYPEFORM_JSON and EMAIL_PASSWORD are left out of the bulk list and form, but they
 * can still be reached by name through EditTemplate and View.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DAL;
using Microsoft.AspNet.Identity;
using Models;
using Newtonsoft.Json;
using Portal.Models;
using Portal.ViewModels;


using System.Configuration;

using System.Web.Security;

namespace Portal.Controllers
{
    [Authorize]
    public class SettingController : Controller
    {
        /// <summary>
        /// Each entity is read and saved through the same unit of work; reads and saves never cross
        /// between these three contexts.
        /// </summary>
        readonly IUnitOfWork<Setting> _unitOfWork = new UnitOfWork<Setting>(new Entity("Entity"));
        readonly IUnitOfWork<Meeting> _MeetingunitOfWork = new UnitOfWork<Meeting>(new Entity("Entity"));
        readonly IUnitOfWork<Log> _LogunitOfWork = new UnitOfWork<Log>(new Entity("Entity"));

        public ActionResult Index()
        {
            var settings = _unitOfWork.DoWork.List(c => c.Name != "TYPEFORM_JSON" && c.Name != "EMAIL_PASSWORD");
            return View(settings);

        }

        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation, so posted setting values may
        /// contain markup.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Index(IEnumerable<Setting> setiings)
        {
            // Values come from the raw form fields named after each setting, not from the bound
            // setiings argument. A setting with no field in the post is given a null value. Each
            // setting is saved on its own, so a failure part way leaves the earlier ones saved.
            var settings = _unitOfWork.DoWork.List(c=>c.Name != "TYPEFORM_JSON" && c.Name != "EMAIL_PASSWORD");
            foreach (var setting in settings)
            {
                var settingdb = _unitOfWork.DoWork.FirstOrDefault(c => c.Name == setting.Name);
                settingdb.Value = Request.Form[setting.Name];
                _unitOfWork.DoWork.Edit(settingdb);
                var result = _unitOfWork.SaveResult();

            }
            return RedirectToAction("Index", "Home");
        }

        public ActionResult EditTemplate(string Id)
        { 
            // An unknown Id leaves _setting null, and reading its properties below throws.
            Setting _setting = _unitOfWork.DoWork.FirstOrDefault(c => c.Name == Id);
            var model = new  CustomTemplateViewModel()
            {
                Name = _setting.Name ,
                Value = _setting.Value
            };
            return View(model);
        }

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditTemplate(CustomTemplateViewModel Model)
        {
            // The setting named in the post is looked up again; if no row has that name, the next
            // line throws before anything is saved.
            Setting _setting = _unitOfWork.DoWork.FirstOrDefault(c => c.Name == Model.Name);
            _setting.Value = Model.Value;
            
            _unitOfWork.DoWork.Edit(_setting);
            _unitOfWork.SaveResult();

            // The log is added only after the setting's save call. The value is masked as *** when
            // the name is EMAIL_PASSWORD; e.g. saving X with value 5 logs "Setting Saved : Name
            // [X] value :  5 ".
            _LogunitOfWork.DoWork.Add(new Log()
            {
                LogDate = DateTime.Now,
                Text = "Setting Saved : Name [" + Model.Name + "] value :  "+ (Model.Name == "EMAIL_PASSWORD" ? "***" : Model.Value) +" "
            });
            _LogunitOfWork.SaveResult();

            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// This action shares its name with Controller.View; the View(model) call inside still
        /// reaches the base method, because a CustomTemplateViewModel is not a string.
        /// </summary>
        public ActionResult View(string id)
        {
            Setting _setting = _unitOfWork.DoWork.FirstOrDefault(c => c.Name == id);
            var model = new CustomTemplateViewModel()
            {
                Name = _setting.Name,
                Value = _setting.Value
            };
            return View(model);
        }

        // GET: Setting/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: Setting/Create
        [HttpPost]
        public ActionResult Create(FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        /// <summary>
        /// Sets the meeting's finalcamaginId to null and saves it. Being void, it sends an empty
        /// response, and an unknown id throws on the null meeting.
        /// </summary>
        public void Reset(int id)
        {
            Meeting _Meeting = _MeetingunitOfWork.DoWork.Find(id);
            _Meeting.finalcamaginId = null;
            _MeetingunitOfWork.DoWork.Edit(_Meeting);
            var result = _MeetingunitOfWork.SaveResult();
        }

        /// <summary>
        /// Renders the meeting found by id; an unknown id hands a null model to the view.
        /// </summary>
        public ActionResult ViewPattern(int id)
        {
            Meeting _Meeting = _MeetingunitOfWork.DoWork.Find(id);
            return View(_Meeting);
            
        }

        // GET: Setting/Edit/5
        public ActionResult Edit(int id)
        {
            return View();
        }

        // POST: Setting/Edit/5
        [HttpPost]
        public ActionResult Edit(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        // GET: Setting/Delete/5
        public ActionResult Delete(int id)
        {
            return View();
        }

       
        // POST: Setting/Delete/5
        [HttpPost]
        public ActionResult Delete(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }
    }
}
