namespace Portal.Models.Typeform
{
    public class To
    {
        public string type { get; set; }
        public string value { get; set; }
    }

    public class ThankyouScreen
    {
        public string @ref { get; set; }
        public string title { get; set; }
        public Properties properties { get; set; }
        public Attachment attachment { get; set; }
    }

    public class WelcomeScreen
    {
        public string @ref { get; set; }
        public string title { get; set; }
        public Properties properties { get; set; }
        public Attachment attachment { get; set; }
    }
}
