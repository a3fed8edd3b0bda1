/// <summary>
/// Logs an event by category and action, with optional label and value.
/// </summary>
public interface IEventLogger
{
    void logEvent(string category, string action, string label = null, double value = 0);
    
}
