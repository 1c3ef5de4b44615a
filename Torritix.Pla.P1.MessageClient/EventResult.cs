using Torritix.Pla.P1.Common;
using System;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Event Result
    /// </summary>
    public class EventResult
    {
        private Exception _exception;
        /// <summary>
        /// Event Unique Id
        /// </summary>
        public string EUID { get; set; }
        /// <summary>
        /// Event Sent Type
        /// </summary>
        public EventSentType SentType { get; set; }
        /// <summary>
        /// Flag denotes success/failure
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Exception
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
            // Every assigned exception is filtered first, so the getter may return an instance
            // other than the one assigned.
            set
            {
                _exception = ExceptionAnalyzer.HideSensitiveData(value);
            }
        }
        /// <summary>
        /// Message
        /// </summary>
        public string Message { get; set; }
    }
}
