/// <summary>
/// One stimulus a stimulator sends to a stimulatable: who sent it, what to do, its priority (a
/// lower value wins), the element it is meant for (None for all) and whether to show the alert.
/// </summary>
public struct StimulationInfo
{
    public IStimulator sender;
    public StimulationType type;
    public int priority;
    public ElementType elemenType;
    public bool showFx;

    public static StimulationInfo Empty
    {
        get { return default(StimulationInfo); }
    }
}
