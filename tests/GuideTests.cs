/*
 * Walks the novice guide controller through its step kinds: button, slider, input, message,
 * building and the scripted city attack. Each Lua stub appends a word to tCalls, so Calls() shows
 * which guide hooks ran and in what order. SetLuaFun picks the number that the next step reports
 * through callluafun. Each step lifts its control onto GuideCover, frames it and later hands it
 * back.
 */
using System;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GuideTests
{
    /// <summary>
    /// callluafun records 'lua:' and the step number, plus ':' and the value when one comes, e.g.
    /// 'lua:3:0.5' for a slider.
    /// </summary>
    const string strLua = "tCalls = {} function Calls() return table.concat(tCalls, ' ') end local function rec(s) tCalls[#tCalls + 1] = s end" +
        " noviceguide = { callluafun = function(n, v) rec('lua:' .. n .. (v ~= nil and (':' .. tostring(v)) or '')) end, ActGuide = function() rec('act') end," +
        " AutoSpicalBtncCallBack = function() rec('auto') end, removeinputfiled = function() rec('removeinput') end, removeslider = function() rec('removeslider') end }" +
        " audio = { playsound = function() end, clearsound = function() end } function GetStringbyID(id) return 'text ' .. id end" +
        " function tallk_effects() rec('effects') end function Main() end" +
        " noviceguide.BreakGuide = function() rec('break') end noviceguide.exitguide = function() rec('exit') end" +
        " noviceguide.checkuibytime = function() rec('checkui') end panel_main = { startguidebtnanima = function() bIdle = true end }" +
        " function Idle() return bIdle end";

    static string Calls()
    {
        return (string)Util.CallGlobalMethod("Calls")[0];
    }

    static NoviceGuideCtr Start(out GameManager gm)
    {
        gm = GameHost.Start(strLua);
        return gm.GuideRoot.GetComponent<NoviceGuideCtr>();
    }

    static T Control<T>(GameManager gm, string strName, Vector3 vPos) where T : Component
    {
        GameObject obj = new GameObject(strName);
        obj.transform.SetParent(gm.WindowRoot, false);
        // A sibling is added and the control moved last, so its sibling index is not 0 and
        // ResumeUI's restore of the index is really tested.
        new GameObject("before").transform.SetParent(gm.WindowRoot, false);
        obj.transform.SetAsLastSibling();
        obj.transform.localPosition = vPos;
        return obj.AddComponent<T>();
    }

    [Fact]
    public void ButtonStepGoesFromMessageToFrameToLuaAndTimesOut()
    {
        GameManager gm;
        NoviceGuideCtr guide = Start(out gm);
        Transform cover = gm.GuideRoot.Find("GuideCover");
        Button btn = Control<Button>(gm, "btn", new Vector3(100, 200, 0));
        guide.SetLuaFun(7);
        // Here 120 and 60 become the frame's size and 'Guide' the speaker's name; the text is
        // typed out over time.
        guide.AddBtnListener(btn, 1, "Click here", "", "ren1", 0f, 0f, false, 0.5f, 120f, 60f, 0.2f, "Guide", btn.transform);
        Assert.True(cover.gameObject.activeSelf);
        Assert.True(cover.Find("Msg").gameObject.activeSelf);
        GameHost.Frames(30);
        string strTyped = cover.Find("Msg/bg/ChatText").GetComponent<Text>().text;
        Assert.True(strTyped.Length > 0 && strTyped.Length < "Click here".Length);
        Assert.Equal("Guide", cover.Find("Msg/bg/name/Text").GetComponent<Text>().text);
        // Typing ends, then after 0.5 s the button is lifted onto the cover and framed.
        GameHost.Frames(60);
        Assert.Equal("Click here", cover.Find("Msg/bg/ChatText").GetComponent<Text>().text);
        Assert.False(cover.Find("Msg").gameObject.activeSelf);
        Assert.Same(cover, btn.transform.parent);
        RectTransform kuang = cover.Find("kuang").GetComponent<RectTransform>();
        Assert.True(kuang.gameObject.activeSelf);
        Assert.Equal(new Vector2(120, 60), kuang.sizeDelta);
        // The frame is laid over the button's world position.
        Assert.Equal(btn.transform.position, kuang.position);
        GameHost.Frames(31);
        // The finger follows about half a second after the frame.
        Assert.True(cover.Find("Finger").gameObject.activeSelf);

        // A click on the cover reaches the framed button and so Lua, once.
        cover.GetComponent<Button>().onClick.Invoke();
        cover.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("lua:7", Calls());
        guide.RemoveBtnListener(btn);
        // Removal returns the button to WindowRoot at its old local position.
        Assert.Same(gm.WindowRoot, btn.transform.parent);
        Assert.Equal(new Vector3(100, 200, 0), btn.transform.localPosition);
        GameHost.Frames(13);
        // ActGuide runs about 0.2 s later.
        Assert.Equal("lua:7 act", Calls());

        // With a time limit and no click, the step calls Lua by itself after that time.
        guide.SetLuaFun(8);
        // Text '0' means no message. With a time set, the cover's own button is disabled, and
        // AutoSpicalBtncCallBack follows the Lua call.
        guide.AddBtnListener(btn, 2, "0", "", "ren1", 0f, 1f, false, 0.5f, 120f, 60f, 0.2f, "", btn.transform);
        Assert.False(cover.GetComponent<Button>().enabled);
        GameHost.Frames(62);
        Assert.Equal("lua:7 act lua:8 auto", Calls());
    }

    [Fact]
    public void SliderAndInputStepsReachLuaOnce()
    {
        GameManager gm;
        NoviceGuideCtr guide = Start(out gm);
        Slider slider = Control<Slider>(gm, "slider", Vector3.zero);
        guide.SetLuaFun(3);
        guide.AddSliderListener(slider, 0f, false, slider.transform);
        // Only the first change reaches Lua; 0.7 and 'abcd' are not recorded.
        slider.value = 0.5f;
        slider.value = 0.7f;
        guide.RemoveSliderListener(slider);
        InputField input = Control<InputField>(gm, "input", Vector3.zero);
        guide.SetLuaFun(4);
        guide.AddInputFiledListener(input, 0f, false, input.transform);
        input.text = "abc";
        input.text = "abcd";
        guide.RemoveInputFiledListerner(input);
        Assert.Equal("lua:3:0.5 lua:4:abc", Calls());
        slider.value = 0.1f;
        Assert.Equal("lua:3:0.5 lua:4:abc", Calls());

        guide.AddSliderListener(slider, 1f, false, slider.transform);
        // With a 1 s limit and no change, the step times out into Lua's removeslider, and likewise
        // into removeinput below.
        GameHost.Frames(62);
        Assert.EndsWith("removeslider", Calls());
        guide.AddInputFiledListener(input, 1f, false, input.transform);
        GameHost.Frames(62);
        Assert.EndsWith("removeinput", Calls());
    }

    [Fact]
    public void CoverModesAndResumeUI()
    {
        GameManager gm;
        NoviceGuideCtr guide = Start(out gm);
        Transform cover = gm.GuideRoot.Find("GuideCover");
        Func<bool[]> mode = () => new bool[] { cover.GetComponent<Image>().enabled, cover.GetComponent<Button>().enabled, cover.GetComponent<BoxCollider>().enabled };
        guide.AddShowMsg(2, "hello", "ren3", "", 0f, 1f);
        // Message type 2 shows the cover image and collider with its button off; type 4 turns all
        // three off; cover type 1 turns all three on and hides the message.
        Assert.Equal(new[] { true, false, true }, mode());
        guide.AddShowMsg(4, "hello", "ren3", "", 0f, 1f);
        Assert.Equal(new[] { false, false, false }, mode());
        guide.ShowConverObjByType(1);
        Assert.Equal(new[] { true, true, true }, mode());
        Assert.False(cover.Find("Msg").gameObject.activeSelf);

        // A world control is lifted as an offset from the scene camera, then put back.
        gm.SceneCamera.transform.position = new Vector3(100, 0, -10);
        Image build = Control<Image>(gm, "build", new Vector3(120, 40, 0));
        int nIndex = build.transform.GetSiblingIndex();
        guide.ChangeUIParent(true, new Transform[] { build.transform });
        Assert.Same(cover, build.transform.parent);
        // The offset is taken from the scene camera: (120 - 100, 40 - 0, 0 - (-10)) = (20, 40,
        // 10).
        Assert.Equal(new Vector3(20, 40, 10), build.transform.localPosition);
        guide.ResumeUI();
        Assert.Same(gm.WindowRoot, build.transform.parent);
        // ResumeUI restores the parent, sibling index and local position, and hides the frame.
        Assert.Equal(nIndex, build.transform.GetSiblingIndex());
        Assert.Equal(new Vector3(120, 40, 0), build.transform.localPosition);
        Assert.False(cover.Find("kuang").gameObject.activeSelf);
    }

    [Fact]
    public void BuildStepWaitAndExitLeadBackToFreePlay()
    {
        GameManager gm;
        NoviceGuideCtr guide = Start(out gm);
        Transform cover = gm.GuideRoot.Find("GuideCover");
        GameObject b103 = gm.GUIRoot.transform.Find("Canvas/CityMap/Map/Build/103").gameObject;
        bool bClicked = false;
        b103.GetComponent<Button>().onClick.AddListener(() => bClicked = true);

        // No text: the camera goes straight to building 103, then the frame's click clicks it.
        guide.AddBuildGuideData(1, 103, "0", "ren1", "", 0f, 1f);
        // 91 frames, about 1.5 s, are allowed for the camera to move to building 103.
        GameHost.Frames(91);
        Assert.Equal(new Vector3(400, -300, 0), gm.SceneCamera.transform.position);
        guide.ShowBuild(b103);
        Assert.True(cover.Find("kuang").gameObject.activeSelf);
        // A cover click hides the frame at once; the building's own click follows about 0.2 s
        // later.
        cover.GetComponent<Button>().onClick.Invoke();
        Assert.False(cover.Find("kuang").gameObject.activeSelf);
        GameHost.Frames(13);
        Assert.True(bClicked);

        // A step waited on too long breaks the guide.
        guide.SetWaitTime(2f);
        // Just over 2 s without progress hides the cover and calls BreakGuide.
        GameHost.Frames(121);
        Assert.False(cover.gameObject.activeSelf);
        Assert.Equal("break", Calls());

        // After the skip button leaves the guide, an idle player in the city is prompted and checkui runs.
        gm.SetCurGameState((int)GameState.City);
        gm.GuideRoot.Find("skip").GetComponent<Button>().onClick.Invoke();
        guide.SetIsTimeToGuide(true);
        GameHost.Frames(61 * 5);
        // About five seconds later checkuibytime has run but the idle prompt has not; about six
        // more seconds bring it.
        Assert.Equal("break exit checkui", Calls());
        Assert.Null(Util.CallGlobalMethod("Idle")[0]);
        GameHost.Frames(61 * 6);
        Assert.Equal(true, Util.CallGlobalMethod("Idle")[0]);
    }

    [Fact]
    public void CityAttackTutorialRunsToItsEndWithATapBombing()
    {
        GameManager gm;
        NoviceGuideCtr guide = Start(out gm);
        guide.StartCityAnima();
        // Starting the attack sets the Plot state, spawns CityAtk under the map and hides the
        // Anima/other scenery.
        Assert.Equal((int)GameState.Plot, gm.GetGameState());
        Transform atk = gm.GUIRoot.transform.Find("Canvas/CityMap/Map/CityAtk(Clone)");
        Assert.NotNull(atk);
        Transform msg = gm.GuideRoot.Find("Msg");
        Assert.False(gm.GUIRoot.transform.Find("Canvas/CityMap/Map/Anima/other").gameObject.activeSelf);
        bool bBombed = false;
        // Runs up to 90 seconds of frames and stops once the attack object is destroyed, which
        // Unity's == reports as null.
        for (int i = 0; i < 60 * 90 && atk != null; i++)
        {
            GameHost.Frames(1);
            // Each line is cut short by a click on its panel.
            if (i % 20 == 0 && msg != null && msg.gameObject.activeSelf)
                msg.GetComponent<Button>().onClick.Invoke();
            if (!bBombed && atk != null)
            {
                foreach (MoveAnima soldier in atk.GetComponentsInChildren<MoveAnima>())
                {
                    // The scene camera maps a screen pixel to a world unit around its position.
                    Vector3 vCam = gm.SceneCamera.transform.position;
                    Vector3 v = soldier.transform.position;
                    // Adding half of the 720 by 1280 screen puts the camera position at the screen
                    // centre, so a soldier 50 units right of the camera is tapped at x 410.
                    Host.Tap(new Vector3(v.x - vCam.x + 360, v.y - vCam.y + 640, 0));
                    GameHost.Frames(1);
                    // The tapped soldier is dying by the next frame; only the first soldier found
                    // is tapped.
                    Assert.True(soldier.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("die"));
                    bBombed = true;
                    break;
                }
            }
        }
        Assert.True(bBombed);
        // By the end the attack and the message panel are destroyed, the state is City again and
        // the scenery is back.
        Assert.True(atk == null);
        Assert.True(msg == null);
        Assert.Equal((int)GameState.City, gm.GetGameState());
        Assert.True(gm.GUIRoot.transform.Find("Canvas/CityMap/Map/Anima/other").gameObject.activeSelf);
        Assert.EndsWith("act effects", Calls());
        Assert.True(GameHost.Logged("NewbieCityAtk6: end"));
    }
}
