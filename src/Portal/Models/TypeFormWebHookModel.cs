/*
 * Data classes mirroring a webhook's JSON: the body holds an event type and a form response, which
 * carries the form definition, hidden values and a list of answers. The lower-case property names
 * line up with the JSON keys.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Portal.Models.TypeForm
{
    /// <summary>
    /// Has no members, so it holds none of the incoming values.
    /// </summary>
    public class Properties
    {
    }

    public class Choice
    {
        public string id { get; set; }
        public string label { get; set; }
        public List<string> labels { get; set; }
    }
    public class Choice2
    {
        public string label { get; set; }
    }
    public class Definition
    {
        public string id { get; set; }
        public string title { get; set; }
        public List<Field> fields { get; set; }
    }

    public class Choices
    {
        public List<string> labels { get; set; }
    }

    public class Answer
    {
        public string type { get; set; }
        /// <summary>
        /// choice holds a single picked label and choices a list of labels. number is nullable, so
        /// a missing number stays null instead of becoming 0.
        /// </summary>
        public Choice2 choice { get; set; }
        public Choices choices { get; set; }
        public Field field { get; set; }
        public string text { get; set; }
        public Int32? number { get; set; }
    }
    public class Hidden
    {
        public string email { get; set; }
    }

    public class FormResponse
    {
        public string form_id { get; set; }
        public string token { get; set; }
        public DateTime landed_at { get; set; }
        public DateTime submitted_at { get; set; }
        public Definition definition { get; set; }
        public Hidden hidden { get; set; }
        public List<Answer> answers { get; set; }
    }
    public class Body
    {
        public string event_type { get; set; }
        public FormResponse form_response { get; set; }
    }

    public class TypeFormWebHookModel
    {

        public Body body { get; set; }
    }

}
