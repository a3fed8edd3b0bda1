/*
 * A lazily created singleton that fans each logged event out to every registered IEventLogger, but
 * only while SystemParameters.isOnline() returns true. Loggers are kept in the order they were
 * added. logEvent reuses the shared eventData field, overwriting it with each logger in turn. A
 * logger set through setEventData is replaced there once logEvent reaches a logger.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace library.data
{
    public class EventManager
    {
        private static EventManager instance;
        private IEventLogger eventData;

        private List<IEventLogger> eventLoggers = new List<IEventLogger>();

        public static EventManager Instance
        {
            get { return EventManager.getInstance(); }
        }

        /// <summary>
        /// The protected constructor makes outside code reach the single object through Instance.
        /// </summary>
        protected EventManager() {
        }

        protected static EventManager getInstance()
        {
            if (instance == null)
            {
                instance = new EventManager();
            }
            return instance;
        }


        public void setEventData(IEventLogger input)
        {
            this.eventData = input;
            if (eventData != null)
            {
                Debug.Log("data is now set");
            }
 
        }

        public void addEventLogger(IEventLogger input)        {
            eventLoggers.Add(input);
        }

        public void logEvent(string category, string action, string label = null, double value = 0)
        {
            if (SystemParameters.isOnline())
            {
                int numLoggers = eventLoggers.Count();
                for (int i = 0; i < numLoggers; i++)
                {
                    this.eventData = eventLoggers[i];
                    // Null entries added through addEventLogger are skipped here.
                    if (this.eventData != null)
                    {
                        this.eventData.logEvent(category, action, label, value);
                    }
                }

            }
        }

    }

}
