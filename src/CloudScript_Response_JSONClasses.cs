/*
 * Serializable result shapes for cloud-script calls. Each carries a code and a message, and the ad
 * response adds a next-time value and a list of reward items; an enum of ad types follows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[Serializable]
public struct CloudScriptCustomResponse
{
    public int code;
    public string msg;
}

[Serializable]
public struct GenericResponse
{
    public int code;
    public string msg;
}

[Serializable]
public struct AdResponse
{
    public int code;
    public string msg;  
    
    public int nextTime;
    public List < GatchaResult.ItemInfo > rewards;
}

[Serializable]
public enum AdType
{
    Prebattle = 0,
    RandomReward1 = 1,
    RandomReward2 = 2,
}
