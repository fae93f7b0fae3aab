/*
 * Builds the HTML body of an event mail. ParseEvent fills a format object with a header and one
 * font-tagged line per event. MailContent assembles the pieces through the virtual FinishParse the
 * first time it is read. RealTimeEvent renders a single section; HistoryEvent appends a gray
 * history section and counts both lists in EventCount. Each header and event line starts with
 * Environment.NewLine and ends with a br tag because the mail is sent as HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using valderen.Dravonix.Relation;


namespace valderen.Dravonix.MailEvent
{
    class MailEventFormat
    {
        protected string m_csContent = string.Empty;

        public MailEventFormat()
        {

        }

        public string MailContent
        {
            get
            {
                // Content is assembled lazily and then kept: once it is non-empty it is never
                // rebuilt, so ParseEvent must run before the first read. The base FinishParse does
                // nothing, so a plain MailEventFormat returns an empty string and retries on each
                // read.
                if (string.IsNullOrEmpty(m_csContent))
                {
                    FinishParse();
                }
                return m_csContent;
            }
        }

        public int EventCount
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the attribute text placed inside the font tag. Red and unmapped colors give an
        /// empty attribute, which leaves the tag with no color.
        /// </summary>
        private string FontColor(FontColorType FC)
        {
            string csFontColor = string.Empty;
            switch (FC)
            {
                case FontColorType.Black:
                    csFontColor = "color = #000000";
                    break;
                case FontColorType.Gray:
                    csFontColor = "color = #AAAAAA";
                    break;
                case FontColorType.Red:
                    csFontColor = "";
                    break;
            }
            return csFontColor;

        }

        private string MailGreetings(MailGreetingsType MG)
        {
            string csGreets = string.Empty;
            switch (MG)
            {
                case MailGreetingsType.Greetings:
                    csGreets = "Dear ,";
                    break;
                case MailGreetingsType.NoEvent:
                    csGreets = "No Event Now!";
                    break;
                case MailGreetingsType.HaveEvent:
                    csGreets = "We have event! ";
                    break;
                case MailGreetingsType.HistoryEvent:
                    csGreets = "History event!";
                    break;
            }
            return csGreets;
        }

        protected string ContentHeader(MailGreetingsType MGType)
        {
            
            StringBuilder csHeader = new StringBuilder();
            // {0} is the color attribute and {1} the greeting, e.g. <font color = #AAAAAA >
            // History event! </font><br> for HistoryEvent.
            string csTemp = "<font {0} > {1} </font><br>";
            switch (MGType)
            {
                case MailGreetingsType.HaveEvent:
                    csHeader.Append(System.Environment.NewLine);
                    csHeader.Append(string.Format(csTemp, FontColor(FontColorType.Black), MailGreetings(MailGreetingsType.HaveEvent)));
                    break;
                case MailGreetingsType.HistoryEvent:
                    csHeader.Append(System.Environment.NewLine);
                    csHeader.Append(string.Format(csTemp, FontColor(FontColorType.Gray), MailGreetings(MailGreetingsType.HistoryEvent)));
                    break;
                case MailGreetingsType.NoEvent:
                    csHeader.Append(System.Environment.NewLine);
                    csHeader.Append(string.Format(csTemp, FontColor(FontColorType.Gray), MailGreetings(MailGreetingsType.NoEvent)));
                    break;
                case MailGreetingsType.Greetings:
                    csHeader.Append(System.Environment.NewLine);
                    csHeader.Append(string.Format(csTemp, FontColor(FontColorType.Black), MailGreetings(MailGreetingsType.Greetings)));
                    break;
            }

            return csHeader.ToString();
        }

        protected virtual void FinishParse() { }

        protected string ParseBody(List<Alarm2EventItem> vEvents, FontColorType color)
        {
            StringBuilder csNormalEvent = new StringBuilder();
            // Columns in order are display date, event name, translated device relation, alarm
            // title and remark, separated by three spaces.
            string csTemp = "<font {0} > {1}   {2}   {3}   {4}   {5}</font><br>";            
            string fontArrtr = FontColor(color);
            foreach (Alarm2EventItem ev in vEvents)
            {
                csNormalEvent.Append(System.Environment.NewLine);
                csNormalEvent.Append(string.Format(csTemp,
                        fontArrtr,
                        TranslateUtil.ConvertDisplayDate(ev.LogTime),
                        ev.Name,
                        RelationManager.Instance.DeviceMap.TranslateRelation(ev),
                        TranslateUtil.GetAlarmTitle(ev.AlertType),
                        ev.DisplayRemark));
            }
            return csNormalEvent.ToString();
        }
    }



    class RealTimeEvent : MailEventFormat
    {
        public RealTimeEvent()
        {

        }

        public void ParseEvent(List<Alarm2EventItem> vEvents)
        {
            // An empty list still gets the NoEvent header with an empty body, so the realtime part
            // is never blank.
            if (vEvents.Count > 0)
            {
                m_csHeader = ContentHeader(MailGreetingsType.HaveEvent);
                m_csBody = ParseBody(vEvents, FontColorType.Black);
            }  
            else
            {
                m_csHeader = ContentHeader(MailGreetingsType.NoEvent);
            }

            // Set here so that HistoryEvent can overwrite it with the combined count.
            EventCount = vEvents.Count;
        }
        

        protected override void FinishParse()
        {
            StringBuilder csTotalBody = new StringBuilder();
            csTotalBody.Append(m_csHeader);
            csTotalBody.Append(m_csBody);
            m_csContent = csTotalBody.ToString();
        }


        protected string m_csHeader = string.Empty;
        protected string m_csBody = string.Empty;
    }


    class HistoryEvent : RealTimeEvent
    {
        public HistoryEvent()
        {

        }

        public void ParseEvent(List<Alarm2EventItem> vRealtimeEvents, List<Alarm2EventItem> vHistoryEvents)
        {
            // The inherited single-list ParseEvent fills the realtime header and body and sets
            // EventCount to the realtime count, which is replaced below.
            ParseEvent(vRealtimeEvents);
            // With no history events the history header and body stay empty, so only a trailing
            // newline follows the realtime part.
            if (vHistoryEvents.Count > 0)
            {
                m_csHistoryHeader = ContentHeader(MailGreetingsType.HistoryEvent);
                m_csHistoryBody = ParseBody(vHistoryEvents, FontColorType.Gray);
            }
            // For example, 3 realtime and 4 history events give an EventCount of 7.
            EventCount = vRealtimeEvents.Count + vHistoryEvents.Count;
        }

        protected override void FinishParse()
        {
            StringBuilder csTotalBody = new StringBuilder();
            csTotalBody.Append(m_csHeader);
            csTotalBody.Append(m_csBody);
            csTotalBody.Append(System.Environment.NewLine);
            csTotalBody.Append(m_csHistoryHeader);
            csTotalBody.Append(m_csHistoryBody);
            m_csContent = csTotalBody.ToString();
        }

        private string m_csHistoryHeader = string.Empty;
        private string m_csHistoryBody = string.Empty;

    }

}
