/*
 * Connects the game to native Android helpers, analytics, crash reporting and one per-channel
 * ChannelSDK adapter. Init does its work only when AppConst.bUseVelroZoSDK is set: it starts
 * BuglyAgent and TalkingDataGA, takes the current Unity activity and the Java class chosen by
 * AppConst.nLoginType, then adds and initializes the matching adapter component on this
 * GameObject. Most other methods either forward to that adapter, doing nothing when it is null, or
 * call a static Java method after checking curActivity and curclass, logging and returning a
 * default on failure. URL resolution is asynchronous and delivers its result once to the Lua
 * update_check module.
 */
using UnityEngine;
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using quicksdk.SimpleJSON;

namespace LuaFramework
{
    public class SDKManager : Base
    {
        private AndroidJavaObject curActivity = null;
        private AndroidJavaClass curclass = null;
        private ChannelSDK SDKScr;
        /// <summary>
        /// Armed by ParseURL; whichever of SetIP or the timeout coroutine sees it first clears it
        /// and delivers the result, so the other does nothing.
        /// </summary>
        private bool bWaitForResult = false;
        /// <summary>
        /// Start time of the current resolution, used only to log how long the Java answer took.
        /// </summary>
        private float fRecordTime = 0.0f;
        private double fPrice = 0;
        /// <summary>
        /// Game pack id of the last BuyFromShop call; it is the last field of CreateOrderNum and is
        /// 0 before any purchase.
        /// </summary>
        private int nPackID = 0;

        /// <summary>
        /// SDK pack id of the pending purchase, kept from BuyFromShop until BuyOK reports its
        /// success and resets it to 0.
        /// </summary>
        private int nSdkPackID = 0;
        private int nGameGold = 0;

        /// <summary>
        /// Mission ids already reported, one list per event kind, so each id is reported at most
        /// once per list until Init clears them.
        /// </summary>
        private List<string> MissionStartList = new List<string>();
        private List<string> MissionCompleteList = new List<string>();
        private List<string> MissionFailtList = new List<string>();

        private string strName = "userProduct";
        private string strCurID = "";
        private string struser = "";
        private string strDomainUrl = "";
        private TDGAAccount account;
        /// <summary>
        /// Reused by CreateOrderNum, which resets its length instead of allocating a new builder on
        /// each call.
        /// </summary>
        private StringBuilder strOrder = new StringBuilder();

        /// <summary>
        /// Set only after the SDK branch of Init finishes without throwing.
        /// </summary>
        public static bool bInitSdk = false;

