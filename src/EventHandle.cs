/*
 * Receives QuickSDK callbacks once Start makes it the SDK listener, and hands init, login,
 * account-switch, logout and pay-success results to the QuickSDKCtr set through SetSDKManager. Pay
 * cancel and failure are only logged, share callbacks do nothing, and exit success ends the game
 * through the SDK.
 */
using UnityEngine;
using quicksdk;
using LuaFramework;

public class EventHandle : QuickSDKListener {

    private SDKManager SDKMager;
    private QuickSDKCtr MySDKCtr;
	void Start () {

        // From here on every SDK callback below is delivered to this component.
        QuickSDK.getInstance().setListener(this);
	}

    /// <summary>
    /// Must run before any forwarding callback fires, since MySDKCtr is used without a null check;
    /// QuickSDKCtr.Init calls it right after adding this component.
    /// </summary>
    public void SetSDKManager(SDKManager scr,QuickSDKCtr ctr)
    {
        SDKMager = scr;
        MySDKCtr = ctr;
    }

	/**
     * 分享成功回调
     */
    public override void onShareSuccess()
    {
        
    }
    /**
     * 分享取消回调
     */
    public override void onShareCancel()
    {
        
    }
    /**
     * 分享失败回调
     */
    public override void onShareFiled(ErrorMsg errMsg)
    {
       
    }
    /**
     * 初始化成功回调
     */
    public override void onInitSuccess()
    {
        // QuickSDKCtr gates its SDK calls on this flag, so until success arrives they only log.
        MySDKCtr.SetInitResult(true);       
    }
    /**
     * 初始化失败回调
     */
    public override void onInitFailed(ErrorMsg errMsg)
    {
        MySDKCtr.SetInitResult(false);
    }
    /**
     * 登录成功回调
     */
    public override void onLoginSuccess(UserInfo userInfo)
    {
        MySDKCtr.LoginResultOK(userInfo);
    }
    /**
     * 登录失败回调
     */
    public override void onLoginFailed(ErrorMsg errMsg)
    {
        // Only the message text is passed; the controller then clears its login flags and retries
        // login.
        MySDKCtr.LoginResultFail(errMsg.errMsg);
         
    }
    /**
     * 切换账号成功回调
     */
    public override void onSwitchAccountSuccess(UserInfo userInfo)
    {
        MySDKCtr.SwitchAccountSuccess();
    }
    /**
     * 注销账号成功回调
     */
    public override void onLogoutSuccess()
    {
        MySDKCtr.LogOutSucces();
    }
    /**
     * 支付成功回调
     */
    public override void onPaySuccess(PayResult payResult)
    {
        //游戏服务器要做支付结果校验后给玩家发货，为支付安全请以二次校验结果为准
        MySDKCtr.PayResultSucces(payResult.orderId + "," + payResult.cpOrderId + "," + payResult.extraParam);
    }
    /**
     * 支付取消回调
     */
    public override void onPayCancel(PayResult payResult)
    {
        // Cancel and failure stop here; no order state reaches the controller.
        Util.Log("Pay Cancel,"+payResult.orderId + "," + payResult.cpOrderId + "," + payResult.extraParam,true);
    }
    /**
     * 支付失败回调
     */
    public override void onPayFailed(PayResult payResult)
    {
        Util.Log("Pay Fail," + payResult.orderId + "," + payResult.cpOrderId + "," + payResult.extraParam, true);
    }
    /**
     * 渠道退出接口成功回调
     */
    public override void onExitSuccess()
    {
        // Called after the channel's own exit dialog, which QuickSDKCtr.ExitGame opens only when
        // the channel reports having one.
        QuickSDK.getInstance().exitGame();
    }
}
