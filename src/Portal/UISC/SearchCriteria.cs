/*
 * Two search-criteria classes, MeetingSC for meetings and ParticipateSC for participants, each
 * adding plain settable properties to EntitySC and holding no logic of their own.
 */
using System;
using Portal.Helpers;

namespace Portal.UISC
{
    public class MeetingSC : EntitySC
    {
        public string _MeetingID { get; set; }
        public int UId { get; set; }
        public string _Subject { get; set; }
        public string _OrganizerName { get; set; }
        public string _OrganizerEmail { get; set; }
        /// <summary>
        /// From and To are nullable, so either end of the date range can be left without a value.
        /// </summary>
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public bool? IsCancelled { get; set; }
        public bool? IsRecurring { get; set; }
        /// <summary>"0" 1:1 meetings, "2" big meetings (more than ten participants)</summary>
        public string MeetingType { get; set; }
        public bool? IsOneToOne { get; set; }
        public bool? IsWrapUpSent { get; set; }
        public bool? IsReportSent { get; set; }
        /// <summary>
        /// HasParticipate is a plain bool that defaults to false, while HasParticipateId beside it
        /// is nullable and can be left without a value.
        /// </summary>
        public bool HasParticipate { get; set; }
        public int? HasParticipateId { get; set; }
        public string HasParticipateName { get; set; }
        public string HasParticipateEmail { get; set; }
    }

    public class ParticipateSC : EntitySC
    {
        public string _Name { get; set; }
        public string _Email { get; set; }
    }
}
