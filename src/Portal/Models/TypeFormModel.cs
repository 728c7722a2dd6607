/*
 * Classes that match the shape of the Typeform form JSON. The lowercase property names are
 * serialized exactly as written, and @ref comes out as "ref". Field.properties is declared as the
 * empty Properties base. When serializing, Newtonsoft writes the members of the runtime type, so
 * SubProperties2 writes its choices and SubProperties its rating settings. When deserializing into
 * Field, only a base Properties object is created, so those members are lost.
 */
using System.Collections.Generic;

namespace Portal.Models
{
    public class Workspace
    {
        public string href { get; set; }
    }

    public class Meta
    {
        public bool allow_indexing { get; set; }
    }

    public class Self
    {
        public bool enabled { get; set; }
        public string message { get; set; }
        public List<string> recipients { get; set; }
        public string subject { get; set; }
    }

    public class Notifications
    {
        public Self self { get; set; }
    }

    public class Settings
    {
        public string language { get; set; }
        public string progress_bar { get; set; }
        public Meta meta { get; set; }
        public bool hide_navigation { get; set; }
        public bool is_public { get; set; }
        public bool is_trial { get; set; }
        public bool show_progress_bar { get; set; }
        public bool show_typeform_branding { get; set; }
        public bool are_uploads_public { get; set; }
        public bool show_time_to_complete { get; set; }
        public Notifications notifications { get; set; }
    }

    public class Validations
    {
        public bool required { get; set; }
    }

    public class Field
    {
        public string title { get; set; }
        public string @ref { get; set; }
        public Properties properties { get; set; }
        public Validations validations { get; set; }
        public string type { get; set; }
    }
    public class Properties
    {
    }
    /// <summary>
    /// Settings for multiple_choice questions, including their list of choices.
    /// </summary>
    public class SubProperties2:Properties
    {
        public bool  randomize { get; set; }
        public bool allow_multiple_selection { get; set; }
        public bool allow_other_choice { get; set; }
        public bool vertical_alignment { get; set; }
        public List<Choice> choices { get; set; }
    }
    /// <summary>
    /// Settings for rating questions. steps is nullable, so a missing value serializes as null
    /// rather than 0.
    /// </summary>
    public class SubProperties : Properties
    {
        public string description { get; set; }
        public string shape { get; set; }
        public int? steps { get; set; }
    }

    public class Choice
    {
        public string @ref { get; set; }
        public string label { get; set; }
    }

    public class Links
    {
        public string display { get; set; }
    }
    /// <summary>
    /// Get a typeForm from a source
    /// </summary>
    public class TypeFormModel
    {
        /// <summary>
        /// Builds the nested settings objects so callers can set values such as
        /// settings.notifications.self.recipients without null checks. title, type, fields and
        /// logic stay null until assigned.
        /// </summary>
        public TypeFormModel()
        {
            hidden = new List<string>();
            workspace = new Workspace();
            settings = new Settings();
            settings.meta = new Meta();
            settings.notifications = new Notifications();
            settings.notifications.self = new Self();
            settings.notifications.self.recipients = new List<string>();
        }
        public string title { get; set; }
        public string type { get; set; }
        public Workspace workspace { get; set; }
        public Settings settings { get; set; }
        public List<Field> fields { get; set; }
        public List<string> hidden { get; set; }
        public List<Portal.Models.Typeform.Logic> logic { get; set; }
    }
    /// <summary>
    /// Holds only the parts of the create-form response that BuildForm reads: the form id, and
    /// _links.display, which is saved as the meeting's survey link.
    /// </summary>
    public class TypeFormModelResult
    {
        /// <summary>
        /// Primary Id in TypeForm
        /// </summary>
        public string id { get; set; }
        public Links _links { get; set; }

    }

    /// <summary>
    /// The request body for the webhook PUT: where to deliver submissions and whether delivery is
    /// switched on.
    /// </summary>
    public class WebHookBuilderModel
    {
        public string url { get; set; }
        public bool enabled { get; set; }
    }


}
