/*
 * Keeps one shared store of pending local notifications keyed by integer ID, reached through the
 * lazily created Instance. Callers must run init before any createNotification overload, because
 * the dictionary is only built there. The convenience overloads build a UniversalNotification and
 * pass it to the overload that stores it.
 */
using UnityEngine;
using static library.util.PDTime;
using System.Collections.Generic;

namespace library.sys {
	public class AppNotifications {
		protected static AppNotifications instance;
		protected Dictionary<int, UniversalNotification> localNotifications;

		public static AppNotifications Instance {
			get {
				if (instance == null) {
					instance = new AppNotifications();
				}
				return instance;
			}
		}

		public void init() {
			this.localNotifications = new Dictionary<int, UniversalNotification>();
			clearAllNotifications();
		}

		public void createNotification(string title, string description, UnityTime timeRemaining, int id) {
			UniversalNotification un = new UniversalNotification(title, timeRemaining, description, id);
			this.createNotification(un);
		}

		public void createNotification(string title, string description, int seconds, int id = -1) {
			UnityTime ut = new UnityTime();
			ut.Days = 0.0f;
			ut.Weeks = 0.0f;
			ut.Hours = 0.0f;
			ut.Minutes = 0.0f;
			ut.Seconds = seconds;
			// For example, 90 seconds gives TotalMillis 90000, while the larger units stay zero,
			// so the seconds alone carry the delay.
			ut.TotalMillis = seconds * 1000;
			this.createNotification(title, description, ut, id);
			UniversalNotification un = new UniversalNotification(title, ut, description, id);
			this.createNotification(un);
		}

		public void createNotification(UniversalNotification uN) {
			Debug.Log("UN: " + uN.Title);
			// An ID already present is skipped, so the first notification stored under an ID wins.
			// With the default id of -1, later calls all land on that same key.
			if (localNotifications.ContainsKey(uN.ID)) {
				return;
			}
			localNotifications.Add(uN.ID, uN);
		}

		public void clearAllNotifications() {
			Debug.Log ("Clearing Notifications");
		}

		protected AppNotifications() {
		}
	}
}
