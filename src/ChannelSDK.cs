/*
 * Base for channel-specific SDK adapters: Init stores the Android activity, the Java helper class
 * and the channel type cast to SDK_Type, and subclasses override the hooks they need. Every hook
 * here is empty except ExitGame, which quits through Application.Quit, and the flag accessors,
 * which read or write the fields below.
 */
using UnityEngine;
using quicksdk.SimpleJSON;


public class ChannelSDK : Base
{
    protected AndroidJavaObject curActivity = null;
    protected AndroidJavaClass curclass = null;
    protected SDK_Type SDKType;

    protected bool bLogout = false;
    protected bool bLogining = false;
    protected bool bChangeAccount = false;

    /// <summary>
    /// Static, so one login flag is shared by all adapter instances; SetIsLogin writes this rather
    /// than an instance field.
    /// </summary>
    public static bool bLogined = false;

    public virtual void Init(AndroidJavaObject act,AndroidJavaClass mainclass, int nType)
    {
        curActivity = act;
        curclass = mainclass;
        SDKType = (SDK_Type)nType;
    }

    public virtual void LoginToServer()
    {

    }
    public virtual void LoginOut()
    {

    }
    public virtual void ExitGame()
    {
        Application.Quit();
    }
    public virtual void Pay(double fPrice, long sdkpackageId, int count, string strPackageName, long mypackid)
    {

    }
    public virtual void CreateNewAccount( long id, string strname,int serverid, int nGold)
    {

    }
    public virtual void RoleLVUp(int nLV)
    {

    }
    public virtual void EnterServer()
    {

    }

    public virtual void LoginGameRole()
    {

    }
    public virtual bool IsChangeAccount()
    {
        return bChangeAccount;
    }

    public virtual void SetChangeStatus(bool bValue)
    {
        bChangeAccount = bValue;
    }

    public virtual void SetLogOutStatus(bool bValue)
    {
        bLogout = bValue;
    }

    public virtual void SetIsLogin(bool bValue)
    {
        bLogined = bValue;
    }

    public virtual void LoginGame(int nRoleLV)
    {

    }

}
