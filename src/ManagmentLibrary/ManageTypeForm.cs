/*
 * Creates a Typeform survey for each ended meeting that has none yet, then a mail campaign for it.
 * GetMeetingsToServay runs BuildForm for each meeting: this fills a JSON template from settings
 * with the meeting title and participant names, posts it to the Typeform API and saves the form id
 * and link on the meeting. It then registers a webhook on the new form. Check depends on that
 * order: it takes the ids this step returns and builds a campaign for each meeting, storing the
 * campaign and message ids. The same file also defines the role and permission entities.
 */
using DAL;
using Models;
using Newtonsoft.Json;
using Portal.Models.Typeform;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Portal.Models
{
    public class ManageTypeForm : Portals.Models.ManageForm.IManageTypeForm
    {
        /// <summary>
        /// Sent as a bearer token on every Typeform request in this class.
        /// </summary>
        private const string TOKEN= "<TYPEFORM_API_TOKEN>";
        /// <summary>
        /// Filled from the "EMAIL" setting when the object is constructed.
        /// </summary>
        private string MY_SYS_MAIL;
     
        readonly IUnitOfWork<Meeting> _unitOfWork = new UnitOfWork<Meeting>(new Entity("Entity"), "");
        readonly IUnitOfWork<Participate> _ParticipateunitOfWork = new UnitOfWork<Participate>(new Entity("Entity"), "");
        readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity("Entity"), "");

        /// <summary>
        /// Supplies the meetings that need a survey and the participants of a meeting.
        /// </summary>
        private  ManageData DataManagement = new ManageData();
        private  ManageActiveCampagin ActiveCampaginManagment = new ManageActiveCampagin();
        public ManageTypeForm()
        {
           
            MY_SYS_MAIL = ManageData.GetSettingValue("EMAIL");
        }
        public IEnumerable<int> GetMeetingsToServay()
        {

            // Every meeting returned here gets a new form and webhook. The returned ids are then
            // passed to Check.
            var meetings = DataManagement.GetEndedMeetingWithoutServay();
            if(meetings.Count() > 0)
            {
              
                
                foreach (var meeting in meetings)
                {
                    var res = BuildForm(meeting.Id);
                    // Needs the id from the form that was just created, so it must run after
                    // BuildForm returns.
                    BuildWebHook(res.id);
                }
               
               
            }
            

            return meetings.Select(c => c.Id);

        }

        public TypeFormModelResult BuildForm(int id)
        {
            // The template must contain the <CHOICES> and <TITLE> placeholders. Replace leaves the
            // text unchanged where one is missing.
            var TYPEFORM_JSON = ManageData.GetSettingValue("TYPEFORM_JSON");

            var Meeting = _unitOfWork.DoWork.Find(id);
            // Participants come from the MeetingUser join rows of the meeting.
            var participates = _ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == id).Select(c => c.Participate).ToList();
            // Takes the survey mailer account out of the voting choices. If that account is not in
            // the list, Find returns null and Remove(null) simply returns false.
            participates.Remove(participates.Find(c => c.Email == "surveys@mailer.example"));


            TypeFormModel model = new TypeFormModel();
            string choices = GetChoices(participates);

            // Inserts a raw JSON array, so in the template <CHOICES> must stand where an array is
            // expected, not inside quotes.
            TYPEFORM_JSON = TYPEFORM_JSON.Replace("<CHOICES>", choices);
            // JavaScriptStringEncode escapes characters but adds no quotes. For example, He said
            // "hi" becomes He said \"hi\", so <TITLE> must sit inside a quoted string in the
            // template.
            TYPEFORM_JSON = TYPEFORM_JSON.Replace("<TITLE>", System.Web.HttpUtility.JavaScriptStringEncode(Meeting.Subject));

            string Json = Newtonsoft.Json.JsonConvert.SerializeObject(model);

            var client = new RestClient("https://api.typeform.com/forms");
            // These ServicePointManager settings are global to the process, so every later
            // connection uses TLS 1.2 and the raised connection limit.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // A value of -1 removes the client's time limit, so a slow API call blocks this
            // method.
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + TOKEN);
            request.AddParameter("application/json", TYPEFORM_JSON, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

            // The HTTP status is not checked. A reply that is not a form shows up here, or when
            // _links is read on the next line, rather than as an HTTP error.
            var createdForm = Newtonsoft.Json.JsonConvert.DeserializeObject<Portal.Models.TypeFormModelResult>(response.Content);


            // The display URL becomes the survey link on the meeting, and the form id is kept so
            // the form can be found or deleted later.
            Meeting.SurvayLink = createdForm._links.display;
            Meeting.formId = createdForm.id;
            _unitOfWork.DoWork.Edit(Meeting);
            _unitOfWork.SaveResult();

            return createdForm;
        }
        public void BuildWebHook(string formId)
        {
            // A PUT to the Typeform webhooks endpoint under the tag "WEBHooK" creates that webhook
            // or replaces it, so calling this again for the same form does not add a second one.
            var client = new RestClient("https://api.typeform.com/forms/"+formId+"/webhooks/WEBHooK");
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            client.Timeout = -1;
            var request = new RestRequest(Method.PUT);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + TOKEN);
            request.AddHeader("Cookie", "__cfduid=<CFDUID_COOKIE>; device_view=full");
            WebHookBuilderModel model = new WebHookBuilderModel();
            model.enabled = true;
            // The address that Typeform posts submitted answers to.
            model.url = "https://<PIPEDREAM_ENDPOINT_ID>.m.pipedream.net";
            string Json = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            request.AddParameter("application/json",Json , ParameterType.RequestBody);
            // The response is not read, so a failed registration goes unnoticed here.
            IRestResponse response = client.Execute(request);

        }
        /// <summary>
        /// Gives each participant name a new random ref on every call, so the refs cannot be
        /// matched to refs from any other call.
        /// </summary>
        private  string GetChoices(List<Participate> participates)
        {
            var choices = participates.Select(c => new Choice { label = c.Name, @ref = Guid.NewGuid().ToString() }).ToList();

            return Newtonsoft.Json.JsonConvert.SerializeObject(choices);
        }
        /// <summary>
        /// Builds five question fields in code. The fixed refs on the first three questions and the
        /// rating let answers be matched to questions by ref. The contribution question gets new
        /// refs for its choices on every call.
        /// </summary>
        public List<Field> GetFormFields(List<Participate> participates)
        {
            var choices = participates.Select(c => new Choice { label = c.Name, @ref = Guid.NewGuid().ToString() }).ToList();

            var field = new List<Field>();
            var index = 0;
          
            field.Add(new Field

            {
                @ref = "68b13ad7-b307-4ea7-9f8c-053159e4ffee",
                title = "Did the meeting start on time?",
                type = "multiple_choice",
                properties = new SubProperties2 
                { choices = new List<Choice> 
                    { 
                        new Choice {label="Yes",
                            @ref="a26a168a-2e8a-425d-9070-dd5ad399d3a7"},
                        new Choice {label="No",
                            @ref="59728913-cdb6-4558-a74a-687e347cebf4"},
                        new Choice {label="I wasn't there.",
                            @ref="eed52d07-88af-4a49-84fe-18debf280985"}
                    },
                    randomize = false,
                    allow_multiple_selection = false,
                    vertical_alignment = true,
                    allow_other_choice = false
                },
                validations = new Validations { required = true }
            });
            field.Add(new Field

            {
                @ref = "e5264b92-f818-48e5-87dd-900adac6db9b",
                title = "Did  you get what you needed from this meeting?",
                type = "multiple_choice",
                properties = new SubProperties2
                {
                    choices = new List<Choice>() {
                        new Choice {label="Yes",
                            @ref="b446aee8-3cf8-474b-89fd-9fb3aedbffef"},
                        new Choice {label="SomeWhat",
                            @ref="6bb0ba5f-9e11-4f5c-bd50-75aaed277f14"},
                        new Choice {label="No",
                            @ref="f2ba2ce2-e010-47d2-844c-1a187a7e21cb"}
                    },
                    randomize = false,
                    allow_multiple_selection = false,
                    vertical_alignment = true,
                    allow_other_choice = false
                },
                validations = new Validations { required = true }
            });

            // A long_text question has no extra settings, so the empty Properties base serializes
            // to {}.
            field.Add(new Field

            {
                
                @ref = "7ee78a73-a5c9-4d59-9fb0-86d312534a7b",
                title = "What was missing for you at this meeting?",
                type = "long_text",
             
                properties = new Portal.Models.Properties
                {
                   
                },
               
                validations = new Validations { required = true }
            });
            // The only multi-select question: allow_multiple_selection is true so several people
            // can be chosen.
            field.Add(new Field
            {
                @ref = "ac97bea6-eee7-4ffe-a370-82d367ec57cb",
                title = "Who do you think made a real contribution to this meeting?  Choose as many people as you like.",
                type = "multiple_choice",
                properties = new SubProperties2
                {
           
                    choices = participates.Select(
                        c => new Choice {
                            label = c.Name,
                            @ref = Guid.NewGuid().ToString()
                        }).ToList(),
                    randomize = false,
                    allow_multiple_selection = true,
                    vertical_alignment = true,
                    allow_other_choice = false
                },
                validations = new Validations { required = true }
            });
            // Uses SubProperties, the rating variant, whose steps value of 5 gives a 1 to 5 star
            // scale.
            field.Add(new Field

            {
                @ref = "584073e0-a49a-4879-9e80-cdf54de41f71",
                title = "How do you rate this meeting? (1: not good --> 5: terrific)",
                type = "rating",
                properties = new SubProperties
                {
                    
                description="(1) Waste of time --> (5) Terrific",
                shape="star",
                steps=5
                },
                validations = new Validations { required = true }
            });


            return field;
        }

        /// <summary>
        /// Fetches one fixed form definition and deserializes it into IncomingForm, without
        /// checking the status.
        /// </summary>
        public Portal.Models.Typeform.IncomingForm GetOriginalTypeForm()
        {
            var client = new RestClient("https://api.typeform.com/forms/<TYPEFORM_FORM_ID>");
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + TOKEN);
            request.AddHeader("Cookie", "__cfduid=<CFDUID_COOKIE>; device_view=full");
            IRestResponse response = client.Execute(request);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<Portal.Models.Typeform.IncomingForm>(response.Content);
        }

        /// <summary>
        /// Static so it can be called without an instance; it needs only the form id and the token
        /// constant.
        /// </summary>
        public static void DeleteTypeForm(string formId)
        {
            var client = new RestClient("https://api.typeform.com/forms/" + formId);
            client.Timeout = -1;
            var request = new RestRequest(Method.DELETE);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + TOKEN);
            request.AddHeader("Cookie", "__cfduid=<CFDUID_COOKIE>; device_view=full");
            request.AddParameter("application/json", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

        }
        public void CheckTimeOutsMeeting()
        {
            // int.Parse throws FormatException when either setting is missing or not a whole
            // number.
            var reminderMinutes = int.Parse(ManageData.GetSettingValue("REMINDER_TIMEOUT"));
            var MaximumMinuteToCloseSurvey = int.Parse(ManageData.GetSettingValue("SURVEY_TIMEOUT"));

            // Selects meetings with no final campaign that are past the reminder time but not yet
            // past the survey timeout. Example: with reminder 60 and timeout 1440, a meeting that
            // ended 180 minutes ago qualifies. EndDate.Value throws for a meeting with no end
            // date.
            var meetings = _unitOfWork.DoWork.List(c => c.finalcamaginId == null).Where(c => c.EndDate.Value.AddMinutes(reminderMinutes) < DateTime.Now && c.EndDate.Value.AddMinutes(MaximumMinuteToCloseSurvey) > DateTime.Now).ToList();
          
        }
        /// <summary>
        /// Calling this also creates the forms, through GetMeetingsToServay. It then saves after
        /// each meeting, so if the loop fails partway, the meetings already handled keep their
        /// campaign ids.
        /// </summary>
        public void Check()
        {
          
            var meetings = GetMeetingsToServay();
         
            IUnitOfWork<Meeting> unitOfWork = new UnitOfWork<Meeting>(new Entity("Entity"), "");
            foreach (var id in meetings)
            {
                var meeting = unitOfWork.DoWork.Find(id);
                var participates = DataManagement.GetParticipatesByMeetingId(id);

                // The meeting loaded here already carries the survey link saved by BuildForm, and
                // the campaign is built from it.
                var result = ActiveCampaginManagment.BuildCampagin(meeting, participates);
                meeting.camaginId = result.id;
                meeting.MessageId = result.MessageId;
                unitOfWork.DoWork.Edit(meeting);
                unitOfWork.SaveResult();
                
            }
        }

        /// <summary>
        /// Looks up one MeetingUser row by its own id, then mails only that participant. It returns
        /// true whenever Send returns without throwing.
        /// </summary>
        public bool ReSend(int id, bool isWrapUp)
        {
            var participate = _ParticipateMeetingunitOfWork.DoWork.Find(id);
            var meeting = _unitOfWork.DoWork.Find(participate.MeetingId);
            new ManageMail().Send(meeting, new List<Participate> { participate.Participate });
            return true;
        }

        public void Dispose()
        {
        }
    }
    /// <summary>
    /// Extends the Identity role with a description, a public display name and a group name.
    /// </summary>
    public class Permission : Microsoft.AspNet.Identity.EntityFramework.IdentityRole
    {
        public Permission()
        {

        }
        /// <summary>
        /// Passes the name to the base constructor and also sets Name directly; the other three
        /// values are stored as given.
        /// </summary>
        public Permission(string name, string description, string publicName, string groupName)
            : base(name)
        {
            this.Name = name;
            this.Description = description;
            this.PublicName = publicName;
            this.GroupName = groupName;
        }

        public string Description
        {
            get;
            set;
        }

        public string PublicName
        {
            get;
            set;
        }

        public string GroupName
        {
            get;
            set;
        }
    }

    public class Role
    {
        /// <summary>
        /// The parameterless constructor leaves Permissions null; only the named constructor starts
        /// it as an empty list.
        /// </summary>
        public Role()
        {
        }

        public Role(string name) : this()
        {
            Permissions = new List<RolePermission>();
            Name = name;
        }

        /// <summary>
        /// The database generates the key as an identity column.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public virtual int Id { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string DefaultPage { get; set; }

        public virtual System.Collections.Generic.ICollection<RolePermission> Permissions { get; set; }
    }
    /// <summary>
    /// Links one Role to one Permission. PermissionId is a string because it refers to the Identity
    /// role's string Id.
    /// </summary>
    public class RolePermission
    {
        public virtual string PermissionId { get; set; }

        public virtual int RoleId { get; set; }

        public virtual Permission Permission { get; set; }

        public virtual Role Role { get; set; }
    }
}
