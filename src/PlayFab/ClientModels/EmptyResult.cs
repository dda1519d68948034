/*
 * Result type for PlayFab client calls that return no data fields.
 */
using System;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
   [Serializable]
    public class EmptyResult : PlayFabResultCommon
    {
    }
}
