/*
 * Sends debug text to Unity's console, as an error line when bError is set.
 */
using UnityEngine;

/// <summary>
/// 调试信息输出
/// </summary>
public static class TestInfoOut
{
    public static void SetOutInfo(string strInfo, bool bError)
    {
        if (bError)
        {
            Debug.LogError(strInfo);
            return;
        }
        Debug.Log(strInfo);
    }
}
