/// <summary>
/// Whether an analytics event (named after its enum value) has been sent; AnalyticsManager keeps the
/// sent ones in the player's meta info so each is sent once.
/// </summary>
public class AnalyticToggle
{
    public string analytic;
    public bool status;

    public AnalyticToggle(string _analytic, bool _status)
    {
        analytic = _analytic;
        status = _status;
    }

    /// <summary>
    /// A toggle for an event not sent yet.
    /// </summary>
    public AnalyticToggle(System.Enum analyticEvent) : this(analyticEvent.ToString(), false)
    {
    }

    public AnalyticToggle(System.Enum analyticEvent, bool _status) : this(analyticEvent.ToString(), _status)
    {
    }
}
