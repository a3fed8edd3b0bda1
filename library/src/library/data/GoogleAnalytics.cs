/*
 * Queues event hits as query strings and sends them to the Google Analytics collect endpoint one
 * at a time from Unity's Update loop. trackEvent builds each hit from the version, trackingId, a
 * device-based client id and the escaped event fields, then appends it to eventQueue. Update
 * starts a WWW request for the oldest queued hit only when no request is in flight. getInstance
 * creates a GameObject hosting the component on first use. Awake and Update point the static
 * instance at the live component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace library.data
{

    internal class GoogleAnalytics : MonoBehaviour
    {
        int version = 1;
        private string clientId;
        private List<string> eventQueue = new List<string>();
        private WWW www;
        private static GoogleAnalytics instance;

        public string trackingId = "UA-XXXXXXXX-X";

        public GoogleAnalytics() { }

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            instance = this;

            if (www != null)
            {
                // A finished or failed request is simply dropped with no retry, so a failed hit is
                // lost.
                if (www.isDone)
                {
                    www = null;
                }
                else if (!string.IsNullOrEmpty(www.error))
                {
                    www = null;
                }
            }


            if (www == null && eventQueue.Count > 0)
            {
                string action = eventQueue[0];
                eventQueue.RemoveAt(0);
                // A random z value is appended so that repeated hits produce distinct URLs.
                www = new WWW("https://www.google-analytics.com/collect?" + action + "&z=" + new System.Random().Next());
            }
        }

        string buildAction(string type)
        {
            return "v=" + version + "&tid=" + trackingId + "&cid=" + getClientId() + "&t=" + type;
        }

        string getClientId()
        {
            if (clientId == null)
            {
                // The id is cached after the first call, so every hit from this component carries
                // the same cid.
                clientId = SystemParameters.getDeviceId();
            }
            return clientId;
        }

        void queueAction(string action)
        {
            eventQueue.Add(action);
        }
 

        public static GoogleAnalytics getInstance()
        {
            if (instance == null)
            {
                instance = new GameObject("GoogleAnalytics").AddComponent<GoogleAnalytics>();
            }


            return instance;
        }




        public void trackEvent(string category, string action, string label, double value)
        {
            string eventAction = buildAction("tracking");
            eventAction += "&ec=" + WWW.EscapeURL(category);
            eventAction += "&ea=" + WWW.EscapeURL(action);
            if (label != null)
            {
                eventAction += "&el=" + WWW.EscapeURL(label);
            }

            // NaN and infinite values are left out, so such hits carry no ev field.
            if (!double.IsNaN(value) && (value != double.PositiveInfinity) && (value != double.NegativeInfinity))
            {
                eventAction += "&ev=" + value;
            }
            queueAction(eventAction);
        }
    }
}
