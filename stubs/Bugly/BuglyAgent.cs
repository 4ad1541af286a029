// Stand-in for the Bugly crash reporting service: each call and its arguments go to the log.
using UnityEngine;

public static class BuglyAgent
{
    public static void InitWithAppId(string appId)
    {
        Debug.Log("BuglyAgent.InitWithAppId " + appId);
    }

    public static void EnableExceptionHandler()
    {
        Debug.Log("BuglyAgent.EnableExceptionHandler");
    }

    public static void SetUserId(string userId)
    {
        Debug.Log("BuglyAgent.SetUserId " + userId);
    }
}
