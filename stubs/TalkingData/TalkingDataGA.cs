// Stand-in for the TalkingData game analytics service: each call and its arguments go to the log.
using System.Collections.Generic;
using UnityEngine;

public static class TalkingDataGA
{
    public static void OnStart(string appId, string channelId)
    {
        Debug.Log("TalkingDataGA.OnStart " + appId + " " + channelId);
    }

    public static void OnEnd()
    {
        Debug.Log("TalkingDataGA.OnEnd");
    }

    public static void OnKill()
    {
        Debug.Log("TalkingDataGA.OnKill");
    }

    public static void OnEvent(string actionId, Dictionary<string, object> parameters)
    {
        Debug.Log("TalkingDataGA.OnEvent " + actionId + " " + parameters.Count);
    }
}

public class TDGAAccount
{
    string strAccount;

    public static TDGAAccount SetAccount(string accountId)
    {
        Debug.Log("TDGAAccount.SetAccount " + accountId);
        return new TDGAAccount { strAccount = accountId };
    }

    public void SetLevel(int level)
    {
        Debug.Log("TDGAAccount.SetLevel " + strAccount + " " + level);
    }

    public void SetAccountName(string accountName)
    {
        Debug.Log("TDGAAccount.SetAccountName " + strAccount + " " + accountName);
    }

    public void SetGameServer(string gameServer)
    {
        Debug.Log("TDGAAccount.SetGameServer " + strAccount + " " + gameServer);
    }
}

public static class TDGAVirtualCurrency
{
    public static void OnChargeRequest(string orderId, string iapId, double currencyAmount, string currencyType, double virtualCurrencyAmount, string paymentType)
    {
        Debug.Log("TDGAVirtualCurrency.OnChargeRequest " + orderId + " " + iapId + " " + currencyAmount + " " + currencyType + " " + virtualCurrencyAmount + " " + paymentType);
    }

    public static void OnChargeSuccess(string orderId)
    {
        Debug.Log("TDGAVirtualCurrency.OnChargeSuccess " + orderId);
    }
}

public static class TDGAItem
{
    public static void OnPurchase(string item, int itemNumber, double priceInVirtualCurrency)
    {
        Debug.Log("TDGAItem.OnPurchase " + item + " " + itemNumber + " " + priceInVirtualCurrency);
    }

    public static void OnUse(string item, int itemNumber)
    {
        Debug.Log("TDGAItem.OnUse " + item + " " + itemNumber);
    }
}

public static class TDGAMission
{
    public static void OnBegin(string missionId)
    {
        Debug.Log("TDGAMission.OnBegin " + missionId);
    }

    public static void OnCompleted(string missionId)
    {
        Debug.Log("TDGAMission.OnCompleted " + missionId);
    }

    public static void OnFailed(string missionId, string cause)
    {
        Debug.Log("TDGAMission.OnFailed " + missionId + " " + cause);
    }
}
