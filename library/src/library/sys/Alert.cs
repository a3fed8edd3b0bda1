using System;
using UnityEngine;

namespace library.sys {
	/// <summary>
	/// A native message box with one button. This host has no native dialogs, so show writes it to
	/// the log.
	/// </summary>
	public class Alert {
		private string title;
		private string message;
		private string button;
		private Action onClose;

		public Alert(string title, string message, string button, Action onClose) {
			this.title = title;
			this.message = message;
			this.button = button;
			this.onClose = onClose;
		}

		public void show() {
			Debug.Log("Alert: " + title + " - " + message + " [" + button + "]");
		}
	}
}
