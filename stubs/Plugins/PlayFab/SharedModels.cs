// Stands in for the PlayFab SDK's shared model bases, its PlayStream event base and its server models' namespace.
namespace PlayFab.SharedModels
{
    /// <summary>Base of every answer model.</summary>
    public class PlayFabResultCommon
    {
    }
}

namespace PlayFab.PlayStreamModels
{
    /// <summary>Base of the PlayStream event payloads; the game's own events add their fields.</summary>
    public class PlayStreamEventBase
    {
    }
}

namespace PlayFab.ServerModels
{
    /// <summary>The game names this namespace in a using and calls none of the server API; this marker keeps the namespace in being.</summary>
    internal static class ServerModelsNamespace
    {
    }
}
