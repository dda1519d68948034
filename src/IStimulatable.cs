using UnityEngine;
using UnityEngine.EventSystems;

public interface IStimulatable : IEventSystemHandler
{
    /// <summary>
    /// canStimulated is settable by callers, separate from the read-only IsStimulated state.
    /// </summary>
    bool canStimulated { get; set; }

    bool IsStimulated { get; }

    StimulationInfo CurrentStimulationInfo { get; }

    /// <summary>
    /// 对外接口, 收到刺激后应对此返回bool, 注释说明下述状况(维持着一个同样的stimulation效果)返回什么
    /// </summary>
    bool GetStimulated(StimulationInfo info);

    /// <summary>
    /// 不应在此调用reset stimulation 因为需要reset的情况出现时 对外接口GetStimulated已经设值了newStimulation
    /// </summary>
    /// <param name="info">Info.</param>
    void StopStimulated(StimulationInfo info);
}
