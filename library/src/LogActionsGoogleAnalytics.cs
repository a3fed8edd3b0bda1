/*
 * Implements IEventLogger with a public logEvent that takes a category, an action, an optional
 * label and a numeric value.
 */
using System;

public class LogActionsGoogleAnalytics : IEventLogger
{
	public LogActionsGoogleAnalytics()
	{
	}
	
	public void logEvent(String category, String action, String label = null, double value = 0)
	{
	}
	
	private void logGoogleAnalytics(String category, String action, String label, double value)
	{
	}	
}
