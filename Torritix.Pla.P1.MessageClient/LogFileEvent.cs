/*
 * Wraps a tagged binary payload as a telemetry event and turns it into a message string. The
 * constructor stamps a new unique id and the current UTC time, and GetEventJson adds six named
 * fields to a list that MessageTransformer builds into the message.
 */
using System;
using System.Collections.Generic;
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.Common.Dto;

namespace Torritix.Pla.P1.MessageClient
{
    internal class LogFileEvent : TelemetryEvent
    {
        #region Properties 

        internal string EventTag { get; set; }
        internal byte[] EventValue { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Being private, this leaves the three-argument constructor as the only way for code
        /// outside the class to create an event.
        /// </summary>
        private LogFileEvent() { }
        internal LogFileEvent(EventTelementryType eventType, string eventTag, byte[] eventValue)
        {
            EventUniqueId = Guid.NewGuid();           
            EventCreatedUtc = DateTime.UtcNow;
            EventTag = eventTag;
            this.EventTelementryType = eventType;
            // Taken from a separate UtcNow call, so it can be slightly later than EventCreatedUtc.
            EventSentUtc = DateTime.UtcNow;
            EventValue = eventValue;
        }

        #endregion

        #region Methods

        internal string GetEventJson()
        {
            var fieldList = new List<JsonFieldItem>();
            MessageTransformer.FieldsUpdate(fieldList, "EUID", EventUniqueId.ToString());
            MessageTransformer.FieldsUpdate(fieldList, "TS", EventCreatedUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fieldList, "ESTS", EventSentUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fieldList, "ET", EventTag);
            MessageTransformer.FieldsUpdate(fieldList, "ETT", EventTelementryType.ToString());
            // Base64 carries the raw bytes as text; a null EventValue makes Convert.ToBase64String
            // throw ArgumentNullException, so no message is built.
            MessageTransformer.FieldsUpdate(fieldList, "EV", Convert.ToBase64String(EventValue));            
            return MessageTransformer.FieldsToMessage(fieldList);
        }

        #endregion
    }
}