        /// <summary>
        /// Cached lazily: while strCurID is empty, each read asks gamemager for "id"; once found,
        /// the value is converted through Int64, so a numeric 42.0 gives "42", and nothing here
        /// clears the cache afterwards. Stays empty while no id exists.
        /// </summary>
        public string strUserID
        {
            get
            {
                if (this.strCurID == "")
                {
                    object obj = gamemager.GetUserDataByKey("id");

                    if (obj != null)
                    {
                        Int64 nPID = Convert.ToInt64(obj);
                        strCurID = nPID.ToString();
                    }
                }
                return this.strCurID;
            }
        }
        /// <summary>
        /// Same lazy caching as strUserID for the "name" entry, kept as text without numeric
        /// conversion.
        /// </summary>
        private string strUserName
        {
            get
            {
                if (struser == "")
                {
                    object obj = gamemager.GetUserDataByKey("name");

                    if (obj != null)
                    {
                        struser = Convert.ToString(obj);
                    }
                }
                return this.struser;
            }
        }
        public void Init()
        {
            //初始化SDK

            MissionStartList.Clear();
            MissionCompleteList.Clear();
            MissionFailtList.Clear();

            // When the flag is off, nothing below runs: SDKScr, curActivity and curclass stay
            // null, so adapter calls are skipped and the Java helpers log and return defaults.
            if (AppConst.bUseVelroZoSDK)
            {
                try
                {
                    // Each KeyConst table is indexed by AppConst.nLoginType, so that value must be
                    // a valid index into all of them, or the catch below is reached.
                    BuglyAgent.InitWithAppId(KeyConst.strBuglyID[AppConst.nLoginType]);
					Util.Log("start init sdk TalkingDataGA", true, false, "<color=#ffffff>");
                    TalkingDataGA.OnStart(KeyConst.strTalkingDataID[AppConst.nLoginType], KeyConst.strTalkingDataChanel[AppConst.nLoginType]);
                    AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    if (jc1 != null)
                    {
                        // The activity comes from UnityPlayer.currentActivity; the helper methods
                        // later pass it to the static Java methods on curclass.
                        curActivity = jc1.GetStatic<AndroidJavaObject>("currentActivity");
                        curclass = new AndroidJavaClass(KeyConst.strMainClass[AppConst.nLoginType]);

                    }

                    //### 初始化你的游戏渠道账户数据 ###################
                    switch ((SDK_Type)AppConst.nLoginType)
                    {
                        // Types without a case leave SDKScr null, so every forwarding method
                        // becomes a no-op and ExitGame falls back to Application.Quit.
                        case SDK_Type.BINDTYPE_JALSAVIA:
                            SDKScr = this.gameObject.AddComponent<JalsaviaSDK>();
                            break;
                        case SDK_Type.BINDTYPE_YIJIE:
                            SDKScr = this.gameObject.AddComponent<YiJiSDKManger>();
                            break;
                        case SDK_Type.BINDTYPE_Quick:
                            SDKScr = this.gameObject.AddComponent<QuickSDKCtr>();
                            break;

                        default:
                            break;
                    }
                    if (SDKScr != null)
                    {
                        // The adapter receives the raw nLoginType and casts it to SDK_Type itself.
                        SDKScr.Init(curActivity, curclass, AppConst.nLoginType);
                    }

                    BuglyAgent.EnableExceptionHandler();
                    bInitSdk = true;

                }
                catch (Exception ex)
                {
                    // Any exception here leaves bInitSdk false, but steps already done, such as an
                    // added adapter component, remain in effect.
                    Util.Log("Melvero SDK is error", true, false, "<color=#ffffff>");
                    Util.Log(ex.ToString(), true, false, "<color=#ffffff>");
                }
            }
        }

