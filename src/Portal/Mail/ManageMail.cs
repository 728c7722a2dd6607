/*
 * Polls a mailbox over IMAP for unread messages that carry a text/calendar part and turns the
 * first event of each into an Invitation. It also sends each participant a survey link over SMTP.
 * Both paths log in with the address and password read once from settings in the constructor.
 * Check chains the two steps: it calls Receive, then hands each result to
 * ManageData.SaveInvitation. Receive swallows connection-level failures and returns whatever it
 * collected before the failure, so a caller may get an empty list instead of an exception.
 */
using Ical.Net;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Portal.Models
{


    public class ManageMail
    {
        List<Setting> SettingObject;
        /// <summary>
        /// Login taken from the settings list. Both the IMAP and the SMTP sessions use it, and
        /// SYSMAIL is also the sender address and the address dropped from recipient lists.
        /// </summary>
        string SYSMAIL, PASS;

        public ManageMail()
        {
            SettingObject = ManageData.GetSetting();
            // Each lookup gives null when its setting row is absent, and that null is passed on as
            // is to Authenticate and InternetAddress.Parse.
            SYSMAIL = SettingObject.FirstOrDefault(c => c.Name == "EMAIL")?.Value;
            PASS = SettingObject.FirstOrDefault(c => c.Name == "EMAIL_PASSWORD")?.Value;

        }


        /// <summary>
        /// Builds one Invitation per unread message that has a calendar part and skips messages
        /// without one. A message whose parsing throws is dropped by the inner catch, and the loop
        /// moves on to the next uid.
        /// </summary>
        public List<Invitation> Receive()
        {


            List<Invitation> invitations = new List<Invitation>();
            try
            {


                using (var client = new ImapClient())
                {
                    List<Invitation> invitationReply = new List<Invitation>();
                    client.Connect("outlook.office365.com", 993, SecureSocketOptions.SslOnConnect);
                    client.Authenticate(this.SYSMAIL, this.PASS);
                    client.Inbox.Open(FolderAccess.ReadWrite);
                    // Only messages without the Seen flag are considered.
                    var uids = client.Inbox.Search(SearchQuery.NotSeen);



                    foreach (var uid in uids)
                    {
                        try
                        {


                        var message = client.Inbox.GetMessage(uid);

                        if (message.BodyParts.Any(c => c.ContentType.MimeType == "text/calendar"))
                        {


                            // Recipients are To here plus Cc below, each with the system mailbox
                            // removed. The comparison is an exact, case-sensitive string match.
                            Invitation invitation = new Invitation()
                            {
                                Organizer = message.From.Mailboxes.Select(c => new MailAddress() { Address = c.Address, Name = c.Name }).ToList(),
                                EmailReception = message.To.Mailboxes.Select(c => new MailAddress() { Address = c.Address, Name = c.Name }).Where(c => c.Address != SYSMAIL).ToList(),
                            };

                            invitation.EmailReception.AddRange(message.Cc.Mailboxes.Select(c => new MailAddress() { Address = c.Address, Name = c.Name }).Where(c => c.Address != SYSMAIL).ToList());
                            invitation.MailDate = message.Date.DateTime;


                            // Only the first text/calendar part and the first event in it are
                            // read, and any further events are ignored.
                            MimeEntity body = message.BodyParts.FirstOrDefault(c => c.ContentType.MimeType == "text/calendar");
                            var calendarPart = body as TextPart;
                            var calendar = Calendar.Load(calendarPart.Text);
                            var iCalEvent = calendar.Events.FirstOrDefault();

                            invitation.StartDate = iCalEvent.Start.Value;
                            invitation.EndDate = iCalEvent.End.Value;
                            // The cast truncates to whole minutes, so a 90.5-minute event stores
                            // 90.
                            invitation.Duration = (int)iCalEvent.Duration.TotalMinutes;
                            invitation.Location = iCalEvent.Location;
                            invitation.Status = iCalEvent.Status;
                            invitation.UniqueID = iCalEvent.Uid;

                            invitation.originalTimeZone = iCalEvent.Start.TimeZoneName;

                            invitation.Subject = string.IsNullOrEmpty(iCalEvent.Summary) ? "Meeting" : iCalEvent.Summary;
                            invitation.TimeZone = iCalEvent.Start.TimeZoneName;

                            // When the calendar's product id names this particular calendar
                            // product, values parsed from the email subject override the event's
                            // time zone. They also override its start and end, but only when the
                            // subject holds at least two date or time tokens.
                            if (calendar.ProductId.Contains("Google Calendar"))
                            {
                                invitation.TimeZone = GetTimeZone(message.Subject, invitation.TimeZone);
                                dynamic subjectDates = ExtractDateFromString(message.Subject);

                                if (subjectDates != null)
                                {
                                    invitation.StartDate = subjectDates.StartDate;
                                    invitation.EndDate = subjectDates.EndDate;
                                }
                            }

                            // Any event that carries a RECURRENCE-ID is flagged as a canceled
                            // occurrence, whatever its Status, and keeps the start of the instance
                            // it replaces.
                            if (iCalEvent.RecurrenceId != null)
                            {
                                invitation.IsOccuranceCanceled = true;
                                invitation.CanceledOccuranceStartDate = iCalEvent.RecurrenceId.Date;
                            }


                            // Exact, case-sensitive match on the iCalendar STATUS value.
                            invitation.IsCanceled = iCalEvent.Status == "CANCELLED";
                            invitation.IsRecurring = iCalEvent.RecurrenceRules.Count > 0;
                            if (invitation.IsRecurring)
                            {
                                // Until is the default DateTime (0 ticks) when the rule has no
                                // UNTIL, so UntilDate is left unset for open-ended series.
                                var until = iCalEvent.RecurrenceRules.FirstOrDefault().Until.Ticks;


                                // Only the first recurrence rule is mapped, and ByDay keeps just
                                // its first weekday, so BYDAY=MO,WE becomes "Monday".
                                invitation.RecurrenceRule.Frequancy = iCalEvent.RecurrenceRules.FirstOrDefault().Frequency.ToString();
                                invitation.RecurrenceRule.Interval = iCalEvent.RecurrenceRules.FirstOrDefault().Interval;
                                if (until != 0)
                                {
                                    invitation.RecurrenceRule.UntilDate = iCalEvent.RecurrenceRules.FirstOrDefault().Until;
                                }

                                invitation.RecurrenceRule.ByDay = iCalEvent.RecurrenceRules.FirstOrDefault().ByDay.FirstOrDefault()?.DayOfWeek.ToString();
                            }

                            //Collect original organizer

                            var confirmedOrganizer = iCalEvent.Organizer.Value.UserInfo + "@" + iCalEvent.Organizer.Value.Host;

                            // The calendar ORGANIZER is rebuilt as user@host from its URI. If no
                            // From address contains it (case-insensitive substring), Organizer is
                            // replaced by that single address, which also serves as its name.
                            if (!invitation.Organizer.Any(c => c.Address.ToLower().Contains(confirmedOrganizer.ToLower())))
                            {
                                invitation.Organizer.Clear();
                                invitation.Organizer.Add(new MailAddress() { Address = confirmedOrganizer, Name = confirmedOrganizer });
                            }

                            invitations.Add(invitation);
                        }
                        }
                        catch (Exception)
                        {
                            // left unseen (GetMessage only peeks), so read again next time
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }




            return invitations;
        }

        /// <summary>
        /// Uses only the first two date/time tokens found: the first is the start, and the end is
        /// the start's calendar day with the second token's time of day. For "10 Mar 2023 10:00AM -
        /// 11:30AM" this gives a start of 10 Mar 10:00 and an end of 10 Mar 11:30. It returns null
        /// with fewer than two tokens. DateTime.Parse follows the current culture and can throw, in
        /// which case the per-message catch in Receive drops the message.
        /// </summary>
        private dynamic ExtractDateFromString(string text)
        {
            Regex re  = new Regex(@"\b(?<datetime>(((\d{1,2}[\/\-\.]\d{1,2}[\/\-\.]\d{2}(\d{2})?)|(\d{1,2}\s+(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)[a-zA-Z]*,?\s+\d{2}\d{2}?)|((Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)[a-zA-Z]*\s+\d{1,2},?\s+\d{2}\d{2}?)|(\d{4}\-\d{1,2}-\d{1,2}))([T\s]?\d{1,2}:\d{1,2}(:\d{1,2}(\.\d+)?)?(([AP]M)|([\+\-][12]?\d:\d{1,2})|Z)?)?)|(\d{1,2}:\d{1,2}(:\d{1,2}(\.\d+)?)?(([AP]M)|([\+\-][12]?\d:\d{1,2})|Z)?))\b",
                RegexOptions.IgnoreCase);


            MatchCollection matches = re.Matches(text);
            if (matches.Count < 2)
                return null;
            var startDate = DateTime.Parse(matches[0].Value);
            var endDate = DateTime.Parse(matches[1].Value);

            endDate = startDate.Date + endDate.TimeOfDay;




            dynamic expando = new System.Dynamic.ExpandoObject();
            expando.StartDate = startDate;
            expando.EndDate = endDate;
            return expando;
        }

        /// <summary>
        /// Returns the second-to-last parenthesised group with its parentheses stripped, so "Sync
        /// (GMT+2) (someone)" yields "GMT+2". With fewer than two groups it keeps oldTimezone,
        /// which also has any parentheses removed.
        /// </summary>
        private string GetTimeZone(string Query, string oldTimezone)
        {
            var timeZonePattern = @"\((.*?)\)";
            MatchCollection subjectMatchCollection = System.Text.RegularExpressions.Regex.Matches(Query, timeZonePattern);
            var timezone = subjectMatchCollection.Count >= 2 ? subjectMatchCollection[subjectMatchCollection.Count - 2].Value : oldTimezone;
            return timezone.Replace("(", "").Replace(")", "");
        }

        /// <summary>
        /// Opens one SMTP session with the host and port from settings, then sends a separate
        /// message to each participant so that every link carries only that recipient's address.
        /// </summary>
        public void Send(Meeting meeting, List<Participate> Participates)
        {

            using (var client = new MailKit.Net.Smtp.SmtpClient())
            {
                // Addresses are parsed before connecting, so a single malformed participant email
                // throws before any message is sent.
                var toEmails = Participates.Select(c => InternetAddress.Parse(c.Email)).ToList();


                client.Connect(ManageData.GetSettingValue("SMTP_HOST"), int.Parse(ManageData.GetSettingValue("SMTP_PORT")), SecureSocketOptions.Auto);
                client.Authenticate(this.SYSMAIL, this.PASS);
                foreach (var toemail in toEmails)
                {


                    //From
                    List<InternetAddress> FromEmail = new List<InternetAddress>
                    {
                        InternetAddress.Parse(this.SYSMAIL)
                    };

                    var message = new MimeMessage();
                    message.From.AddRange(FromEmail);
                    message.To.Add(toemail);
                    message.Subject = meeting.Subject +" Survey";
                    // The recipient is appended after #email= in the form InternetAddress.ToString
                    // produces, so the survey page receives it as a URL fragment.
                    message.Body = new BodyBuilder
                    {
                        HtmlBody = "Thank You for joining meeting! Please click here to respond to the wrap up <strong><a href='" + meeting.SurvayLink + "#email=" + toemail + "'>Survey</a></strong>"
                    }.ToMessageBody();
                    client.Send(message);
                }
                // Passing true sends QUIT before closing the connection.
                client.Disconnect(true);
            }
        }
        /// <summary>
        /// Saves invitations in the order Receive returned them, all through one ManageData
        /// instance.
        /// </summary>
        public void Check()
        {

            List<Invitation> invitations = this.Receive();
            ManageData manageData = new ManageData();
            foreach (var invitation in invitations)
            {
                manageData.SaveInvitation(invitation);
            }


        }


    }
}
