/*
 * PlayStream event data carrying a deletion flag and developer, match hopper and user IDs.
 */
namespace PlayFab.PlayStreamModels
{
    public class TitleHopperConfigUpdatedEventData : PlayStreamEventBase
    {
        public bool Deleted;
        public string DeveloperId;
        public string MatchHopperId;
        public string UserId;
    }
}
