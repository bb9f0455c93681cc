/*
 * Represents one log entry: an event type, the UTC Unix time in milliseconds taken at
 * construction, and an optional list of key and value parameters that GameLog serializes in order.
 */
using System;
using System.Collections.Generic;

namespace QuateVia.game.Logging
{
	public class GameLogEvent
	{
		public GameLogEventType eventType;
        public long timeStamp;
        /// <summary>
        /// Stays null until a parameter is added; a null or empty list passed to AddParameters
        /// leaves it null, so readers must check for null.
        /// </summary>
        public List<LogEventParameter> parameters;

        public GameLogEvent(GameLogEventType eventType, IList<LogEventParameter> logEventParams)
        {
            this.eventType = eventType;
            this.timeStamp = DateTime.UtcNow.UnixTimeStampMilliSeconds();
            AddParameters(logEventParams);
        }

        public GameLogEvent(GameLogEventType eventType, LogEventParameter logEventParam)
        {
            this.eventType = eventType;
            this.timeStamp = DateTime.UtcNow.UnixTimeStampMilliSeconds();
            AddParameter(logEventParam);
        }


        public GameLogEvent(GameLogEventType eventType)
        {
            this.eventType = eventType;
            this.timeStamp = DateTime.UtcNow.UnixTimeStampMilliSeconds();
        }

        public void AddParameter(LogEventParameter logEventParam)
        {
            // Creates the list on first use; the parameter is appended as given.
            if (this.parameters == null)
            {
                this.parameters = new List<LogEventParameter>();
            }

            this.parameters.Add(logEventParam);
        }

        public void AddParameters(IList<LogEventParameter> logEventParams)
        {
            // Null or empty input is ignored; otherwise the entries are appended after any
            // existing ones.
            if (logEventParams != null && logEventParams.Count > 0)
            {
                if (this.parameters == null)
                {
                    this.parameters = new List<LogEventParameter>();
                }

                this.parameters.AddRange(logEventParams);
            }
        }
    }
}
