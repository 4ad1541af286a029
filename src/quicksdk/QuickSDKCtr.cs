/*
 * Connects the game's channel SDK calls to QuickSDK. Init adds an EventHandle wired back to this
 * object and starts SDK init, whose result sets bInitMe; login, logout, pay, role create and
 * update, and enter server only log while it is false, and ExitGame quits instead. Login success
 * goes to the global Lua function QuickSdkLogin, while login failure and logout clear the
 * inherited login flags and start login again. Pay success calls SDKMager.BuyOK. Role data is
 * gathered from Lua globals and game managers, with defaults for missing values.
 */
using quicksdk;
using UnityEngine;

public class QuickSDKCtr : ChannelSDK {

    private QuickSDK instance;
    /// <summary>
    /// Set only by SetInitResult, from the SDK init callbacks.
    /// </summary>
    private bool bInitMe = false;

    /// <summary>
    /// nType is cast straight to SDK_Type; EventHandle gets this controller before init() is
    /// called, since its callbacks use it unchecked.
    /// </summary>
    public override void  Init(AndroidJavaObject act, AndroidJavaClass mainclass, int nType)
    {
        curActivity = act;
        curclass = mainclass;
        SDKType = (SDK_Type)nType;
        EventHandle ev = this.gameObject.AddComponent<EventHandle>();
        ev.SetSDKManager(SDKMager, this);
        instance = QuickSDK.getInstance();
        instance.init();
    }

    /// <summary>
    /// Runs on both init success and failure, and hideToolBar is called either way.
    /// </summary>
    public void SetInitResult(bool bValue)
    {
        bInitMe = bValue;
        instance.hideToolBar();
    }

    public override void LoginToServer()
    {
        if (!bInitMe)
        {
            Util.Log("SDK is not init",true);
            return;
        }

        if (bLogining==true)
        {
            return;
        }
        if (bLogined == true)
        {
            return;
        }

        instance.login();
    }

    public void LoginResultOK(UserInfo info)
    {
        Util.Log("logok " + info.uid,true);
        // Only uid and token are passed to the global Lua function.
        Util.CallGlobalMethod("QuickSdkLogin", info.uid, info.token);
    }

    public void LoginResultFail(string strMsg)
    {
        Util.Log("loginFail, " + strMsg,true);
        // Clearing both flags lets the LoginToServer call below pass its guards, so a failed login
        // opens the SDK login again at once.
        bLogined = false;
        bLogining = false;
        LoginToServer();
    }

    public void SwitchAccountSuccess()
    {
        Util.Log("change account ok",true);
        Util.CallMethod("panel_passport", "newaccountok");
    }

    public override void LoginOut()
    {
        if (!bInitMe)
        {
            Util.Log("SDK is not init",true);
            return;
        }
        instance.logout();
    }

    public void LogOutSucces()
    {
        bLogined = false;
        bLogining = false;
        // Besides reopening login, the inherited logout and account-change flags are set.
        bLogout = true;
        bChangeAccount = true;
        LoginToServer();
    }

    public override void Pay(double fPrice,long sdkpackageId,int count, string strPackageName,long mypackid)
    {
        if (!bInitMe)
        {
            Util.Log("SDK is not init",true);
            return;
        }

        // The role level reported with the order is the level of the FightTown building.
        instance.pay(CreateOrderInfo(fPrice,sdkpackageId,count,strPackageName),CreateRoleData(citymager.GetBuildLV((int)SpecialBuild.FightTown)));
    }

    /**
     * 创建orderinfo
     */
    OrderInfo CreateOrderInfo(double fPrice,long packageId,int count, string strPackageName)
    {
        OrderInfo info = new OrderInfo();
        info.goodsID = packageId.ToString();
        info.goodsName = strPackageName;
        info.amount = fPrice;
        info.count = 1;
        // The game-side order number comes from SDKManager.CreateOrderNum.
        info.cpOrderID = SDKMager.CreateOrderNum();
        info.extrasParams = "1";

        Util.Log(info.ToString(),true);
        return info;
    }

    public void PayResultSucces(string strMsg)
    {
        Util.Log("Pay: " + strMsg,true);
        // Only BuyOK is signalled; the joined order string is just logged.
        SDKMager.BuyOK();
    }

    public void PayResultFail(string strMsg)
    {
        Util.Log("Pay: " + strMsg,true);
    }

    public override void ExitGame()
    {
        if (!bInitMe)
        {
            Application.Quit();
            Util.Log("SDK is not init",true);
            return;
        }

        // Channels with their own exit dialog close through it, and onExitSuccess then ends the
        // game; others quit directly.
        if(instance.isChannelHasExitDialog())
        {
            instance.exit();
        }else
        {
            Application.Quit();
        }
    }

