/*
 * Runs SDKManager against QuickSDK and Lua hooks that count logins and record switches, update
 * results and role data. Start imports the user and building tables, stores local account data in
 * GameManager, and returns the SDK component. Results appear as Lua globals or as host log lines
 * checked with GameHost.Logged. Several SDK answers arrive a frame later, so those checks follow
 * GameHost.Frames.
 */
using System;
using System.Reflection;
using LuaFramework;
using quicksdk;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SdkTests
{
    /// <summary>
    /// The Lua hooks answer the SDK's lookups with fixed values, and GetGoldByGiftPack multiplies
    /// the pack id by 100.
    /// </summary>
    const string strLua = "function QuickSdkLogin(uid, token) nLogin = (nLogin or 0) + 1 strUid = uid strToken = token end" +
        " function Logins() return nLogin, strUid, strToken end" +
        " panel_passport = { newaccountok = function() bSwitched = true end } function Switched() return bSwitched end" +
        " function GetGoldByGiftPack(id) return id * 100 end function getres(k) return 42 end" +
        " function getuserdata(k) if k == 'vip' then return 3 end return 90000 end" +
        " function getuserdatabychildname(a, k) if k == 'name' then return 'guild' end return 70000 end" +
        " update_check = { setresult = function(r) strResult = r end } function Result() return strResult end" +
        " _GameData = { user_info = { id = 1001, name = 'me' }, building_info_kv = { a = { type = 10, level = 6 } } }" +
        " function Main() GetTable('_GameData.user_info') GetTable('_GameData.building_info_kv') end";

    static SDKManager Start()
    {
        GameHost.Start(strLua);
        GameHost.Mager<GameManager>("GameManager").SetLocalData("acc", "pw", "1001", "12", "1", "quick");
        return GameHost.Mager<SDKManager>("SDK");
    }

    [Fact]
    public void LoginReachesLuaAndAFailedLoginIsRetried()
    {
        SDKManager sdk = Start();
        Assert.True(SDKManager.bInitSdk);
        Assert.True(GameHost.Logged("QuickSDK.hideToolBar"));
        sdk.LoginToServer();
        // The login reaches Lua only on the next frame.
        Assert.Null(Util.CallGlobalMethod("Logins")[0]);
        GameHost.Frames(1);
        object[] res = Util.CallGlobalMethod("Logins");
        Assert.Equal(1.0, res[0]);
        // The uid is quick_ joined to the device's unique id.
        Assert.Equal("quick_" + SystemInfo.deviceUniqueIdentifier, res[1]);
        Assert.False(string.IsNullOrEmpty((string)res[2]));

        sdk.GetComponent<EventHandle>().onLoginFailed(new ErrorMsg { errMsg = "denied" });
        GameHost.Frames(1);
        Assert.True(GameHost.Logged("loginFail, denied"));
        // A failed login is logged and retried on the next frame, which raises the count to 2.
        Assert.Equal(2.0, Util.CallGlobalMethod("Logins")[0]);

        sdk.LoginOut();
        GameHost.Frames(2);
        Assert.Equal(3.0, Util.CallGlobalMethod("Logins")[0]);
        Assert.True(sdk.IsChangeAccount());
        sdk.GetComponent<EventHandle>().onSwitchAccountSuccess(new UserInfo());
        Assert.Equal(true, Util.CallGlobalMethod("Switched")[0]);
    }

    [Fact]
    public void PayAnswersUnpaidUnlessTheTestSetsItPaid()
    {
        SDKManager sdk = Start();
        sdk.BuyFromShop("sku", 5, 1, "pack", "4.99", 77);
        GameHost.Frames(1);
        // 500 is GetGoldByGiftPack(5), the pack id times 100.
        Assert.True(GameHost.Logged("TDGAVirtualCurrency.OnChargeRequest 77 sku 4.99 USD 500 NJ1"));
        Assert.True(GameHost.Logged("cpOrderID=1|12|1001|5"));
        // By default, paying is answered as unpaid, so the failure path runs and no success is
        // logged.
        Assert.True(GameHost.Logged("Pay Fail,quick_1|12|1001|5,1|12|1001|5,1"));
        Assert.False(GameHost.Logged("OnChargeSuccess"));

        QuickSDK.getInstance().AnswerPaidForTest(true);
        try
        {
            sdk.BuyFromShop("sku", 6, 1, "pack", "9.99", 78);
            GameHost.Frames(1);
            Assert.True(GameHost.Logged("Buy ok"));
            Assert.True(GameHost.Logged("TDGAVirtualCurrency.OnChargeSuccess 78"));
        }
        finally
        {
            // The paid answer lives on the shared QuickSDK instance, so it is reset even when an
            // assertion fails, and later tests stay unpaid.
            QuickSDK.getInstance().AnswerPaidForTest(false);
        }
    }

    [Fact]
    public void RoleReportsCarryTheRoleAndMissionsAreReportedOnce()
    {
        SDKManager sdk = Start();
        sdk.CreateNewAccount(1001, "me", 12, 0);
        // A new role reports balance 0 and level 1.
        Assert.True(GameHost.Logged("QuickSDK.createRole gameRoleBalance=0 gameRoleID=1001 gameRoleLevel=1 gameRoleName=me"));
        sdk.EnterServer();
        // Balance 42 comes from getres, level 6 from the imported building table, vip 3 and party
        // name guild from the Lua hooks, and the server name repeats the server id.
        Assert.True(GameHost.Logged("QuickSDK.enterGame gameRoleBalance=42 gameRoleID=1001 gameRoleLevel=6 gameRoleName=me partyName=guild serverID=12 serverName=12 vipLevel=3"));
        // Power and party id take the default numbers that getuserdata and getuserdatabychildname
        // return.
        Assert.True(GameHost.Logged("gameRolePower=90000 partyId=70000"));
        sdk.RoleLVUp(7);
        Assert.True(GameHost.Logged("gameRoleLevel=7"));

        sdk.StartMission("m1");
        sdk.StartMission("m1");
        sdk.CompletedMission("m1");
        sdk.FailMission("m2", "lost");
        // Starting the same mission twice reports it once.
        Assert.Single(Host.LogLines.FindAll(l => l == "TDGAMission.OnBegin m1"));
        Assert.True(GameHost.Logged("TDGAMission.OnCompleted m1"));
        Assert.True(GameHost.Logged("TDGAMission.OnFailed m2 lost"));
        sdk.SetLV(9);
        Assert.True(GameHost.Logged("TDGAAccount.SetLevel 1001 9"));
    }

    [Fact]
    public void WithoutJavaTheGameFallsBackAtOnce()
    {
        SDKManager sdk = Start();
        string strResult;
        Assert.False(sdk.ParseURL("localhost", out strResult));
        Assert.Equal("127.0.0.1", strResult);
        Assert.False(sdk.ParseURL("http://localhost:8080/x", out strResult));
        Assert.Equal("127.0.0.1", strResult);
        Assert.Equal(new[] { "", "", "" }, new[] { sdk.GetLanguage(), sdk.GetClipBoard(), sdk.GetMemory() });
        // No lookup waits on Java, so no answer comes later.
        GameHost.Frames(60 * 21);
        // After 21 seconds, update_check.setresult has still not been called.
        Assert.Null(Util.CallGlobalMethod("Result")[0]);

        // The message box's ReStart cannot restart without Java: the game quits, the box stays.
        LocalMsgBox box = GameHost.Mager<GameManager>("GameManager").LocalBox;
        box.OPenMsg("restart", MsgType.Type_ReStart);
        Assert.Equal("ReStart", box.transform.Find("blue_retry/Text").GetComponent<Text>().text);
        box.transform.Find("blue_retry").GetComponent<Button>().onClick.Invoke();
        Assert.True(Host.bQuit);
        Assert.True(box.gameObject.activeSelf);
    }

    [Fact]
    public void CallsBeforeTheSdkIsInitialisedDoNothing()
    {
        // Prepare loads the script without GameHost.Start, so the SDK stays uninitialised.
        GameHost.Prepare(strLua);
        GameHost.Frames(1);
        SDKManager sdk = GameHost.Mager<SDKManager>("SDK");
        sdk.LoginToServer();
        sdk.EnterServer();
        GameHost.Frames(1);
        // Each call made before initialisation logs "SDK is not init" once and goes no further, so
        // two calls give two lines and no login.
        Assert.Equal(2, Host.LogLines.FindAll(l => l == "SDK is not init").Count);
        Assert.False(GameHost.Logged("QuickSDK.login"));
    }
}
