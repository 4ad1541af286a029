// Stand-in for the QuickSDK sign-in and billing service. Compiled into src/Game.csproj, because its
// callbacks take the UserInfo, ErrorMsg and PayResult that src/quicksdk/QuickSDKCtr.cs declares.
// Answers reach the listener on a later frame, never inside the call that caused them; pay answers
// unpaid unless a test's own call says otherwise.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace quicksdk
{
    public class OrderInfo
    {
        public string goodsID;
        public string goodsName;
        public double amount;
        public int count;
        public string cpOrderID;
        public string extrasParams;
    }

    public class GameRoleInfo
    {
        public string gameRoleBalance;
        public string gameRoleID;
        public string gameRoleLevel;
        public string gameRoleName;
        public string partyName;
        public string serverID;
        public string serverName;
        public string vipLevel;
        public string roleCreateTime;
        public string gameRoleGender;
        public string gameRolePower;
        public string partyId;
        public string professionId;
        public string profession;
        public string partyRoleId;
        public string partyRoleName;
        public string friendlist;
    }

    public abstract class QuickSDKListener : MonoBehaviour
    {
        public abstract void onInitSuccess();
        public abstract void onInitFailed(ErrorMsg errMsg);
        public abstract void onLoginSuccess(UserInfo userInfo);
        public abstract void onLoginFailed(ErrorMsg errMsg);
        public abstract void onSwitchAccountSuccess(UserInfo userInfo);
        public abstract void onLogoutSuccess();
        public abstract void onPaySuccess(PayResult payResult);
        public abstract void onPayCancel(PayResult payResult);
        public abstract void onPayFailed(PayResult payResult);
        public abstract void onExitSuccess();
        public abstract void onShareSuccess();
        public abstract void onShareCancel();
        public abstract void onShareFiled(ErrorMsg errMsg);
    }

    public class QuickSDK
    {
        static QuickSDK instance;
        QuickSDKListener listener;
        AnswerRunner runner;
        bool bPaid;

        /// <summary>Carries the answers to the next frame; a new scene drops the ones not given.</summary>
        class AnswerRunner : MonoBehaviour
        {
        }

        public static QuickSDK getInstance()
        {
            if (instance == null)
                instance = new QuickSDK();
            return instance;
        }

        /// <summary>For a test only: pay answers paid from now on (true) or unpaid (false).</summary>
        public void AnswerPaidForTest(bool bValue)
        {
            bPaid = bValue;
        }

        public void setListener(QuickSDKListener value)
        {
            listener = value;
        }

        void Answer(Action<QuickSDKListener> call)
        {
            if (runner == null)
                runner = new GameObject("QuickSDK").AddComponent<AnswerRunner>();
            runner.StartCoroutine(AnswerLater(call));
        }

        IEnumerator AnswerLater(Action<QuickSDKListener> call)
        {
            yield return null;
            if (listener != null)
                call(listener);
        }

        public void init()
        {
            Debug.Log("QuickSDK.init");
            Answer(l => l.onInitSuccess());
        }

        public void login()
        {
            Debug.Log("QuickSDK.login");
            UserInfo info = new UserInfo();
            info.uid = "quick_" + SystemInfo.deviceUniqueIdentifier;
            info.userName = info.uid;
            info.token = Guid.NewGuid().ToString("N");
            Answer(l => l.onLoginSuccess(info));
        }

        public void logout()
        {
            Debug.Log("QuickSDK.logout");
            Answer(l => l.onLogoutSuccess());
        }

        public void pay(OrderInfo order, GameRoleInfo role)
        {
            Debug.Log("QuickSDK.pay " + Describe(order) + " " + Describe(role));
            PayResult result = new PayResult();
            result.orderId = "quick_" + order.cpOrderID;
            result.cpOrderId = order.cpOrderID;
            result.extraParam = order.extrasParams;
            // No payment screen is shown here, and the outcome depends only on the flag set by
            // AnswerPaidForTest. The real service answers after the player acts in its pay screen.
            if (bPaid)
                Answer(l => l.onPaySuccess(result));
            else
                Answer(l => l.onPayFailed(result));
        }

        public void exit()
        {
            Debug.Log("QuickSDK.exit");
            Answer(l => l.onExitSuccess());
        }

        public void exitGame()
        {
            Debug.Log("QuickSDK.exitGame");
            Application.Quit();
        }

        /// <summary>
        /// Always false in this stub. The real service answers according to the channel it runs on.
        /// </summary>
        public bool isChannelHasExitDialog()
        {
            return false;
        }

        public void hideToolBar()
        {
            Debug.Log("QuickSDK.hideToolBar");
        }

        public void createRole(GameRoleInfo role)
        {
            Debug.Log("QuickSDK.createRole " + Describe(role));
        }

        public void updateRole(GameRoleInfo role)
        {
            Debug.Log("QuickSDK.updateRole " + Describe(role));
        }

        public void enterGame(GameRoleInfo role)
        {
            Debug.Log("QuickSDK.enterGame " + Describe(role));
        }

        static string Describe(object obj)
        {
            string str = string.Empty;
            foreach (FieldInfo f in obj.GetType().GetFields())
                str += f.Name + "=" + f.GetValue(obj) + " ";
            return str.TrimEnd();
        }
    }
}
