using static library.util.PDTime;

namespace library.sys {
	/// <summary>
	/// A local notification: title, description, the time until it is due and its id.
	/// </summary>
	public class UniversalNotification {
		private string title;
		private UnityTime timeRemaining;
		private string description;
		private int id;

		public UniversalNotification(string title, UnityTime timeRemaining, string description, int id) {
			this.title = title;
			this.timeRemaining = timeRemaining;
			this.description = description;
			this.id = id;
		}

		public string Title {
			get {
				return title;
			}
		}

		public int ID {
			get {
				return id;
			}
		}
	}
}
