using System;
using System.Collections.Generic;

namespace Portal.Models
{
    /// <summary>
    /// A participate submitted a survey
    /// from the webhook
    /// </summary>
    public class ParticipateAnswer
    {
        /// <summary>
        /// The Unique TypeForm Id that send this post
        /// </summary>
        public string FormId { get; set; }

        /// <summary>
        /// How good was the meeting
        /// </summary>
        public int Rating { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Score that we calculate to this user
        /// meeting
        /// </summary>
        public decimal MeetingScore { get; set; }

        /// <summary>
        /// When the user submitted the meeting result
        /// </summary>
        public DateTime SubmittedDate { get; set; }

        /// <summary>
        /// Answer to who think want a real contribute to this meeting
        /// </summary>
        public List<string> VoteRefIds { get; set; }

        public string MissingAnswer { get; set; }
        public string EffectiveMeetingAnswer { get; set; }
    }
}
