/*
 * Data classes for a form definition received as JSON, with IncomingForm as the root. Settings,
 * screens, fields and logic rules hang from it, and the snake_case member names match the keys in
 * that JSON.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Portal.Models.Typeform
{
    public class Workspace
    {
        public string href { get; set; }
    }

    public class Theme
    {
        public string href { get; set; }
    }

    public class Meta
    {
        public bool allow_indexing { get; set; }
    }

    /// <summary>
    /// Self groups one notification's on/off switch, message, subject and a list of recipients.
    /// </summary>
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

    /// <summary>
    /// Settings mixes booleans with string values such as language and progress_bar, and reaches
    /// notification settings through notifications.self.
    /// </summary>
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

    public class Attachment
    {
        public string type { get; set; }
        public string href { get; set; }
        public Properties properties { get; set; }
    }

    public class Choice
    {
        public string @ref { get; set; }
        public string label { get; set; }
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
        /// <summary>
        /// Only whether the field is required is carried under validations.
        /// </summary>
        public Validations validations { get; set; }
        public string type { get; set; }
    }

    public class Details
    {
        public To to { get; set; }
    }

  

    /// <summary>
    /// Conditions nest two levels: Condition lists Var2 entries, each of which may list plain Var
    /// entries that stop the nesting.
    /// </summary>
    public class Var2
    {
        public string type { get; set; }
        public string value { get; set; }
        public string op { get; set; }
        public List<Var> vars { get; set; }
    }

    public class Var
    {
        public string type { get; set; }
        public string value { get; set; }
        public string op { get; set; }
    }
    public class Condition
    {
        public string op { get; set; }
        public List<Var2> vars { get; set; }
    }

    public class Logic
    {
        /// <summary>
        /// A logic entry ties a type and ref to its list of actions.
        /// </summary>
        public string type { get; set; }
        public string @ref { get; set; }
        public List<Action> actions { get; set; }
    }

    public class Links
    {
        public string display { get; set; }
    }

    /// <summary>
    /// thankyou_screens and welcome_screens are lists, so a form can carry several screens of each
    /// kind.
    /// </summary>
    public class IncomingForm
    {
        public string type { get; set; }
        public string title { get; set; }
        public Workspace workspace { get; set; }
        public Theme theme { get; set; }
        public Settings settings { get; set; }
        public List<ThankyouScreen> thankyou_screens { get; set; }
        public List<WelcomeScreen> welcome_screens { get; set; }
        public List<Field> fields { get; set; }
        public List<Logic> logic { get; set; }
        public Links _links { get; set; }
    }
}
