using UnityEngine;

namespace library.sys {
	/// <summary>
	/// Receives messages from the native side. Nothing in the game listens for them, so each is
	/// written to the log.
	/// </summary>
	public class EventHandler {
		protected static EventHandler instance;

		public static EventHandler getInstance() {
			if (instance == null) {
				instance = new EventHandler();
			}
			return instance;
		}

		public void callback(string message) {
			Debug.Log("Native callback: " + message);
		}

		protected EventHandler() {
		}
	}
}
