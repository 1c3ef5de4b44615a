/*
 * A hardware telemetry event: the constructor stamps a new id and UTC times, and GetEventJson
 * turns the fields into a message through MessageTransformer.
 */
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.Common.Dto;
using System;
using System.Collections.Generic;

namespace Torritix.Pla.P1.MessageClient
{
    internal class HardwareDdvEvent: TelemetryEvent
    {      
        internal HardwareEventType EventType { get; set; }     
        internal byte[] EventValue { get; set; }     
       
        private HardwareDdvEvent()
        {
        }
        /// <summary>
        /// Creation and send times come from two separate UtcNow reads, so they can differ by the
        /// time between the two statements.
        /// </summary>
        internal HardwareDdvEvent(HardwareEventType eventType, byte[] eventValue)
        {
            EventUniqueId = Guid.NewGuid();
            EventCreatedUtc = DateTime.UtcNow;
            EventType = eventType;
            EventTelementryType = EventTelementryType.HW;
            EventSentUtc = DateTime.UtcNow;
            EventValue = eventValue;
           
        }
        /// <summary>
        /// Field names are short keys, each added with padding off and case kept.
        /// </summary>
        internal string GetEventJson()
        {
            List<JsonFieldItem> jsonFields = new List<JsonFieldItem>();
            MessageTransformer.FieldsUpdate(jsonFields, "EUID", EventUniqueId.ToString(), autoPadding: false, isCaseSensitive: true);
            // Timestamps carry milliseconds and no zone marker; the values are UTC because both
            // come from DateTime.UtcNow.
            MessageTransformer.FieldsUpdate(jsonFields, "TS", EventCreatedUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"), autoPadding: false, isCaseSensitive: true);
            MessageTransformer.FieldsUpdate(jsonFields, "ESTS", EventSentUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"),false,true);            
            MessageTransformer.FieldsUpdate(jsonFields, "ET", EventType.ToString(), autoPadding: false, isCaseSensitive: true);
            MessageTransformer.FieldsUpdate(jsonFields, "ETT", EventTelementryType.ToString(), autoPadding: false, isCaseSensitive: true);
            // Raw bytes are sent as Base64; a null EventValue makes Convert.ToBase64String throw
            // ArgumentNullException.
            MessageTransformer.FieldsUpdate(jsonFields, "EV", Convert.ToBase64String(EventValue), autoPadding: false, isCaseSensitive: true);
            MessageTransformer.FieldsUpdate(jsonFields, "SRC", SRC, autoPadding: false, isCaseSensitive: true);
            return MessageTransformer.FieldsToMessage(jsonFields);
        }
    }
}
