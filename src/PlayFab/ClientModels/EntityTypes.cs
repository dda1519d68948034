namespace PlayFab.ClientModels
{
    /// <summary>
    /// Defines the base entity types used by the PlayFab Service
    /// </summary>
    public enum EntityTypes
    {
        /// <summary>
        /// The enum member names are the exact lowercase entity type strings, so renaming one
        /// changes the value that is sent.
        /// </summary>
        title, //ne:title
        master_player_account, //ne:master_player_account
        title_player_account, //ne:title_player_account
        character, //ne:character
        group, //ne:group
        service, //ne:service
    }
}