    GameRoleInfo CreateRoleData(int nRoleLv = 1)
    {
        GameRoleInfo info = new GameRoleInfo();
        // Lua lookups return object arrays; a null or empty result keeps the default, which is 0
        // for diamonds and 1 for VIP, power and alliance id.
        object[] obj = Util.CallGlobalMethod("getres","diamond");
        int nValue = 0;
        if(obj != null && obj.Length>0)
        {
            nValue = System.Convert.ToInt32(obj[0]);
        }

        info.gameRoleBalance = nValue.ToString();
        info.gameRoleID = SDKMager.strUserID;
        info.gameRoleLevel = nRoleLv.ToString();
        info.gameRoleName = System.Convert.ToString(gamemager.GetUserDataByKey("name"));
        obj = Util.CallGlobalMethod("getuserdatabychildname","alliance","name");
        string strValue = string.Empty;
        if(obj != null && obj.Length>0)
        {
           strValue = System.Convert.ToString(obj[0]);
        }
        // An empty alliance name is replaced by a fixed string.
        strValue = strValue == string.Empty?"无":strValue;
        info.partyName = strValue;
        // The server ID doubles as the server name.
        info.serverID = gamemager.GetServerID().ToString();
        info.serverName = gamemager.GetServerID().ToString();
        obj = Util.CallGlobalMethod("getuserdata","vip");
        nValue = 1;
        if (obj != null && obj.Length > 0)
        {
            // ToInt16 throws OverflowException for a VIP value outside the Int16 range.
            nValue = System.Convert.ToInt16(obj[0]);
        }
        info.vipLevel = nValue.ToString();
        info.roleCreateTime = "0";
        info.gameRoleGender = "男";
        obj = Util.CallGlobalMethod("getuserdata","power");
        nValue = 1;
        if (obj != null && obj.Length > 0)
        {
            nValue = System.Convert.ToInt32(obj[0]);
        }
        info.gameRolePower = nValue.ToString();
        obj = Util.CallGlobalMethod("getuserdatabychildname", "alliance", "id");
        nValue = 1;
        if (obj != null && obj.Length > 0)
        {
            nValue = System.Convert.ToInt32(obj[0]);
        }
        info.partyId = nValue.ToString();
        info.professionId = "0";
        info.profession = "无";
        info.partyRoleId = "0";
        info.partyRoleName = "无";
        info.friendlist = "无";
        return info;
    }

    public override void CreateNewAccount(long id, string strname, int serverid,int nGold)
    {
        if (!bInitMe)
        {
            Util.Log("SDK is not init", true);
            return;
        }
        // Only id, name and server come from the arguments; every other field is a fixed starting
        // value.
        GameRoleInfo info = new GameRoleInfo();
        info.gameRoleBalance = "0";
        info.gameRoleID =id.ToString();
        info.gameRoleLevel ="1";
        info.gameRoleName = strname;
        info.partyName =  "无";
        info.serverID = serverid.ToString();
        info.serverName = serverid.ToString();
        info.vipLevel = "1";
        info.roleCreateTime = "0";
        info.gameRoleGender = "男";
        info.gameRolePower = "1";
        info.partyId = "0";
        info.professionId = "0";
        info.profession = "无";
        info.partyRoleId = "0";
        info.partyRoleName = "无";
        info.friendlist = "无";

        instance.createRole(info);
    }

    public override void RoleLVUp(int nLV)
    {
        if (!bInitMe)
        {
            Util.Log("SDK is not init", true);
            return;
        }
        instance.updateRole(CreateRoleData(nLV));
    }

    public override void EnterServer()
    {
        if (!bInitMe)
        {
            Util.Log("SDK is not init", true);
            return;
        }
        instance.enterGame(CreateRoleData(citymager.GetBuildLV((int)SpecialBuild.FightTown)));
    }
}

namespace quicksdk
{
    /// <summary>
    /// On pay success these are joined with commas in the order orderId, cpOrderId, extraParam.
    /// </summary>
    public class PayResult
    {
        /**
         * 渠道分配订单号
         */
        public string orderId;
        /**
         * 游戏商订单号(cp透传过来的订单号)
         */
        public string cpOrderId;
        /**
         * cp透传过来的值
         */
        public string extraParam;
    }

    public class ErrorMsg
    {
        public string errMsg;
    }

    /// <summary>
    /// Derives from ErrorMsg, so user info also carries errMsg.
    /// </summary>
    public class UserInfo : ErrorMsg
    {
        /**
         * 用户ID
         */
        public string uid;
        /**
         * 用户名
         */
        public string userName;
        /**
         * token
         */
        public string token;
    }
}
