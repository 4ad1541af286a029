/*
 * Runs a step-by-step tutorial overlay: a full-screen cover, a highlight frame, a pointing finger
 * and a talking-head message box, and reports the player's actions back to Lua through
 * Util.CallMethod. Lua stores a pending callback index with SetLuaFun and then calls one of the
 * Add... or Show... methods. Those methods set the cover's mode, start a timeout in
 * nGuideType/fStartTime/fDelayTime, show text through SetInfo, and lift the target transforms onto
 * the cover through ChangeUIParent, saving each one's parent, sibling index and local position in
 * RecordList. The matching Remove... methods, ResumeUI or ResumeCity put those transforms back,
 * and NextGuide asks Lua for the next step after fWaitToNext seconds. Update completes a step when
 * its timeout passes, ends a wait started by SetWaitTime, and prompts the player after idle time
 * in the city. Init caches the cover's parts and runs its setup only once; many public methods
 * call it first, and the rest expect it to have run already.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using LuaFramework;
using System.Collections.Generic;
public class NoviceGuideCtr : MonoBehaviour
{
    /// <summary>
    /// Set by GuideToFighttown and SetFightTownValue, cleared by EndGuildTOFightTown, and read
    /// through bGuideWorld.
    /// </summary>
    bool bFightToTown = false;
    /// <summary>
    /// While true, the idle check in Update never prompts the player. SetIsGuide and
    /// SetValueToGuideGame write it.
    /// </summary>
    bool bGuiding = false;
    /// <summary>
    /// Index of the pending Lua callback, with 0 meaning none. GuideEvent, SliderValueChange and
    /// InputValueChange each reset it to 0 after calling Lua, so one SetLuaFun call produces at
    /// most one callback.
    /// </summary>
    int luafunc = 0;
    public void SetIsGuide(bool bValue)
    {
        bGuiding = bValue;
    }
    /// <summary>
    /// Idle seconds allowed in the city before Update calls startguidebtnanima. SetMaxRecord takes
    /// an int, so whole seconds only can be set through it.
    /// </summary>
    float fMaxRecord = 10f;
    public void SetMaxRecord(int nValue) { fMaxRecord = nValue; }
    GameObject btnObj;
    GameObject CoverObj;
    Image CoverImage;
    BoxCollider CoverBox;
    Button CoverBtn;
    /// <summary>
    /// Filled by ChangeUIParent, one entry per lifted transform, and emptied by ResumeUI or
    /// ResumeCity after the transforms are put back.
    /// </summary>
    List<RecordData> RecordList;
    Transform WorldCamera;
    /// <summary>
    /// Last nType given to AddBtnListener. When it is 4, ChangeUIParent leaves targets in place and
    /// only frames the first one.
    /// </summary>
    int nQuestType;
    RectTransform FingerObj;
    RectTransform BtnKuang;
    Button Kuangbtn;
    TypeWriteText MsgText;
    Image HeadIcon;
    GameObject MsgObj;
    GameObject msgtextobj;
    Transform NameTrans;
    Text NameText;
    ImageManger ImageMager;
    CityManager citymager;
    bool IsWorldUI;
    /// <summary>
    /// Value showfinger applies to the finger after its half-second delay. ChangeUIParent sets it
    /// to true; ResumeUI and BuildGuideFun set it to false.
    /// </summary>
    bool bFingerAct;
    /// <summary>
    /// Button that a tap on the cover presses (see BackCallBack) and that Update presses when a
    /// button step times out. When it is null, a cover tap fires GuideEvent instead.
    /// </summary>
    Button ActBtn;
    /// <summary>
    /// Resting position of the head icon, read in Init. SetInfo slides the icon from x=500 to this
    /// point.
    /// </summary>
    Vector3 vPlayerPos;
    Vector3 vPlayerPos1;
    float fFingerTime = 5f;

    /// <summary>
    /// Size of the highlight frame as read by ChangeUIParent and SetAutoShowUI. Callers set it
    /// first: AddBtnListener and AddToProcessBar use fw/fh, and ShowCityToGuide uses 256x256.
    /// </summary>
    Vector2 vSize = Vector2.zero;
    /// <summary>
    /// Performs setup only on its first call; a non-null CoverObj marks it done, so later calls
    /// return at once. It wires the exit button, fills PlayerPic, fetches managers and looks up the
    /// cover's children by path.
    /// </summary>
    void Init()
    {
        if (CoverObj != null)
        {
            return;
        }
        if (btn != null) { btn.onClick.AddListener(exitguide); }
        // These Adds sit behind the CoverObj guard, so they run only once. Dictionary.Add throws
        // on a repeated key, which a second run would cause.
        PlayerPic.Add("ren1", "ren2");
        PlayerPic.Add("ren3", "ren4");
        PlayerPic.Add("ren5", "ren6");
        PlayerPic.Add("ren7", "ren8");
        logmager = AppFacade.Instance.GetManager<LogManager>("LogManager");
        panelmager = AppFacade.Instance.GetManager<PanelManager>("PanelManager");
        citymager = AppFacade.Instance.GetManager<CityManager>("CityManager");
        ImageMager = AppFacade.Instance.GetManager<ImageManger>("ImageManager");
        CoverObj = transform.FindChild("GuideCover").gameObject;
        CoverImage = CoverObj.GetComponent<Image>();
        CoverBox = CoverObj.GetComponent<BoxCollider>();
        CoverBtn = CoverObj.GetComponent<Button>();
        CoverObj.GetComponent<Button>().onClick.AddListener(BackCallBack);
        MsgObj = Util.Get<Transform>(CoverObj, "Msg").gameObject;
        NameTrans = Util.Get<Transform>(CoverObj, "Msg/bg/name");
        NameText = Util.Get<Text>(CoverObj, "Msg/bg/name/Text");
        HeadIcon = Util.Get<Image>(CoverObj, "player1");
        vPlayerPos = HeadIcon.transform.localPosition;
        vPlayerPos1 = new Vector3(-100, -386, 0);
        MsgText = Util.Get<TypeWriteText>(MsgObj, "bg/ChatText");
        msgtextobj = Util.Get<Transform>(MsgObj, "bg").gameObject;

        BtnKuang = Util.Get<RectTransform>(transform, "GuideCover/kuang");
        Kuangbtn = Util.Get<Button>(transform, "GuideCover/kuang");
        // The frame starts hidden and not clickable. ShowBuild or ChangeUIParent turns it on when
        // a target needs framing.
        Kuangbtn.enabled = false;
        BtnKuang.gameObject.SetActive(false);
        FingerObj = Util.Get<RectTransform>(transform, "GuideCover/Finger");
        FingerObj.gameObject.SetActive(false);
        // showcolor dims the scene to 50% black while a message is shown. hidecolor leaves the
        // cover almost invisible, though it stays active.
        showcolor = new Color(0, 0, 0, 0.5f);
        hidecolor = new Color(0, 0, 0, 0.004f);
        RecordList = new List<RecordData>();
        // Its position is subtracted from world-space targets when they are moved onto the cover.
        WorldCamera = GameObject.FindGameObjectWithTag("GuiCamera").transform;
    }
    /// <summary>
    /// Delay NextGuide waits before asking Lua for the next step. AddBtnListener overwrites it,
    /// raising values below 0.1 to 0.5.
    /// </summary>
    float fWaitToNext = 2f;
    Dictionary<string, string> PlayerPic = new Dictionary<string, string>();
    /// <summary>
    /// Reverse lookup from the second portrait of a pair to the first. For example, "ren4" returns
    /// "ren3". Any name that is not a value, including "ren1" or "ren3" themselves, falls back to
    /// "ren1".
    /// </summary>
    public string GetPlayerPicname(string strname)
    {
        foreach (KeyValuePair<string, string> item in PlayerPic)
        {
            if (item.Value == strname)
            {
                return item.Key;
            }
        }

        return "ren1";
    }
    public void SetCoverObjAct(bool bValue)
    {
        CoverObj.SetActive(bValue);
    }
    /// <summary>
    /// Handles a tap on the cover, in order of priority. A visible message finishes its typing
    /// rather than advancing. Otherwise the active highlighted button is pressed with a click
    /// sound. With no active button, the pending Lua callback fires.
    /// </summary>
    void BackCallBack()
    {
        if (MsgObj.activeInHierarchy)
        {
            MsgText.CompleteText();
        }
        else if (ActBtn != null)
        {
            ActBtn.onClick.Invoke();
            Util.CallMethod("audio", "playsound", "select_1");
        }
        else
        {
            GuideEvent();
        }
    }

    string strLastText = string.Empty;
    /// <summary>
    /// Shows a talking-head message and hands call to TypeWriteText, which runs it after the text,
    /// passing fFunDelay along. Empty or "0" text shows nothing and runs call at once, so callers
    /// pass "0" to go straight to their follow-up step.
    /// </summary>
    void SetInfo(float fPos, string stricon, string strInfo, string strTalker, System.Action call, float fFunDelay = 5)
    {
        if (strInfo.Equals(string.Empty) || strInfo.Equals("0"))
        {
            MsgObj.SetActive(false);
            HeadIcon.gameObject.SetActive(false);
            FingerObj.gameObject.SetActive(false);
            if (call != null)
            {
                call();
            }
            return;
        }
        CoverImage.color = showcolor;

        MsgObj.SetActive(true);
        HeadIcon.gameObject.SetActive(true);
        FingerObj.gameObject.SetActive(false);
        // The finger is placed at x=34 at the message's height but stays hidden until SetText's
        // last callback shows it.
        FingerObj.transform.localPosition = new Vector3(34, fPos, 0);
        FingerObj.transform.SetAsLastSibling();

        MsgText.SetText(strInfo, strTalker, 0.4f, 0.01f, null, call, fFunDelay, true, () =>
        {
            FingerObj.gameObject.SetActive(true);
        });

        // fPos sets only where the box starts, since the tween below always slides it to (0,0).
        // Below -300 it starts at y=-300, above 300 it starts at y=300, and otherwise it starts at
        // x=-1000. For example, fPos=-450 starts the box at (0,-300).
        if (fPos < -300)
        {
            msgtextobj.transform.localPosition = new Vector3(0, -300, 0);
        }
        else if (fPos > 300)
        {
            msgtextobj.transform.localPosition = new Vector3(0, 300, 0);
        }
        else
        {
            msgtextobj.transform.localPosition = new Vector3(-1000, 0, 0);
        }
        HeadIcon.enabled = false;


        // Reduces every icon name to one of two portraits: ren1, ren2, ren5 and ren6 become ren1,
        // and anything else, including an empty string, becomes ren3.
        switch (stricon)
        {
            case "ren1":
            case "ren2":
            case "ren5":
            case "ren6":
                stricon = "ren1";
                break;
            default:
                stricon = "ren3";
                break;
        }

        ImageMager.LoadImage2("person", stricon, HeadIcon);
        // The icon starts at x=500 and returns to vPlayerPos over 0.2 s. The text box starts its
        // own slide 0.25 s later, after the icon has arrived.
        HeadIcon.transform.localPosition = new Vector3(500, vPlayerPos.y, vPlayerPos.z);
        HeadIcon.transform.localScale = Vector3.one;

        NameTrans.localEulerAngles = new Vector3(0, 0, 90);
        NameTrans.localPosition = new Vector3(-346f, 71f, 0f);
        NameText.alignment = TextAnchor.MiddleLeft;
        NameText.transform.localEulerAngles = new Vector3(0, 0, 270f);
        MsgText.transform.localPosition = new Vector3(-160, -31, 0);
        iTween.MoveTo(HeadIcon.gameObject, iTween.Hash("position", vPlayerPos, "time", 0.2f, "islocal", true));
        iTween.MoveTo(msgtextobj, iTween.Hash("position", Vector3.zero, "time", 0.2f, "islocal", true, "delay", 0.25f));
    }

    /// <summary>
    /// Started and stopped by its string name so ChangeUIParent and ResumeUI can cancel a pending
    /// run. If ResumeUI runs within the 0.5 s, bFingerAct is already false and the finger stays
    /// hidden.
    /// </summary>
    IEnumerator showfinger()
    {
        yield return new WaitForSeconds(0.5f);
        FingerObj.gameObject.SetActive(bFingerAct);
    }

    /// <summary>
    /// Follow-up for AddBtnListener's message. After hiding the message, it lifts the targets
    /// stored in TransArray using the IsWorldUI flag saved there.
    /// </summary>
    void MsgFun()
    {
        MsgObj.SetActive(false);
        FingerObj.gameObject.SetActive(false);
        HeadIcon.gameObject.SetActive(false);
        ChangeUIParent(IsWorldUI, TransArray);
    }

    /// <summary>
    /// Follow-up for SetAutoShowUI. It hides the message and finger, then schedules the next step.
    /// </summary>
    private void AutoGuideFun()
    {
        FingerObj.gameObject.SetActive(false);
        MsgObj.SetActive(false);
        HeadIcon.gameObject.SetActive(false);
        StartCoroutine(NextGuide());
    }

    /// <summary>
    /// Scrolls the city to nMovePos over 1.5 s and leaves the cover almost clear. AddBuildGuideData
    /// stores nMovePos before this runs.
    /// </summary>
    private void BuildGuideFun()
    {
        MsgObj.SetActive(false);
        bFingerAct = false;
        FingerObj.gameObject.SetActive(false);
        HeadIcon.gameObject.SetActive(false);
        citymager.MoveToBuild(nMovePos, 1.5f);
        CoverImage.color = hidecolor;
    }

    /// <summary>
    /// Centres a 256x256 frame and the finger on screen and turns the frame into a one-shot button.
    /// On click, the button passes obj to GuideToClickBuild, hides itself and removes its own
    /// listeners.
    /// </summary>
    public void ShowBuild(GameObject obj)
    {

        FingerObj.gameObject.SetActive(true);
        FingerObj.transform.localPosition = Vector3.zero;
        BtnKuang.anchorMin = new Vector2(0.5f, 0.5f);
        BtnKuang.anchorMax = new Vector2(0.5f, 0.5f);
        BtnKuang.pivot = new Vector2(0.5f, 0.5f);
        BtnKuang.localPosition = Vector3.zero;
        BtnKuang.transform.SetAsLastSibling();
        BtnKuang.gameObject.SetActive(true);
        BtnKuang.sizeDelta = new Vector2(256, 256);
        BtnKuang.GetComponent<Image>().raycastTarget = true;
        Kuangbtn.enabled = true;
        // Clearing the listeners first stops a handler left over from an earlier ShowBuild from
        // also running.
        Kuangbtn.onClick.RemoveAllListeners();

        // Because the frame becomes ActBtn, a tap anywhere on the cover also presses it through
        // BackCallBack. The click handler resets ActBtn to null.
        ActBtn = Kuangbtn;
        Kuangbtn.onClick.AddListener(() =>
        {
            ActBtn = null;
            citymager.GuideToClickBuild(obj, 0.2f);
            BtnKuang.gameObject.SetActive(false);
            Kuangbtn.enabled = false;
            BtnKuang.GetComponent<Image>().raycastTarget = false;
            FingerObj.gameObject.SetActive(false);
            Kuangbtn.onClick.RemoveAllListeners();
        });
    }

    /// <summary>
    /// Passes the tapped target to MapManager.BuildCallBack as if the building itself had been
    /// clicked.
    /// </summary>
    void ClickFun(GameObject obj)
    {
        MapManager mapmanager = AppFacade.Instance.GetManager<MapManager>("MapManager");
        mapmanager.BuildCallBack(obj, Vector3.zero);
    }
    public void ShowCityToGuide(Transform[] SrcTrans, bool bAddBtn)
    {
        // This uses the text and delay stored by GuideToFighttown. Targets are framed only after
        // that message closes.
        SetInfo(fTextPos, strHeadIcon, strTextinfo, string.Empty, () =>
        {
            MsgObj.SetActive(false);
            FingerObj.gameObject.SetActive(false);
            HeadIcon.gameObject.SetActive(false);

            // Each target gets a UIButton whose graphic is its child "Build" image, made
            // raycastable. obj is declared inside the loop so each listener keeps its own target.
            // ActBtn ends up as the last target's button, so a cover tap presses only that one.
            if (bAddBtn)
            {
                for (int i = 0; i < SrcTrans.Length; i++)
                {
                    GameObject obj = SrcTrans[i].gameObject;
                    UIButton btn = obj.AddComponent<UIButton>();
                    ActBtn = btn;
                    btn.onClick.AddListener(() =>
                    {
                        ClickFun(obj);
                        MsgObj.SetActive(false);
                        FingerObj.gameObject.SetActive(false);
                        HeadIcon.gameObject.SetActive(false);
                    });

                    Image buildImage = Util.Get<Image>(SrcTrans[i], "Build");
                    buildImage.raycastTarget = true;
                    btn.targetGraphic = buildImage;
                }
            }
            // Fixes the frame at 256x256 before ChangeUIParent reads vSize.
            vSize.x = 256f;
            vSize.y = 256f;
            ChangeUIParent(true, SrcTrans);
        }, fTownTextDelay);
    }
    /// <summary>
    /// Undoes ShowCityToGuide: it restores every saved target and also turns off raycasting on
    /// "Build" and destroys the added button. Unlike ResumeUI, it leaves the frame and finger as
    /// they are.
    /// </summary>
    public void ResumeCity()
    {
        Init();
        for (int i = 0; i < RecordList.Count; i++)
        {
            RecordData act = RecordList[i];

            if (act.ActTrans == null)
            {
                continue;
            }

            // The parent is restored before SetSiblingIndex, because a sibling index is counted
            // within the current parent.
            act.ActTrans.SetParent(act.OrignalParent);
            Image buildImage = Util.Get<Image>(act.ActTrans, "Build");

            if (buildImage != null)
            {
                buildImage.raycastTarget = false;
            }
            act.ActTrans.SetSiblingIndex(act.nDepth);
            act.ActTrans.localPosition = act.vOrignalPos;
            // UIButton can be stored in the Button-typed ActBtn, so this lookup finds the
            // component added in ShowCityToGuide.
            Button btn = act.ActTrans.GetComponent<Button>();
            if (btn != null)
            {
                Destroy(btn);
            }
            act.Clear();
        }
        RecordList.Clear();
    }

    /// <summary>
    /// Shows the cover almost clear. Each non-null target is then saved to RecordList and moved
    /// under the cover so it draws above the dimming. A null array shows the cover and nothing
    /// more.
    /// </summary>
    public void ChangeUIParent(bool bWorld, Transform[] SrcTrans,bool bClear = true)
    {
        Init();
        CoverObj.SetActive(true);
        CoverImage.color = hidecolor;
        if(SrcTrans == null)
        {
            return;
        }

        // Quest type 4 leaves targets where they are and adds no records; only the frame and
        // finger move below.
        if (nQuestType != 4)
        {
            for (int i = 0; i < SrcTrans.Length; i++)
            {
                if(SrcTrans[i] == null)
                {
                    continue;
                }

                RecordData act = new RecordData();
                act.ActTrans = SrcTrans[i];
                act.vOrignalPos = SrcTrans[i].localPosition;
                act.nDepth = SrcTrans[i].GetSiblingIndex();
                act.OrignalParent = SrcTrans[i].parent;
                // The world position is read before reparenting. SetParent keeps that world
                // position, and world-space targets are then set to their offset from the camera.
                // For example, a target at (120,40,0) with the camera at (100,0,-10) gets local
                // position (20,40,10).
                Vector3 v = SrcTrans[i].position;
                act.ActTrans.SetParent(CoverObj.transform);
                if (bWorld)
                {
                    v -= WorldCamera.position;
                    act.ActTrans.localPosition = v;
                }
                RecordList.Add(act);
            }
        }
        // The frame and finger follow only the first target. A RectTransform target lends its
        // anchors, pivot and position. Any other target gets centred anchors at its world position
        // with z=-50.
        if (SrcTrans.Length > 0)
        {
            Vector3 v = SrcTrans[0].position;
            RectTransform rt = SrcTrans[0].GetComponent<RectTransform>();
            // z=-50 is used only in the branch for targets without a RectTransform; the
            // RectTransform branch copies rt.position unchanged.
            v.z = -50f;

            BtnKuang.sizeDelta = vSize;
            if (rt != null)
            {
                BtnKuang.anchorMin = rt.anchorMin;
                BtnKuang.anchorMax = rt.anchorMax;
                BtnKuang.pivot = rt.pivot;
                BtnKuang.position = rt.position;
                FingerObj.anchorMin = rt.anchorMin;
                FingerObj.anchorMax = rt.anchorMax;
                FingerObj.pivot = rt.pivot;
                FingerObj.position = rt.position;
            }
            else
            {
                BtnKuang.anchorMin = new Vector2(0.5f, 0.5f);
                BtnKuang.anchorMax = new Vector2(0.5f, 0.5f);
                BtnKuang.pivot = new Vector2(0.5f, 0.5f);
                BtnKuang.position = v;
                FingerObj.anchorMin = new Vector2(0.5f, 0.5f);
                FingerObj.anchorMax = new Vector2(0.5f, 0.5f);
                FingerObj.pivot = new Vector2(0.5f, 0.5f);
                FingerObj.position = v;
            }
            BtnKuang.transform.SetAsLastSibling();
            BtnKuang.gameObject.SetActive(true);
            FingerObj.transform.SetAsLastSibling();
            // The finger is hidden now (SetActive(!true)) and shown by showfinger 0.5 s later.
            // Stopping showfinger first cancels a reveal still pending from an earlier call.
            bFingerAct = true;
            StopCoroutine("showfinger");
            FingerObj.gameObject.SetActive(!bFingerAct);
            StartCoroutine("showfinger");
        }
    }
    public void ShowOrHideCover(bool bShow)
    {
        Init();
    }

    /// <summary>
    /// Stops the finger, hides the frame, and returns every saved transform to its old parent,
    /// sibling index and local position. Records are then cleared so a second call restores
    /// nothing.
    /// </summary>
    public void ResumeUI()
    {
        Init();
        StopCoroutine("showfinger");
        bFingerAct = false;
        FingerObj.gameObject.SetActive(false);
        BtnKuang.gameObject.SetActive(false);

        for (int i = 0; i < RecordList.Count; i++)
        {
            RecordData act = RecordList[i];
            // Destroyed targets compare equal to null in Unity and are skipped.
            if (act.ActTrans == null)
            {
                continue;
            }
            act.ActTrans.SetParent(act.OrignalParent);
            act.ActTrans.SetSiblingIndex(act.nDepth);
            act.ActTrans.localPosition = act.vOrignalPos;
            act.Clear();

        }
        RecordList.Clear();
    }


    /// <summary>
    /// An int divided by a float gives a float. For example, nCurNum 5 with maxValue 20 sets the
    /// slider to 0.25.
    /// </summary>
    public void SetSliderValue(Slider slider, int nCurNum)
    {
        if (slider == null)
        {
            return;
        }
        slider.normalizedValue = nCurNum / slider.maxValue;
    }

    /// <summary>
    /// 0 means no timed step, 1 a button, 2 an input field and 3 a slider, which is what Update
    /// checks. fStartTime is shared with SetWaitTime, so starting either timer resets the other's
    /// clock.
    /// </summary>
    int nGuideType = 0;
    float fStartTime;
    float fDelayTime;
    /// <summary>
    /// Only the first change after SetLuaFun reaches Lua, with the new value. Later changes are
    /// ignored until a new index is set, though the listener stays until RemoveSliderListener.
    /// </summary>
    void SliderValueChange(float fValue)
    {
        if (luafunc == 0)
        {
            return;
        }
        Util.CallMethod("noviceguide", "callluafun", luafunc, fValue);
        luafunc = 0;
    }

    /// <summary>
    /// An fTime of 0 or less means no timeout, since Update needs fDelayTime &gt; 0.
    /// </summary>
    public void AddSliderListener(Slider slider, float fTime, bool bWorld, params Transform[] Trans)
    {
        if (slider == null)
        {
            return;
        }
        Init();
        nGuideType = 3;
        fDelayTime = fTime;
        fStartTime = Time.time;
        slider.onValueChanged.AddListener(SliderValueChange);
        ChangeUIParent(bWorld, Trans);
    }
    /// <summary>
    /// Ends the slider step, restores the lifted UI and asks Lua for the next step after
    /// fWaitToNext.
    /// </summary>
    public void RemoveSliderListener(Slider silder)
    {
        if (silder == null)
        {
            return;
        }
        nGuideType = 0;
        fDelayTime = 0f;
        silder.onValueChanged.RemoveListener(SliderValueChange);
        luafunc = 0;
        ResumeUI();
        StartCoroutine(NextGuide());
    }

    /// <summary>
    /// Does not call Init, so setup must already have run. The frame uses the vSize left by the
    /// previous caller.
    /// </summary>
    public void SetAutoShowUI(string strInfo, string strIcon, string strTalker, float fpos, bool bWorld, float fDealy, Transform Trans)
    {
        CoverObj.SetActive(true);

        if (Trans != null)
        {
            Vector3 v = Trans.position;
            if (bWorld)
            {
                v -= WorldCamera.position;
            }
            v.z = -50f;

            BtnKuang.sizeDelta = vSize;
            // The target's world position, offset from the camera for world-space targets, is set
            // as the frame's local position.
            BtnKuang.localPosition = v;
            BtnKuang.transform.SetAsLastSibling();
            BtnKuang.gameObject.SetActive(true);
            FingerObj.transform.SetAsLastSibling();
            FingerObj.gameObject.SetActive(true);
        }
        // With no text, the next step is scheduled at once. Otherwise it is scheduled by
        // AutoGuideFun after the message.
        if (strInfo.Equals(string.Empty) || strInfo.Equals("0"))
        {
            StartCoroutine(NextGuide());
        }
        else
        {
            SetInfo(fpos, strIcon, strInfo, strTalker, AutoGuideFun, fDealy);
        }
    }

    int nMovePos;
    public void AddBuildGuideData(int nType, int nBuildPos, string strInfo, string stricon, string strtalker, float fpos, float fDelay)
    {
        Init();

        // Cover modes: type 2 dims and blocks input but ignores taps; type 4 turns the cover off
        // so input passes through; any other type blocks input and lets a tap advance through
        // BackCallBack.
        switch (nType)
        {
            case 2:
                CoverImage.enabled = true;
                CoverBtn.enabled = false;
                CoverBox.enabled = true;
                break;
            case 4:
                CoverImage.enabled = false;
                CoverBtn.enabled = false;
                CoverBox.enabled = false;
                break;
            default:
                CoverImage.enabled = true;
                CoverBtn.enabled = true;
                CoverBox.enabled = true;
                break;
        }

        nMovePos = nBuildPos;
        if (strInfo.Equals(string.Empty) || strInfo.Equals("0"))
        {
            BuildGuideFun();
        }
        else
        {
            SetInfo(fpos, stricon, strInfo, strtalker, BuildGuideFun, fDelay);
        }
    }

    /// <summary>
    /// Forwards the first text change after SetLuaFun to Lua, the same way SliderValueChange does.
    /// </summary>
    void InputValueChange(string str)
    {
        if (luafunc == 0)
        {
            return;
        }
        Util.CallMethod("noviceguide", "callluafun", luafunc, str);
        luafunc = 0;
    }

    /// <summary>
    /// Starts an input-field step. Timeout, listener and lifting work the same as in
    /// AddSliderListener, with nGuideType 2.
    /// </summary>
    public void AddInputFiledListener(InputField inputui, float fTime, bool bWorld, params Transform[] Trans)
    {
        if (inputui == null)
        {
            return;
        }
        Init();
        nGuideType = 2;
        fStartTime = Time.time;
        fDelayTime = fTime;
        inputui.onValueChanged.AddListener(InputValueChange);
        ChangeUIParent(bWorld, Trans);
    }
    public void RemoveInputFiledListerner(InputField inputui)
    {
        if (inputui == null)
        {
            return;
        }
        nGuideType = 0;
        fDelayTime = 0f;
        inputui.onValueChanged.RemoveListener(InputValueChange);
        luafunc = 0;
        ResumeUI();
        StartCoroutine(NextGuide());
    }



    /// <summary>
    /// Shows a message only. GuideEvent runs as its follow-up, so the pending Lua callback fires
    /// once the text is finished.
    /// </summary>
    public void AddShowMsg(int nType, string strInfo, string strIcon, string strTalker, float fpos, float fDelay)
    {
        Init();

        switch (nType)
        {
            case 2:
                CoverImage.enabled = true;
                CoverBtn.enabled = false;
                CoverBox.enabled = true;
                break;
            case 4:
                CoverImage.enabled = false;
                CoverBtn.enabled = false;
                CoverBox.enabled = false;
                break;
            default:
                CoverImage.enabled = true;
                CoverBtn.enabled = true;
                CoverBox.enabled = true;
                break;
        }
        SetInfo(fpos, strIcon, strInfo, strTalker, GuideEvent, fDelay);
    }


    /// <summary>
    /// Ends a progress-bar step: drops the pending callback, restores lifted UI and stops any
    /// timeout.
    /// </summary>
    public void RemoveProcessBar()
    {
        luafunc = 0;
        ResumeUI();
        nGuideType = 0;
        fDelayTime = 0f;
        MsgObj.SetActive(false);
        FingerObj.gameObject.SetActive(false);
        HeadIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// The frame takes the given size. The target is lifted, as a non-world target, only when there
    /// is no text. With text, only the message is shown, followed by GuideEvent.
    /// </summary>
    public void AddToProcessBar(GameObject obj, float fw, float fh, string strInfo, float fpos)
    {
        Init();
        vSize.x = fw;
        vSize.y = fh;

        if (strInfo.Equals(string.Empty) || strInfo.Equals("0"))
        {
            MsgObj.SetActive(false);
            FingerObj.gameObject.SetActive(false);
            HeadIcon.gameObject.SetActive(false);
            ChangeUIParent(false, new Transform[] { obj.transform });
        }
        else
        {
            SetInfo(fpos, string.Empty, strInfo, string.Empty, GuideEvent);
        }
    }
    /// <summary>
    /// Does not call Init. Besides setting the cover mode, type 2 also makes the cover almost
    /// clear.
    /// </summary>
    public void ShowConverObjByType(int nType)
    {
        CoverObj.SetActive(true);
        MsgObj.SetActive(false);
        FingerObj.gameObject.SetActive(false);
        HeadIcon.gameObject.SetActive(false);

        switch (nType)
        {
            case 2:
                CoverImage.enabled = true;
                CoverBtn.enabled = false;
                CoverBox.enabled = true;
                CoverImage.color = hidecolor;
                break;
            case 4:
                CoverImage.enabled = false;
                CoverBtn.enabled = false;
                CoverBox.enabled = false;
                break;
            default:
                CoverImage.enabled = true;
                CoverBtn.enabled = true;
                CoverBox.enabled = true;
                break;
        }
    }

    Color showcolor;
    Color hidecolor;
    /// <summary>
    /// Exit button, wired to exitguide in Init. Inside AddBtnListener, the parameter of the same
    /// name hides this field.
    /// </summary>
    public Button btn;
    /// <summary>
    /// Main button step. It returns without changes if there is no first target. Otherwise it saves
    /// the values that MsgFun and RemoveBtnListener read later, adds GuideEvent to the button so a
    /// real click reaches Lua, and starts an fTime timeout.
    /// </summary>
    public void AddBtnListener(Button btn, int nType, string strInfo, string strLastInfo, string strIcon, float fpos, float fTime, bool bWorld, float fDelay, float fw, float fh, float fToNext, string strTalker, params Transform[] TextTrans)
    {
        if (TextTrans.Length == 0 || TextTrans[0] == null)
        {
            return;
        }
        Init();
        switch (nType)
        {
            case 2:
                CoverImage.enabled = true;
                CoverBtn.enabled = false;
                CoverBox.enabled = true;
                break;
            case 4:
                CoverImage.enabled = false;
                CoverBtn.enabled = false;
                CoverBox.enabled = false;
                break;
            default:
                CoverImage.enabled = true;
                CoverBtn.enabled = true;
                CoverBox.enabled = true;
                break;
        }
        nQuestType = nType;
        ActBtn = btn;
        // Stopping any iTween on the first target first keeps a running tween from moving it after
        // it is reparented.
        iTween.Stop(TextTrans[0].gameObject);

        nGuideType = 1;
        fStartTime = Time.time;
        fDelayTime = fTime;
        vSize.x = fw;
        vSize.y = fh;


        // With no button, ActBtn is null, so a cover tap fires GuideEvent directly.
        if (btn != null)
        {
            btn.onClick.AddListener(GuideEvent);
        }


        IsWorldUI = bWorld;

        strLastText = strLastInfo;
        strTextIcon = strIcon;
        fBtnTextDelay = fDelay;
        TransArray = TextTrans;
        CoverObj.SetActive(true);
        fWaitToNext = fToNext;
        // For example, fToNext 0.05 or 0 becomes 0.5, while 1.2 stays 1.2.
        fWaitToNext = fWaitToNext < 0.1f ? 0.5f : fWaitToNext;

        fTextPos = fpos;

        if (strInfo.Equals(string.Empty) || strInfo.Equals("0"))
        {
            MsgObj.SetActive(false);
            FingerObj.gameObject.SetActive(false);
            HeadIcon.gameObject.SetActive(false);
            ChangeUIParent(bWorld, TextTrans);
        }
        else
        {
            SetInfo(fpos, strIcon, strInfo, strTalker, MsgFun, fDelay);
        }
    }
    string strTextIcon;
    float fBtnTextDelay;
    string strTextinfo;
    string strHeadIcon;
    float fTextPos;
    float fTownTextDelay;
    Transform[] TransArray;
    /// <summary>
    /// The coroutine is started before the hiding, but it waits fWaitToNext, so the UI is hidden
    /// before Lua is called.
    /// </summary>
    public void HideMsg()
    {
        StartCoroutine(NextGuide());
        MsgObj.SetActive(false);
        FingerObj.gameObject.SetActive(false);
        HeadIcon.gameObject.SetActive(false);

    }
    

    /// <summary>
    /// Ends a button step and restores lifted UI. If AddBtnListener saved closing text, that text
    /// is shown with a 10 s callback delay before the next step; otherwise the next step is
    /// scheduled at once.
    /// </summary>
    public void RemoveBtnListener(Button btn)
    {
        nGuideType = 0;
        fDelayTime = 0f;
        if (btn != null)
        {
            btn.onClick.RemoveListener(GuideEvent);
        }

        luafunc = 0;
        ResumeUI();
        ActBtn = null;
        // strLastText stays set until the next AddBtnListener call, so a second remove shows the
        // same closing text again.
        if (strLastText != string.Empty)
        {
            SetInfo(fTextPos, strTextIcon, strLastText, string.Empty, () =>
            {
                StartCoroutine(NextGuide());
                FingerObj.gameObject.SetActive(false);
                MsgObj.SetActive(false);
                HeadIcon.gameObject.SetActive(false);
            }, 10f);
        }
        else
        {
            StartCoroutine(NextGuide());
            MsgObj.SetActive(false);
            FingerObj.gameObject.SetActive(false);
            HeadIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Asks Lua for the next step after fWaitToNext, the value read when the wait begins.
    /// </summary>
    IEnumerator NextGuide()
    {
        yield return new WaitForSeconds(fWaitToNext);
        Util.CallMethod("noviceguide", "ActGuide");
    }

    /// <summary>
    /// Saves the text, icon, position and delay that ShowCityToGuide reads later. fTextPos is
    /// shared with AddBtnListener, so whichever ran last sets the message position.
    /// </summary>
    public void GuideToFighttown(bool bvalue, string strinfo, string strIcon, float fpos, float fDelay)
    {
        bFightToTown = bvalue;
        strTextinfo = strinfo;
        strHeadIcon = strIcon;
        fTextPos = fpos;
        fTownTextDelay = fDelay;
    }
    public void SetFightTownValue(bool bValue)
    {
        bFightToTown = bValue;
    }

    public void EndGuildTOFightTown()
    {
        bFightToTown = false;
    }

    /// <summary>
    /// Without a pending index it does nothing, so it is safe to run as both a click listener and a
    /// follow-up.
    /// </summary>
    void GuideEvent()
    {
        if (luafunc == 0)
        {
            return;
        }
        Util.CallMethod("noviceguide", "callluafun", luafunc);
        luafunc = 0;
        Util.CallMethod("audio", "playsound", "select_1");
    }

    public void SetLuaFun(int nindex)
    {
        luafunc = nindex;
    }

    float fWaitTime;
    /// <summary>
    /// Runs three checks each frame: a step timeout, a SetWaitTime timeout, and the city idle
    /// prompt. Then it runs the Lua pause check while in the city.
    /// </summary>
    void Update()
    {
        // For example, AddBtnListener with fTime 8 at Time.time 100 fires on the first frame after
        // 108. Both values are then reset, so the step fires once.
        if (nGuideType > 0 && fDelayTime > 0f && Time.time - fStartTime > fDelayTime)
        {
            switch (nGuideType)
            {
                case 1:
                    GuideEvent();                              //自动点击引导的按钮
                    // GuideEvent has already cleared luafunc, so a GuideEvent listener on this
                    // button does not call Lua a second time.
                    if (ActBtn != null)
                    {
                        ActBtn.onClick.Invoke();
                    }
                    Util.CallMethod("noviceguide", "AutoSpicalBtncCallBack");
                    break;
                case 2:
                    Util.CallMethod("noviceguide", "removeinputfiled");
                    break;
                case 3:
                    Util.CallMethod("noviceguide", "removeslider");
                    break;
            }

            nGuideType = 0;
            fDelayTime = 0f;
        }

        // The wait from SetWaitTime ran out: lifted UI is restored, the cover is hidden, Lua is
        // told to break the guide, and the idle prompt is armed through bGuideGame.
        if (bWaitUI && Time.time - fStartTime > fWaitTime)
        {
            ResumeUI();
            bWaitUI = false;
            CoverObj.SetActive(false);
            Util.CallMethod("noviceguide", "BreakGuide");
            bGuideGame = true;
        }


        //检测引导是否长时间没有操作
        if (GameCtr != null && GameCtr.nGameState == 0 && GameCtr.GetGameState() == (int)GameState.City && bGuideGame && !bGuiding && bStartRecord && Time.time - fRecordStart > fMaxRecord)
        {
            // While a panel is open, the idle clock restarts instead of prompting, so the full
            // fMaxRecord is counted from when the panel state last blocked it.
            if (!PanelCtr.CheckUIActive())
            {
                Util.CallMethod("panel_main", "startguidebtnanima");     //引导引导长时间不点击任何功能图标的话，那么自动引导下一步教程
            }
            else
            {
                fRecordStart = Time.time;
            }
        }
        // PauseCheck calls Lua on every frame spent in the City state.
        if(GameCtr.GetGameState() == (int)GameState.City)
        {
            PauseCheck();            //检测主界面是否有未关闭的界面  或者有按钮在闪烁的按钮
        }
       
    }

    bool bWaitUI = false;
    /// <summary>
    /// A value of 1 or more starts the timeout that Update checks; anything below 1 cancels a
    /// pending one.
    /// </summary>
    public void SetWaitTime(float fWait)
    {
        //避免重复点击
        if (fWait < 1)
        {
            bWaitUI = false;
            return;
        }
        Init();
        fWaitTime = fWait;
        fStartTime = Time.time;
        bWaitUI = true;
    }
    PanelManager panelmager;
    /// <summary>
    /// Fetched from AppFacade on first use and cached after that.
    /// </summary>
    public PanelManager PanelCtr
    {
        get
        {
            if (panelmager == null)
            {
                panelmager = AppFacade.Instance.GetManager<PanelManager>("PanelManager");
            }
            return panelmager;
        }
    }
    GameManager gamemager;
    public GameManager GameCtr
    {
        get
        {
            if (gamemager == null)
            {
                gamemager = AppFacade.Instance.GetManager<GameManager>("GameManager");
            }
            return gamemager;
        }
    }
    /// <summary>
    /// Removes GuideEvent from the active button, hides the cover, restores lifted UI and tells
    /// Lua. It then marks guiding off and the guide game on, which restarts the idle clock.
    /// </summary>
    public void exitguide()
    {
        if(ActBtn != null)
        {
            ActBtn.onClick.RemoveListener(GuideEvent);
        }
        CoverObj.SetActive(false);
        ResumeUI();
        Util.CallMethod("noviceguide", "exitguide");
        SetValueToGuideGame(false, true);
    }

    bool bGuideGame;
    public bool bGuideWorld
    {
        get { return bFightToTown; }
    }
    /// <summary>
    /// Resets the idle clock. It starts checkui every 5 s after 1 s only when bGuideGame is true,
    /// checkui is not already repeating, and the FightTown building level is below 10.
    /// </summary>
    public void SetValueToGuideGame(bool bValue,bool bValue1)
    {
        Init();
        bGuiding = bValue;
        bGuideGame = bValue1;
        fRecordStart = Time.time;
        // bGuideToCheck is set here and is never cleared in this class, so StartInvokeFun can
        // restart checkui after CancelInvokeFun.
        if (bGuideGame && !IsInvoking("checkui") && citymager.GetBuildLV((int)SpecialBuild.FightTown) < 10 )
        {
            bGuideToCheck = true;
            InvokeRepeating("checkui", 1f, 5f);
        }
    }

    /// <summary>
    /// Acts only when nGameState is not 0, and asks Lua to continue after 3 s.
    /// </summary>
    public void ContinueGuide()
    {
        if(GameCtr.nGameState != 0)
        {
            StartCoroutine(startworldguide());
        }
    }


    IEnumerator startworldguide()
    {
        yield return new WaitForSeconds(3f);
        Util.CallMethod("noviceguide", "continueguide");
    }

    bool bStartRecord = false;
    float fRecordStart;
    /// <summary>
    /// Starts or stops idle tracking and restarts its clock. RecordTime does exactly the same.
    /// </summary>
    public void SetIsTimeToGuide(bool bValue)
    {
        bStartRecord = bValue;
        fRecordStart = Time.time;
    }

    void CheckGuideGame()
    {
        Util.CallMethod("noviceguide", "NextGameGuide");
    }

    public void RecordTime(bool bValue)
    {
        bStartRecord = bValue;
        fRecordStart = Time.time;
    }

    LogManager logmager;
    /// <summary>
    /// Instantiates the CityAtk prefab at sibling index 3 under the city map, runs its Begnin
    /// coroutine on this component, and switches the game state to Plot.
    /// </summary>
    public void StartCityAnima()
    {
        Init();
        logmager.AddDataToList("NewbieCityAtk","start", "Newbie");
        GameObject obj = Resources.Load("CityAtk") as GameObject;
        obj = Instantiate(obj);
        obj.transform.SetParent(Util.Get<Transform>(gamemager.GUIRoot, "Canvas/CityMap/Map"));
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.transform.SetSiblingIndex(3);
        CityAtkCtr atkctr = obj.GetComponent<CityAtkCtr>();
        // The coroutine runs on this MonoBehaviour, so it stops if this object is disabled or
        // destroyed.
        StartCoroutine(atkctr.Begnin(GameObject.FindGameObjectWithTag("GuiCamera").transform.localPosition, this));
        GameCtr.SetCurGameState((int)GameState.Plot);
    }


    /// <summary>
    /// Returns the game to the City state. Lua is asked for the next step only when the guide game
    /// is not already running.
    /// </summary>
    public void EndCityAnima()
    {
        GameCtr.SetCurGameState((int)GameState.City);
        if (!bGuideGame)
        {
            Util.CallMethod("noviceguide", "ActGuide");
        }
    }

    /// <summary>
    /// Cancels the repeating call only if one is running, so it can be called freely.
    /// </summary>
    public void CancelInvokeFun(string strFun)
    {
        if (IsInvoking(strFun))
        {
            CancelInvoke(strFun);
        }
    }
    /// <summary>
    /// Restarts a repeating call under the same conditions as SetValueToGuideGame, but only once
    /// bGuideToCheck has been set.
    /// </summary>
    public void StartInvokeFun(string strFun)
    {
        if (bGuideToCheck && !IsInvoking(strFun) && citymager.GetBuildLV((int)SpecialBuild.FightTown) < 10)
        {
            InvokeRepeating(strFun, 1f, 5f);
        }
    }

    bool bGuideToCheck;    //这个是判断是否还在引导过程中了，以免松手之后做对应的检测
    /// <summary>
    /// Runs every 5 s while nGameState is 0. It picks the next action from whether any panel or the
    /// cover is showing.
    /// </summary>
    void checkui()
    {
        if (GameCtr == null||GameCtr.nGameState != 0)
        {
            return;
        }
        if (!PanelCtr.CheckUIActive() && !CoverObj.activeInHierarchy)     //如果没有面板打开，且遮罩层也没有打开，那么就开启引导中的下一步操作
        {
            Util.CallMethod("noviceguide", "checkuibytime");
        }
        else
        {
            Util.CallMethod("noviceguide", "showfingerobj",false);                    //如果有面板打开了，那么就播打开面板时候再做一遍面板时候的引导动作
        }
    }

    /// <summary>
    /// Called from Update every frame while in the City state.
    /// </summary>
    void PauseCheck()
    {
        Util.CallMethod("noviceguide", "pause_check");
    }

    /// <summary>
    /// Saved placement of one lifted transform, used to put it back.
    /// </summary>
    class RecordData
    {
        public Transform ActTrans;
        public Vector3 vOrignalPos;
        public Transform OrignalParent;
        public int nDepth;

        /// <summary>
        /// After Clear, ActTrans is null and nDepth is -1, so a cleared record is skipped by the
        /// null checks in ResumeUI and ResumeCity.
        /// </summary>
        public void Clear()
        {
            ActTrans = null;
            vOrignalPos = Vector3.zero;
            OrignalParent = null;
            nDepth = -1;
        }
    }
}
