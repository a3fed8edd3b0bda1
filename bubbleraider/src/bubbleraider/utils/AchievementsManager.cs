/*
 * Forwards achievement progress to GameActions through one shared instance made on first request,
 * logging each call and choosing between the completion and the progress report.
 */
namespace bubbleraider.utils
{
	using library.util;
	using UnityEngine;

	/// <summary>
	/// Publishes achievement progress through GameActions; progress 100 completes the achievement.
	/// </summary>
	public class AchievementsManager
	{
		private static AchievementsManager instance;

		public static AchievementsManager getInstance()
		{
			if (instance == null)
			{
				instance = new AchievementsManager();
			}
			return instance;
		}

		public void publishAchievement(string achievementId, int progress)
		{
			Debug.Log("Achievement " + achievementId + ": " + progress);
			// Values above 100 also complete, e.g. 120, while 99 goes out as progress.
			if (progress >= 100)
			{
				GameActions.getInstance().publishAchievementComplete(achievementId);
			}
			else
			{
				GameActions.getInstance().publishAchievementProgress(achievementId, progress);
			}
		}
	}
}