        /// <summary>
        /// Timeout path of ParseURL: after 20 seconds, if no answer has cleared bWaitForResult, it
        /// resolves the domain through NetManager.ParseUrlToIp and hands that result to
        /// update_check.setresult instead.
        /// </summary>
        IEnumerator WaitForParseResult()
        {
            yield return new WaitForSeconds(20.0f);
            if (bWaitForResult)
            {
                bWaitForResult = false;
                Util.Log("Parse url " + strDomainUrl, true, false, "<color=#ffffff>");
                Util.Log("Andorid Parse url Time out ", true, false, "<color=#ffffff>");
                string strResult = NetManager.ParseUrlToIp(strDomainUrl);

                Util.CallMethod("update_check", "setresult", strResult);
                Util.Log("TAG:Wait Wait Result Time Out ,Result is" + strResult, true, false, "<color=#ffffff>");
            }
        }
        /// <summary>
        /// Receives the resolution result for a pending ParseURL; calls that arrive with nothing
        /// pending, or after the timeout has already answered, are ignored.
        /// </summary>
        public void SetIP(string strResult)
        {
            if (bWaitForResult == false) return;
            Util.Log("TAG:Parse Time is " + (Time.realtimeSinceStartup - fRecordTime).ToString(), true, false, "<color=#ffffff>");
            bWaitForResult = false;

            // Stopping by name works because the coroutine was started with the same string;
            // otherwise the timeout would still run later, find bWaitForResult false and do
            // nothing.
            StopCoroutine("WaitForParseResult");
            Util.Log("TAG:Wait ParseURL Result is " + strResult, "Android Back");

            // An "error" or empty answer falls back to resolving the stored domain with
            // NetManager.ParseUrlToIp before the result is delivered.
            if (strResult == "error" || strResult == "")
            {
                Util.Log("TAG:Wait Result is error," + strResult, true, false, "<color=#ffffff>");
                Util.Log("Parse url " + strDomainUrl, true, false, "<color=#ffffff>");
                strResult = NetManager.ParseUrlToIp(strDomainUrl);
            }

            Util.CallMethod("update_check", "setresult", strResult);
            Util.Log("TAG:Wait ParseURL Result is " + strResult, true, false, "<color=#ffffff>");
        }
        /// <summary>
        /// Returns true when the Java request was sent, leaving strResult empty; the answer then
        /// arrives later through SetIP or the timeout. Returns false with strResult already
        /// resolved by NetManager when Java is unavailable or the call throws, and in that case no
        /// setresult callback is made.
        /// </summary>
        public bool ParseURL(string strURL, out string strResult)
        {
            strDomainUrl = strURL;
            Util.Log("Parse url " + strDomainUrl, true, false, "<color=#ffffff>");
            fRecordTime = Time.realtimeSinceStartup;
            strResult = "";

            if (curActivity == null || curclass == null)
            {
                Util.Log("Java Activity is null, Restart fail!", true, false, "<color=#ffffff>");
                strResult = NetManager.ParseUrlToIp(strURL);

                return false;
            }

            try
            {
                curclass.CallStatic("PareseURL", strURL);
                // Armed only after CallStatic returns, so a throwing call leaves no pending state
                // and starts no timeout.
                bWaitForResult = true;
                StartCoroutine("WaitForParseResult");
            }
            catch (Exception ex)
            {
                Util.Log(ex.ToString(), true, false, "<color=#ffffff>");
                strResult = NetManager.ParseUrlToIp(strURL);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Without the Java side the game quits instead; if appReboot throws, the error is only
        /// logged and the game keeps running.
        /// </summary>
        public void ReStartGame()
        {
            if (null == curActivity || null == curclass)
            {
                Util.Log("Java Activity is null, Restart fail!", true, false, "<color=#ffffff>");
                gamemager.QuitGame();
                return;
            }

            try
            {
                curclass.CallStatic("appReboot", curActivity);
            }
            catch (Exception ex)
            {
                Util.Log(ex.ToString(), true, false, "<color=#ffffff>");
            }
        }
        /// <summary>
        /// Logs and returns without opening anything when Java is unavailable; errors from
        /// showWebview are only logged.
        /// </summary>
        public void TurnToWeb(string strUrl)
        {

            if (null == curActivity || null == curclass)
            {
                Util.Log("Java Activity is null, Turn To web " + strUrl + " fail!", true, false, "<color=#ffffff>");
                return;
            }

            try
            {
                Util.Log("Turn To " + strUrl, true, false, "<color=#ffffff>");
                curclass.CallStatic("showWebview", strUrl, curActivity);
            }
            catch (Exception ex)
            {
                Util.Log(ex.ToString(), true, false, "<color=#ffffff>");
            }

        }
        /// <summary>
        /// Returns an empty string both when Java is unavailable and when the call throws, so
        /// callers cannot tell a failure from an empty answer.
        /// </summary>
        public string GetLanguage()
        {
            if (null == curActivity || null == curclass)
            {
                Util.Log("Java Activity is null, getlanguage fail!", true, false, "<color=#ffffff>");
                return "";
            }

            try
            {
                return curclass.CallStatic<string>("getLanguage", curActivity);
            }
            catch (Exception ex)
            {
                Util.Log(ex.ToString(), true, false, "<color=#ffffff>");
            }

            return "";
        }
        /// <summary>
        /// float.TryParse leaves fValue at 0 when the text does not parse, so the chat panel then
        /// receives 0; parsing follows the current culture.
        /// </summary>
        public void setinputH(string strValue)
        {
            try
            {
                Util.Log("InputH is " + strValue, true, false, "<color=#ffffff>");
                float fValue = 0.0f;
                float.TryParse(strValue, out fValue);
                Util.CallMethod("panel_chat", "setinputh", fValue);
            }
            catch (Exception ex)
            {
                Util.Log(ex.ToString(), true, false, "<color=#ffffff>");
            }
        }
        /// <summary>
        /// Same failure handling as GetLanguage: an empty string when Java is missing or the call
        /// throws.
        /// </summary>
        public string GetClipBoard()
        {
            if (null == curActivity || null == curclass)
            {
                Util.Log("Java Activity is null, getClipBoardText fail!", true, false, "<color=#ffffff>");
                return "";
            }

            try
            {
                return curclass.CallStatic<string>("getClipBoardText", curActivity);
            }
            catch (Exception ex)
            {
                Util.Log(ex.ToString(), true, false, "<color=#ffffff>");
            }
            return "";
        }
        /// <summary>
        /// Same failure handling as GetLanguage: an empty string when Java is missing or the call
        /// throws.
        /// </summary>
        public string GetMemory()
        {
            if (null == curActivity || null == curclass)
            {
                Util.Log("Java Activity is null, getCurPhoneMemInfo fail!", true, false, "<color=#ffffff>");
                return "";
            }

            try
            {
                return curclass.CallStatic<string>("getCurPhoneMemInfo", curActivity);
            }
            catch (Exception ex)
            {
                Util.Log(ex.ToString(), true, false, "<color=#ffffff>");
            }
            return "";
        }
        /// <summary>
        /// Joins region id, server id, user id and the last game pack id with "|"; for example,
        /// region 1, server 3, user "1001" and pack 12 give "1|3|1001|12". Call it after
        /// BuyFromShop so that nPackID belongs to the current purchase.
        /// </summary>
        public string CreateOrderNum()
        {
            strOrder.Length = 0;
            strOrder.Append(gamemager.GetRegionID());
            strOrder.Append("|");
            strOrder.Append(gamemager.GetServerID());
            strOrder.Append("|");
            strOrder.Append(strUserID);
            strOrder.Append("|");
            strOrder.Append(nPackID);

            return strOrder.ToString();
        }
        /// <summary>
        /// Records both pack ids and the parsed price, asks the Lua global GetGoldByGiftPack for
        /// the gold amount, then starts the channel payment and reports the charge request; with no
        /// adapter, nothing is paid or reported.
        /// </summary>
        public void BuyFromShop(string strBuy, int packageId, int count, string strPackageName, string strPriceBySDK, int nSDKPackID)
        {
            nPackID = packageId;
            nSdkPackID = nSDKPackID;
            fPrice = 0;
            // An unparsable price leaves fPrice at 0, which is still passed on to Pay and to the
            // analytics charge.
            double.TryParse(strPriceBySDK, out fPrice);
            Util.Log("buy," + nSDKPackID + ",Price " + fPrice + "," + strPackageName, true, false, "<color=#ffffff>");

            nGameGold = 0;
            object[] res = Util.CallGlobalMethod("GetGoldByGiftPack", packageId);
            if (res != null && res.Length > 0)
            {
                // The first Lua return value is taken as the gold amount; with no return value it
                // stays 0.
                nGameGold = Convert.ToInt32(res[0]);
            }
            if (SDKScr != null)
            {
                SDKScr.Pay(fPrice, nSDKPackID, 1, strPackageName, packageId);//支付SDK

                // The charge request is keyed by the SDK pack id as text, the same key BuyOK later
                // reports as successful.
                BeginPay(nSDKPackID.ToString(), strBuy, fPrice, nGameGold);
            }
        }

        public void BeginPay(string strPackID, string strSku, double fCost, int nGold)
        {
            if (AppConst.bUseVelroZoSDK)
            {
                // The currency is fixed as USD, so fCost is reported as a USD amount.
                TDGAVirtualCurrency.OnChargeRequest(strPackID,strSku, fCost, "USD", nGold, "NJ1");
            }
        }
        public void BuyOK()
        {
            //购买物品成功 从SDK那链接服务器取物品
             Util.Log("Buy ok ,Get Item Form Server!", true, false, "<color=#ffffff>");

            // Reports success for the pending pack id, then resets it, so a second call without a
            // new purchase reports "0".
            TDGAVirtualCurrency.OnChargeSuccess(nSdkPackID.ToString());
            nSdkPackID = 0;
        }
        public void LoginToServer()
        {
            //登陆服务器成功
            if (SDKScr != null)
            {
                SDKScr.LoginToServer();
            }
        }
        public void LoginOut()
        {
            if (SDKScr != null)
            {
                SDKScr.LoginOut();
            }
        }
        /// <summary>
        /// Without an adapter, the application quits directly, matching the base adapter's default.
        /// </summary>
        public void ExitGame()
        {
            if (SDKScr != null)
            {
                SDKScr.ExitGame();
            }
            else
            {
                Application.Quit();
            }
        }
        public void CreateNewAccount(long id, string strname, int serverid,int nGold)
        {
            if (SDKScr != null)
            {
                SDKScr.CreateNewAccount(id, strname, serverid,nGold);
            }
        }

        public void SetIsLogin(bool bValue)
        {
            if (SDKScr != null)
            {
                SDKScr.SetIsLogin(bValue);
            }
        }
        public void SetLogOutStatus(bool bValue)
        {
            if (SDKScr != null)
            {
                SDKScr.SetLogOutStatus(bValue);
            }
        }
        public void SetChangeStatus(bool bValue)
        {
            if (SDKScr != null)
            {
                SDKScr.SetChangeStatus(bValue);
            }
        }
        public bool IsChangeAccount()
        {

            if (SDKScr != null)
            {
                return SDKScr.IsChangeAccount();
            }

            return false;
        }
        public void LoginGame(int nRoleLV)
        {

            if (SDKScr != null)
            {
                SDKScr.LoginGame(nRoleLV);
            }
        }

        public void RoleLVUp(int nLV)
        {
            if (SDKScr != null)
            {
                SDKScr.RoleLVUp(nLV);
            }
        }
        public void EnterServer()
        {
            if (SDKScr != null)
            {
                SDKScr.EnterServer();
            }
        }

        public void LoginGameRole()
        {
            if (SDKScr != null)
            {
                SDKScr.LoginGameRole();
            }
        }

        /// <summary>
        /// Must run before SetLV, SetUserName and SetServer, which do nothing while account is
        /// still null.
        /// </summary>
        public void SetAccountid(string strID)
        {
            if (AppConst.bUseVelroZoSDK)
            {
                account = TDGAAccount.SetAccount(strID);
                BuglyAgent.SetUserId(strID);
            }
        }
        public void SetLV(int nLV)
        {
            if (AppConst.bUseVelroZoSDK)
            {
                if (account != null)
                {
                    account.SetLevel(nLV);
                }
            }
        }
        public void SetUserName(string strName)
        {
            if (AppConst.bUseVelroZoSDK)
            {
                if (account != null)
                {
                    account.SetAccountName(strName);
                }
            }
        }
        public void SetServer(string strServer)
        {
            if (AppConst.bUseVelroZoSDK)
            {
                if (account != null)
                {
                    account.SetGameServer(strServer);
                }
            }
        }
        public void BuyItem(string strItem,int nCount,double fPrice)
        {
            if (AppConst.bUseVelroZoSDK)
            {
                TDGAItem.OnPurchase(strItem, nCount, fPrice);
            }
        }
        public void UseItem(string strItem, int nCount)
        {
            if (AppConst.bUseVelroZoSDK)
            {
                TDGAItem.OnUse(strItem, nCount);
            }
        }

        /// <summary>
        /// The id is recorded before the flag check, so a repeated id is dropped even when
        /// analytics is off; CompletedMission and FailMission follow the same pattern with their
        /// own lists.
        /// </summary>
        public void StartMission(string strID)
        {
            if (MissionStartList.Contains(strID)) return;
            MissionStartList.Add(strID);
            if (AppConst.bUseVelroZoSDK)
            {
                TDGAMission.OnBegin(strID);
            }
        }
        public void CompletedMission(string strID)
        {
            if (MissionCompleteList.Contains(strID)) return;
            MissionCompleteList.Add(strID);
            if (AppConst.bUseVelroZoSDK)
            {
                TDGAMission.OnCompleted(strID);
            }
        }
        public void FailMission(string strID, string strCause)
        {
            if (MissionFailtList.Contains(strID)) return;
            MissionFailtList.Add(strID);
            if (AppConst.bUseVelroZoSDK)
            {
                TDGAMission.OnFailed(strID, strCause);
            }
        }
    }

    public class Productdata
    {
        public string strJson;
        public string strToken;
        public string strSignature;
        public string strSku;
    }
}
