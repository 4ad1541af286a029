/*
 * Shows a one-button message dialog whose button action depends on the message type: retry the
 * update, quit, restart, or just close. OPenMsg is the entry point, since it runs Init, which
 * looks up the child widgets and the managers once.
 */
using UnityEngine;
using UnityEngine.UI;
using LuaFramework;

public enum MsgType
{
    Type_UpdateFail,
    Type_ConnectFail,
    Type_VerSionFail,
    Type_ReStart,
    None,
}

public class LocalMsgBox : MonoBehaviour {

    private Text msgText;
    private Text BtnText;
    private UpdateManager UpdateMager;
    private GameManager Gamemager;
    private Button btn;

	/// <summary>
	/// Listeners are cleared first, so an action bound by an earlier opening does not also fire.
	/// </summary>
	public void OPenMsg(string str, MsgType errortype)
    {
        Init();
        msgText.text = str;
        btn.onClick.RemoveAllListeners();
        switch (errortype)
        {
            case MsgType.Type_UpdateFail:
                btn.onClick.AddListener(ReTryToConnect);
                BtnText.text = "Retry";
                break;
            case MsgType.Type_ConnectFail:
                btn.onClick.AddListener(ExitGame);
                BtnText.text = "Quit";
                break;
            case MsgType.Type_VerSionFail:
                btn.onClick.AddListener(ExitGame);
                BtnText.text = "Quit";
                break;
            case MsgType.Type_ReStart:
                btn.onClick.AddListener(ReStartGame);
                BtnText.text = "ReStart";
                break;
            // MsgType.None, and values outside the declared members, only close the box.
            default:
                btn.onClick.AddListener(CloseUi);
                BtnText.text = "Ok";
                break;

        }
        gameObject.SetActive(true);
    }
    void Init()
    {
        // msgText doubles as the already-initialised flag. The child paths must exist, or
        // GetComponent on a null transform throws.
        if (msgText != null)
            return;
        BtnText = transform.FindChild("blue_retry/Text").GetComponent<Text>();
        msgText = transform.FindChild("Text").GetComponent<Text>();
        btn = transform.FindChild("blue_retry").GetComponent<Button>();
        UpdateMager = AppFacade.Instance.GetManager<UpdateManager>("UpdateManager");
        Gamemager = AppFacade.Instance.GetManager<GameManager>("GameManager");
       
    }

    void CloseUi()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// 重试连接
    /// </summary>
    void ReTryToConnect()
    {
        // The retry call through Util.CallMethod is made only when the update manager was found;
        // the box hides either way.
        if( UpdateMager != null)
        {
            Util.CallMethod("update_check", "retrydownload");
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 重启
    /// </summary>
    void ReStartGame()
    {
        // Unlike the other actions, this one leaves the box visible.
        SDKManager sdk = AppFacade.Instance.GetManager<SDKManager>("SDK");
        sdk.ReStartGame();
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    void ExitGame()
    {
        if (Gamemager != null)
            Gamemager.QuitGame();
        gameObject.SetActive(false);
    }
}
