/*
 * Boots the game client and then stays alive as a shared hub for UI lookups, player data, timing
 * and scene switching. Awake restores saved settings and the stored account, and Init (called from
 * outside) sets device and frame options before PostInitialize fits the camera viewport and runs
 * CheckDB. From there control passes to StartBaseLua, StartCheckUpdate, OnInitialize, InitEnd and
 * InitializeForEdit, which runs the game Lua and starts image bundle loads. Most UI transforms are
 * looked up once under GUIRoot and cached in private fields. Player data lives in UserHash (set
 * through SetHash) and server time in SystemTime/GameTime (set through SetSystemTime), so those
 * setters must run before the getters that read them.
 */
using System.Text;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using LuaInterface;
namespace LuaFramework
{
    public class GameManager : Base
    {
        /// <summary>
        /// Bytes per megabyte (1024 × 1024); GetMemoryInfo divides profiler byte counts by it, so
        /// 52428800 bytes is logged as 50 MB.
        /// </summary>
        public const float m_KBSize = 1048576f;
        public bool bLocalServer;
        public string strLocalIP = "192.168.1.15";
        public bool bUseSmallPic;
        public Text VerSionText;
        protected static bool initialize = false;
        private List<string> downloadFiles = new List<string>();
        /// <summary>
        /// Set directly by CheckDB, OnInitialize and InitializeForEdit, or from an int through
        /// SetCurGameState; Update compares it with GameState.City to decide whether clicks spawn
        /// an effect.
        /// </summary>
        public GameState CurState;
        public bool bOptimize;
        public Hashtable globalConstHash;
        public bool bSoundON = true;
        public bool bMusicON = true;
        public bool bEffectON = true;
        public int nMusicVolume = 100;
        public int nSoundVolume = 100;
        /// <summary>
        /// LEVEL_MAX marks the level as not yet known: Init measures memory only while it is still
        /// LEVEL_MAX, which means LoadSetting found no saved level. SetPhoneLevel(int) never stores
        /// LEVEL_MAX.
        /// </summary>
        private Phone_Performance_Level mPhoneLevel = Phone_Performance_Level.LEVEL_MAX;
        private string strContry = string.Empty;
        private string strmachineid = string.Empty;
        /// <summary>
        /// The value 2 holds only until Awake; LoadSetting then replaces it with the saved
        /// language, or 3 when none is saved.
        /// </summary>
        private int nLanguage = 2;
        private string strSever = string.Empty;
        /// <summary>
        /// Slot layout: 0 account name, 1 password, 2 user id, 3 server id, 4 region id, 5 account
        /// type. SetLocalData and GetAccountID fill it in that order, and GetRecordAccount passes
        /// the slots 0 to 5 in order.
        /// </summary>
        private string[] strAccountArray = new string[6];
        public delegate void ReturnBack();
        public ReturnBack UIBackFun;
        private bool bLogTime = true;
        private bool bCanScale = true;
        /// <summary>
        /// Server timestamp in milliseconds, as received by SetSystemTime; paired with GameTime to
        /// derive the current server time.
        /// </summary>
        private long SystemTime;
        /// <summary>
        /// Local unscaled time in milliseconds at the moment SystemTime was received.
        /// </summary>
        private long GameTime;
        private Transform MainTrans;
        private Hashtable UserHash;
        private long nUserID;
        private GameObject guiparent;
        /// <summary>
        /// Reused by every GetMemoryInfo pass; the Length reset there empties it so the reports do
        /// not pile up.
        /// </summary>
        private StringBuilder strBuild = new StringBuilder();
        private LocalMsgBox msgbox;
        private string strAccount = string.Empty;
        private Transform canvas2trans;
        private Transform up;
        private Image down;
        private Transform UIParent;
        private Transform OtherUIParent;
        private Transform bottomroot;
        private Transform logintrans;
        private Transform lineparent;
        private Transform guideparent;
        private Camera uicamera;
        /// <summary>
        /// 0 while the city is shown, 1 while the world map is shown; set by CreateCity and
        /// CreateMap and read through nGameState by SetWorldActive and by RefreshByLanguageChange.
        /// </summary>
        private int nState = 0;
        private GraphicRaycaster RayCaster;
        private Canvas canva;
        private GameObject beatkeffect;
        private GameObject tradeObj;
        private WaitPanel waitscr;
        private bool bNew = false;
        /// <summary>
        /// Starts true, so a first focus-gain callback counts as no change and is ignored by
        /// OnApplicationFocus.
        /// </summary>
        private bool bFocus = true;
        /// <summary>
        /// Fully transparent black; the end colour of the cover fade-out. ShowColor is the same
        /// black at full opacity.
        /// </summary>
        private Color HideColor;
        private Color ShowColor;
        /// <summary>
        /// One pending callback per fade direction, cleared after it runs; calling ShowCoverImage
        /// again before the fade ends replaces the earlier callback.
        /// </summary>
        private System.Action ShowEventCall;
        private System.Action HideEventCall;
        private static Font chinesefont = null;
        /// <summary>
        /// Realtime value at the previous boot log; each boot log reports the time since this value
        /// and then resets it.
        /// </summary>
        private float fLoadTime;
        private int nLogIndex;
        private Button loginbtn;
        public float fLoadmapStart;

        /// <summary>
        /// Loaded from Resources on first access and kept in a static field, so every instance
        /// shares one font; if the load returns null, the next access tries again.
        /// </summary>
        public static Font China
        {
            get
            {
                if(chinesefont == null)
                {
                    chinesefont = Resources.Load("ComingSoon") as Font;
                }
                return chinesefont;
            }
        }

        /// <summary>
        /// Applies the change to the music manager and then records the flag; the flag is written
        /// to storage only when SaveSeting runs.
        /// </summary>
        public void SetMusicOn(bool bValue)
        {
            this.musicMager.EnableMusic(bValue);
            this.bMusicON = bValue;
        }

        public void SetSoundOn(bool bValue)
        {
            this.musicMager.EnableSound(bValue);
            this.bSoundON = bValue;
        }

        /// <summary>
        /// Like the other lazy getters below, it searches once and caches the result. Unity's
        /// overloaded null check also treats a destroyed object as null, so a destroyed target is
        /// looked up again on the next access.
        /// </summary>
        public Transform GameTrans
        {
            get
            {
                if(this.MainTrans == null)
                {
                    this.MainTrans = GameObject.FindGameObjectWithTag("Main").transform;
                }
                return this.MainTrans;
            }
        }

        /// <summary>
        /// Not cached: every access repeats the lookup under GUIRoot, so GetServerIp searches twice
        /// when it writes the text and then activates the parent.
        /// </summary>
        public Text IpText
        {
            get
            {
                return Util.Get<Text>(this.GUIRoot, "Canvas1/ip/Text");
            }
        }

        /// <summary>
        /// Root object for nearly every path lookup in this class, found by its tag; Init marks it
        /// DontDestroyOnLoad so it survives scene loads.
        /// </summary>
        public GameObject GUIRoot
        {
            get
            {
                if(this.guiparent == null)
                {
                    this.guiparent = GameObject.FindWithTag("GUIRoot");
                }
                return this.guiparent;
            }
        }

        /// <summary>
        /// Created on first use from the "loading_tips" prefab. SetParent keeps the world position
        /// by default, so the local position and scale are reset afterwards to place the box at the
        /// parent's origin at the parent's scale.
        /// </summary>
        public LocalMsgBox LocalBox
        {
            get
            {
                if(this.msgbox == null)
                {
                    GameObject nowmsgobj = Resources.Load("loading_tips") as GameObject;
                    nowmsgobj = UnityEngine.Object.Instantiate<GameObject>(nowmsgobj);
                    nowmsgobj.transform.SetParent(Util.Get<Transform>(this.GUIRoot, "Canvas1/GuiCamera1"));
                    nowmsgobj.transform.localPosition = Vector3.zero;
                    nowmsgobj.transform.localScale = Vector3.one;
                    this.msgbox = nowmsgobj.GetComponent<LocalMsgBox>();
                }
                return this.msgbox;
            }
        }

        /// <summary>
        /// The Canvas2 branch; SetMarchRootAct shows and hides it together with LineRoot.
        /// </summary>
        public Transform TopLayerTrans
        {
            get
            {
                if(this.canvas2trans == null)
                {
                    this.canvas2trans = Util.Get<Transform>(this.GUIRoot, "Canvas2");
                }
                return this.canvas2trans;
            }
        }

        /// <summary>
        /// Upper half of the loading cover; ProcessHideCoverAction deactivates it together with
        /// DownTrans when a fade-out ends.
        /// </summary>
        public Transform UpTrans
        {
            get
            {
                if(this.up == null)
                {
                    this.up = Util.Get<Transform>(this.GUIRoot, "Canvas1/GuiCamera1/Cover/Up");
                }
                return this.up;
            }
        }

        /// <summary>
        /// Lower half of the cover, an Image whose colour iTween fades; ShowCoverImage and
        /// HideCoverImage animate only this half.
        /// </summary>
        public Image DownTrans
        {
            get
            {
                if(this.down == null)
                {
                    this.down = Util.Get<Image>(this.GUIRoot, "Canvas1/GuiCamera1/Cover/Down");
                }
                return this.down;
            }
        }

        public Transform WindowRoot
        {
            get
            {
                if(this.UIParent == null)
                {
                    GameObject pobj = Util.Get<Transform>(this.GUIRoot, "Canvas1/GuiCamera1/MainRoot").gameObject;
                    if(pobj != null)
                    {
                        this.UIParent = pobj.transform;
                    }
                }
                return this.UIParent;
            }
        }

        public Transform OtherRoot
        {
            get
            {
                if(this.OtherUIParent == null)
                {
                    GameObject pobj = Util.Get<Transform>(this.GUIRoot, "Canvas1/GuiCamera1/OtherRoot").gameObject;
                    if(pobj != null)
                    {
                        this.OtherUIParent = pobj.transform;
                    }
                }
                return this.OtherUIParent;
            }
        }

        /// <summary>
        /// Uses Transform.Find, which returns null for a missing path, and caches the result;
        /// SetWorldActive toggles it from its fourth argument.
        /// </summary>
        public Transform BottomRoot
        {
            get
            {
                if(this.bottomroot == null)
                {
                    this.bottomroot = GUIRoot.transform.Find("Canvas1/GuiCamera1/BottomRoot");
                }
                return this.bottomroot;
            }
        }

        public Transform LoginRoot
        {
            get
            {
                if(this.logintrans == null)
                {
                    this.logintrans = GUIRoot.transform.Find("Canvas1/GuiCamera1/LoginRoot");
                }
                return this.logintrans;
            }
        }

        /// <summary>
        /// Found by tag anywhere in the scene rather than under GUIRoot; while no object carries
        /// the tag it stays null and the search is repeated on each access.
        /// </summary>
        public Transform LineRoot
        {
            get
            {
                if(this.lineparent == null)
                {
                    GameObject pobj = GameObject.FindWithTag("LineRoot");
                    if(pobj != null)
                    {
                        this.lineparent = pobj.transform;
                    }
                }
                return this.lineparent;
            }
        }

        public Transform GuideRoot
        {
            get
            {
                if(this.guideparent == null)
                {
                    this.guideparent = Util.Get<Transform>(this.GUIRoot, "Canvas1/GuiCamera1/GuideRoot");
                }
                return this.guideparent;
            }
        }

        public Camera UICam
        {
            get
            {
                if(this.uicamera == null)
                {
                    this.uicamera = Util.Get<Camera>(this.GUIRoot, "Canvas1/GuiCamera1");
                }
                return this.uicamera;
            }
        }

        public string MobileID
        {
            get
            {
                return this.strmachineid;
            }
        }

        public int nGameState
        {
            get
            {
                return this.nState;
            }
        }

        public int nLang
        {
            get
            {
                return this.nLanguage;
            }
        }

        /// <summary>
        /// Taken from the "Canvas" object, separate from the Canvas1 UI tree; SetGraphicEnable
        /// turns this raycaster on and off.
        /// </summary>
        public GraphicRaycaster RayCasterScr
        {
            get
            {
                if(this.RayCaster == null)
                {
                    this.RayCaster = Util.Get<GraphicRaycaster>(this.GUIRoot, "Canvas");
                }
                return this.RayCaster;
            }
        }

        /// <summary>
        /// Same "Canvas" object as RayCasterScr; SetWorldActive toggles its GameObject and
        /// SetGraphicEnable sets its world camera.
        /// </summary>
        public Canvas Canvascr
        {
            get
            {
                if(this.canva == null)
                {
                    this.canva = Util.Get<Canvas>(this.GUIRoot, "Canvas");
                }
                return this.canva;
            }
        }

        private GameObject BeAtk
        {
            get
            {
                if(this.beatkeffect == null)
                {
                    this.beatkeffect = GUIRoot.transform.Find("Canvas1/GuiCamera1/BeAtk").gameObject;
                }
                return this.beatkeffect;
            }
        }

        private GameObject TradeEffect
        {
            get
            {
                if(this.tradeObj == null)
                {
                    this.tradeObj = GUIRoot.transform.Find("Canvas1/GuiCamera1/Trade").gameObject;
                }
                return this.tradeObj;
            }
        }

        public string SeverIP
        {
            get { return this.strSever; }
            set { this.strSever = value; }
        }

        public bool bNewPlayer
        {
            get { return this.bNew; }
            set { this.bNew = value; }
        }

        /// <summary>
        /// Created on first use from the "WaitPanel" prefab under LoginRoot, with the local
        /// transform reset in the same way as LocalBox.
        /// </summary>
        public WaitPanel WaitObj
        {
            get
            {
                if(this.waitscr == null)
                {
                    GameObject waitobj = Resources.Load("WaitPanel") as GameObject;
                    waitobj = UnityEngine.Object.Instantiate<GameObject>(waitobj);
                    waitobj.transform.SetParent(LoginRoot);
                    waitobj.transform.localPosition = Vector3.zero;
                    waitobj.transform.localScale = Vector3.one;
                    this.waitscr = waitobj.GetComponent<WaitPanel>();
                }
                return this.waitscr;
            }

        }

        /// <summary>
        /// Reads the field instead of WaitObj, so asking whether the panel is visible never creates
        /// it; the answer is false until it has been created.
        /// </summary>
        public bool IsShowWaitObj()
        {
            if(this.waitscr == null)
                return false;
            return waitscr.gameObject.activeSelf;
        }

        /// <summary>
        /// Runs before Init. The slots are emptied first so that, when nothing is saved,
        /// GetServerID and GetRegionID still parse an empty string and return 0. LoadSetting then
        /// restores settings and GetAccountID overwrites the slots from storage.
        /// </summary>
        private void Awake()
        {
            for(int i = 0; i < 6; i++)
            {
                strAccountArray[i] = string.Empty;
            }
            HideColor = new Color(0, 0, 0, 0);
            ShowColor = new Color(0, 0, 0, 1);
            GameObject versionobj = GameObject.Find("GUIRoot/Canvas1/GuiCamera1/Cover/loading/Text");
            if(versionobj != null)
            {
                VerSionText = versionobj.GetComponent<Text>();
                if(VerSionText != null)
                {
                    VerSionText.text = "Version:" + AppConst.strGameVersion;
                }
            }
            LoadSetting();
            GetAccountID();
            // The "newplayer" flag is read once and deleted straight away, so only this launch
            // sees it unless something stores it again.
            bNewPlayer = Util.GetInt("newplayer", 0) == 1;
            if(bNewPlayer)
            {
                Util.RemoveData("newplayer");
            }
        }

        public void SetVersionText(string str)
        {
            if(VerSionText != null)
            {
                VerSionText.text = "Version:" + str;
            }
        }

        /// <summary>
        /// The canvas's previous active state is captured before it is changed, so the city
        /// animations are stopped or restarted only on a real change and only in city view
        /// (nGameState 0). For example, showing the world twice in a row restarts the animations
        /// once.
        /// </summary>
        public void SetWorldActive(bool bWorldAct, bool bMailRootAct, bool bOtherRootAct, bool bBottomAct)
        {
            bool bWorldActChanged = Canvascr.gameObject.activeSelf != bWorldAct;
            Canvascr.gameObject.SetActive(bWorldAct);
            WindowRoot.gameObject.SetActive(bMailRootAct);
            BottomRoot.gameObject.SetActive(bBottomAct);
            OtherRoot.gameObject.SetActive(bOtherRootAct);
            if(bWorldActChanged && nGameState == 0)
            {
                if(!bWorldAct)
                {
                    citymager.StopAllAnima();
                }
                else
                {
                    citymager.StartAllAnima();
                    // Started by name, so this coroutine method must keep exactly this name for
                    // the call to find it.
                    StartCoroutine("WaitToCloseRepairClick");
                }
            }
        }
        /// <summary>
        /// Waits one second of scaled game time, then asks the Lua panel to close its repair click.
        /// </summary>
        IEnumerator WaitToCloseRepairClick()
        {
            yield return new WaitForSeconds(1);
            Util.CallMethod("panel_cityeffect", "CloseRepairClick");
        }

        /// <summary>
        /// Turns the Image and the BoxCollider on the Cover object on or off together, so the
        /// cover's graphic and its collider never disagree.
        /// </summary>
        public void SetGameCoverEnable(bool bValue)
        {
            Image image = Util.Get<Image>(this.GUIRoot, "Canvas1/GuiCamera1/Cover");
            image.enabled = bValue;
            BoxCollider box = Util.Get<BoxCollider>(this.GUIRoot, "Canvas1/GuiCamera1/Cover");
            box.enabled = bValue;
        }


        /// <summary>
        /// When disabled, the raycaster is switched off and the canvas loses its camera;
        /// re-enabling restores SceneCamera as the canvas's world camera.
        /// </summary>
        public void SetGraphicEnable(bool bValue)
        {
            RayCasterScr.enabled = bValue;
            if(bValue)
            {
                Canvascr.worldCamera = this.SceneCamera;
            }
            else
            {
                Canvascr.worldCamera = null;
            }
        }

        /// <summary>
        /// Takes down the map, city, marches, map cache and UI in turn. It then clears the cached
        /// user id and the user hash, so the next GetMeID reads the id from whatever SetHash
        /// supplies for the new session.
        /// </summary>
        public void ResetGame()
        {
            mapManager.ExitMap();
            citymager.ReSetCity();
            marchmager.ResetMarch();
            Warmager.ResetWarMarch();
            Cachemager.ClearCurMapData();
            Panelmager.ClearAllUI();
            nUserID = 0;
            UserHash = null;
        }

        /// <summary>
        /// Asks the database for the "loginout" record and reports the request's success flag to
        /// Lua asynchronously. A delete of the same key is issued right away without waiting for
        /// that callback, so each check is followed by removal of the key.
        /// </summary>
        public void CheckIsCreateNewAccount(LuaFunction func)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Get, "loginout", null, delegate (DBCtrData data)
            {
                if(func != null)
                {
                    func.Call(data.bSucces);
                }
            });
            dbmager.SetDBCtr(DBCtrlType.Type_Del, "loginout");
        }

        public int GetGameState()
        {
            return (int)(this.CurState);
        }

        /// <summary>
        /// Values outside 0 to 12 are ignored but still return true, so CurState stays as it was.
        /// The connect, start and login-fail states return NetManager.CompareIP(), Playing starts
        /// the city effects in Lua, and every other state returns true. For example,
        /// SetCurGameState(13) returns true with nothing changed.
        /// </summary>
        public bool SetCurGameState(int nState)
        {
            if(nState < 0 || nState > 12)
            {
                return true;
            }

            CurState = (GameState)nState;
            switch(CurState)
            {
                case GameState.Game_CheckDB:
                    break;
                case GameState.Game_Update:
                    break;
                case GameState.Game_LoadLua:
                    break;
                case GameState.Game_ConnectSever:
                    return NetManager.CompareIP();
                case GameState.Game_ReciveDataAndLoad:
                    break;
                case GameState.Game_StartGame:
                    return NetManager.CompareIP();
                case GameState.Game_LogFail:
                    return NetManager.CompareIP();
                case GameState.Game_Playing:
                    Util.CallGlobalMethod("start_city_effects");
                    break;
            }
            return true;
        }

        /// <summary>
        /// Stored as UTF-8 bytes under "privatechat"; LoadPrivateChatList decodes the same key.
        /// </summary>
        public void SavePrivateChatList(string data)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Updata, "privatechat", Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// The database answers through a callback; a missing record (null bytes) reaches Lua as an
        /// empty string instead of nil.
        /// </summary>
        public void LoadPrivateChatList(LuaFunction func)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Get, "privatechat", null, delegate (DBCtrData data)
            {
                if(data.ByteData == null)
                {
                    if(func != null)
                    {
                        func.Call(string.Empty);
                    }
                    return;
                }

                string strdata = Encoding.UTF8.GetString(data.ByteData);
                if(func != null)
                {
                    func.Call(strdata);
                }
            });
        }

        /// <summary>
        /// Same callback pattern as LoadPrivateChatList, for the "versionid" key; callers receive
        /// an empty string when nothing is stored.
        /// </summary>
        public void GetVersionNum(System.Action<string> call)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Get, "versionid", null, delegate (DBCtrData data)
            {
                if(data.ByteData == null)
                {
                    if(call != null)
                    {
                        call(string.Empty);
                    }
                }
                else
                {
                    string strdata = Encoding.UTF8.GetString(data.ByteData);
                    if(call != null)
                    {
                        call(strdata);
                    }
                }
            });
        }

        /// <summary>
        /// CheckDB compares this saved value with AppConst.strDBVersion. Until it is written, an
        /// existing DataFile.db counts as outdated and is rebuilt at the next start.
        /// </summary>
        public void SetVersionNum()
        {
            Util.SetString(SettingType.set_dbversion.ToString(), AppConst.strDBVersion);
        }

        /// <summary>
        /// Writes all six values to storage and to the matching slots, so GetRecordAccount,
        /// GetServerID and GetRegionID see them at once without reading storage again.
        /// </summary>
        public void SetLocalData(string straccount, string strpass, string struserid, string serverid, string regionid, string accounttype)
        {
            Util.SetString(SettingType.set_accountname.ToString(), straccount);
            Util.SetString(SettingType.set_password.ToString(), strpass);
            Util.SetString(SettingType.set_userid.ToString(), struserid);
            Util.SetString(SettingType.set_accounttype.ToString(), accounttype);
            Util.SetString(SettingType.set_serverid.ToString(), serverid);
            Util.SetString(SettingType.set_regionid.ToString(), regionid);
            strAccountArray[0] = straccount;
            strAccountArray[1] = strpass;
            strAccountArray[2] = struserid;
            strAccountArray[5] = accounttype;
            strAccountArray[3] = serverid;
            strAccountArray[4] = regionid;
        }

        /// <summary>
        /// TryParse sets nvalue to 0 when parsing fails, so "12" gives 12 while "" or "abc" gives
        /// 0.
        /// </summary>
        public int GetServerID()
        {
            int nvalue = 0;
            int.TryParse(strAccountArray[3], out nvalue);
            return nvalue;
        }

        public int GetRegionID()
        {
            int nvalue = 0;
            int.TryParse(strAccountArray[4], out nvalue);
            return nvalue;
        }

        /// <summary>
        /// Writes the text as UTF-8 under strKey; the Lua callback gets no arguments and is invoked
        /// from the write's completion callback without checking whether the write succeeded.
        /// </summary>
        public void SetDataToDB(string strKey, string strInfo, LuaFunction func = null)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Updata, strKey, Encoding.UTF8.GetBytes(strInfo), delegate (DBCtrData data)
            {
                if(func != null)
                {
                    func.Call();
                }
            });
        }

        public void GetRecordAccount()
        {
            Util.CallGlobalMethod("getuseid", strAccountArray[0], strAccountArray[1], strAccountArray[2], strAccountArray[3], strAccountArray[4], strAccountArray[5]);
        }

        /// <summary>
        /// Only when an account name has been saved are all six slots reloaded; otherwise they keep
        /// their current values, which are empty after Awake.
        /// </summary>
        public void GetAccountID()
        {
            //先从本地获取
            if(Util.HasKey(SettingType.set_accountname.ToString()))
            {
                strAccountArray[0] = Util.GetString(SettingType.set_accountname.ToString(), string.Empty);
                strAccountArray[1] = Util.GetString(SettingType.set_password.ToString(), string.Empty);
                strAccountArray[2] = Util.GetString(SettingType.set_userid.ToString(), string.Empty);
                strAccountArray[5] = Util.GetString(SettingType.set_accounttype.ToString(), string.Empty);
                strAccountArray[3] = Util.GetString(SettingType.set_serverid.ToString(), string.Empty);
                strAccountArray[4] = Util.GetString(SettingType.set_regionid.ToString(), string.Empty);
                return;
            }
        }

        /// <summary>
        /// The saved value is expected to be "a,b". Only an exact two-part split shows the text in
        /// IpText, activates its parent and passes both parts to Lua. An empty value, or one such
        /// as "a,b,c" with three parts, sends "none","none" instead.
        /// </summary>
        public void GetServerIp(LuaFunction func = null)
        {
            string sip = Util.GetString(SettingType.set_serverip.ToString(), string.Empty);
            if(sip.Equals(string.Empty))
            {
                if(func != null)
                {
                    func.Call("none", "none");
                }
                return;
            }

            string[] parr = sip.Split(',');
            if(parr.Length == 2)
            {
                IpText.text = sip;
                IpText.transform.parent.gameObject.SetActive(true);
                Util.Log("获取serverip成功," + sip, true, false, "<color=#ffffff>");
                if(func != null)
                {
                    func.Call(parr[0], parr[1]);
                }
                return;
            }
            if(func != null)
            {
                func.Call("none", "none");
            }
        }

        /// <summary>
        /// Saved as given; GetServerIp later accepts it only when it splits on commas into exactly
        /// two parts.
        /// </summary>
        public void SetServerIp(string strIP)
        {
            Util.SetString(SettingType.set_serverip.ToString(), strIP);
        }

        /// <summary>
        /// Saved directly through PlayerPrefs under "contry", and clears the new-player flag, so
        /// this launch stops counting as a first one.
        /// </summary>
        public void SetContry(string str)
        {
            this.strContry = str;
            PlayerPrefs.SetString("contry", str);
            if(bNewPlayer)
            {
                bNew = false;
            }
        }

        /// <summary>
        /// Storage is read only while the cached value is empty; when nothing is saved, every call
        /// reads storage again and returns an empty string.
        /// </summary>
        public string GetContry()
        {
            if(strContry == string.Empty)
            {
                strContry = PlayerPrefs.GetString("contry");
            }
            return strContry;
        }

        /// <summary>
        /// The hash is stored before the SDK calls. Any exception from them is logged and
        /// swallowed, so the stored hash stays in place. The server value sent to the SDK is
        /// whatever SeverIP holds at this moment.
        /// </summary>
        public void SetHash(Hashtable hash)
        {
            this.UserHash = hash;
            if(AppConst.bUseVelroZoSDK)
            {
                try
                {
                    SDKMager.SetAccountid(Convert.ToString(UserHash["id"]));
                    SDKMager.SetServer(this.strSever);
                    SDKMager.SetUserName(Convert.ToString(UserHash["name"]));
                }
                catch(Exception ex)
                {
                    Logmager.AddDataToList("SDKError1", ex.ToString(), string.Empty);
                    Util.Log("Melvero sdk is erroe by set attribe");
                }
            }
        }

        public Hashtable GetHash()
        {
            return UserHash;
        }

        /// <summary>
        /// Replaces only keys that already exist; unknown keys are dropped and nothing happens
        /// before SetHash.
        /// </summary>
        public void UpdateUserdata(string strKey, object dataobj)
        {
            if(UserHash == null)
            {
                return;
            }
            if(UserHash.ContainsKey(strKey))
            {
                UserHash[strKey] = dataobj;
            }
        }

        /// <summary>
        /// 通过Key获取UserData数据
        /// </summary>
        /// <param name="strkey">Key值</param>
        /// <returns></returns>
        public object GetUserDataByKey(string strkey)
        {
            if(UserHash == null)
            {
                return null;
            }
            return UserHash[strkey];
        }

        /// <summary>
        /// 通过Key数组获取UserData数据
        /// </summary>
        /// <param name="strKey">Key值值</param>
        /// <returns></returns>
        public object GetUserDataByKeyArray(params object[] strKey)
        {
            if(UserHash == null || strKey.Length == 0)
            {
                return null;
            }
            int nLength = strKey.Length;
            object oValue = UserHash[(string)strKey[0]];
            if(oValue == null)
            {
                return null;
            }
            for(int i = 1; i < nLength; ++i)
            {
                oValue = ((Hashtable)oValue)[(string)strKey[i]];
            }
            return oValue;
        }

        /// <summary>
        /// Convert.ToInt32 of a missing (null) value gives 0.
        /// </summary>
        public int GetFlagId()
        {
            return Convert.ToInt32(UserHash["national_flag"]);
        }

        /// <summary>
        /// The id is cached after the first non-zero read, and ResetGame clears it. While the hash
        /// holds no id, Convert.ToInt64(null) gives 0 and the lookup is repeated on each call.
        /// </summary>
        public long GetMeID()
        {
            if(nUserID == 0)
            {
                nUserID = Convert.ToInt64(UserHash["id"]);
            }
            return nUserID;
        }

        public bool IsMe(long nID)
        {
            return (GetMeID() == nID);
        }

        public bool IsMe(string strName)
        {
            string strmename = Convert.ToString(UserHash["name"]);
            return strmename.Equals(strName);
        }

        /// <summary>
        /// Ids of 0 or less are rejected first. A player with no alliance resolves the lookup to
        /// null, which converts to 0, so without this check an id of 0 would count as a member.
        /// </summary>
        public bool IsAllianceMember(int nID)
        {
            if(nID <= 0)
            {
                return false;
            }
            return (nID == Convert.ToInt32(GetUserDataByKeyArray("alliance", "id")));
        }

        /// <summary>
        /// Unscaled milliseconds since startup, so pausing or slowing Time.timeScale does not
        /// affect it.
        /// </summary>
        public long GetCurTime()
        {
            return (long)(Time.unscaledTime * 1000);
        }

        /// <summary>
        /// Pairs the server timestamp with the local clock at the same moment so GetCurServerTime
        /// can extrapolate from it.
        /// </summary>
        public void SetSystemTime(long time1, long time2)
        {
            this.SystemTime = time1;
            this.GameTime = (long)(Time.unscaledTime * 1000);
        }

        public void GetStartTime(out long SeverTime, out long LocalTime)
        {
            SeverTime = this.SystemTime;
            LocalTime = this.GameTime;
        }

        /// <summary>
        /// Adds the local time elapsed since the sync to the server timestamp. For example,
        /// SystemTime 1000000 synced at local 5000 ms gives 1003000 at local 8000 ms. Before any
        /// sync both are 0 and the result is plain local time.
        /// </summary>
        public long GetCurServerTime()
        {
            long nowTime = (long)(Time.unscaledTime * 1000);
            long GameStartTime = nowTime - GameTime;
            return this.SystemTime + GameStartTime;
        }

        /// <summary>
        /// iTween calls this by name through the oncomplete parameter on this GameObject, so
        /// renaming it breaks the fade callback; the callback runs once and is then cleared.
        /// </summary>
        private void ProcessCoverAction()
        {
            if(ShowEventCall != null)
            {
                ShowEventCall();
            }
            ShowEventCall = null;
        }

        /// <summary>
        /// Completion handler of HideCoverImage, also called by name. After the callback it
        /// deactivates both cover halves, which ShowCoverImage re-enables only for the lower one.
        /// </summary>
        private void ProcessHideCoverAction()
        {
            if(HideEventCall != null)
            {
                HideEventCall();
            }
            HideEventCall = null;
            UpTrans.gameObject.SetActive(false);
            DownTrans.gameObject.SetActive(false);
        }



        /// <summary>
        /// The lower cover is activated and made transparent first, then faded to opaque over
        /// fWaitTime seconds. The callback is stored right after the tween starts and runs only
        /// when the cover is fully opaque.
        /// </summary>
        public void ShowCoverImage(System.Action call = null, float fWaitTime = 0.5f)
        {
            DownTrans.gameObject.SetActive(true);
            DownTrans.color = HideColor;
            iTween.FadeTo(DownTrans.gameObject, iTween.Hash("color", ShowColor, "time", fWaitTime, "oncomplete", "ProcessCoverAction", "oncompletetarget", base.gameObject));
            ShowEventCall = call;
        }

        /// <summary>
        /// Fades the lower cover to transparent without activating it; the halves are deactivated
        /// only when the fade completes.
        /// </summary>
        public void HideCoverImage(System.Action call = null, float fWaitTime = 0.2f)
        {
            iTween.FadeTo(DownTrans.gameObject, iTween.Hash("color", HideColor, "time", fWaitTime, "oncomplete", "ProcessHideCoverAction", "oncompletetarget", base.gameObject));
            HideEventCall = call;
        }

        /// <summary>
        /// Endless coroutine: each pass logs allocated, reserved, unused-reserved and Mono heap
        /// sizes in MB to the server log, then waits 30 seconds. It runs until the caller stops it
        /// or this object is destroyed.
        /// </summary>
        public IEnumerator GetMemoryInfo()
        {
            while(true)
            {
                float totalMemory = UnityEngine.Profiler.GetTotalAllocatedMemory() / m_KBSize;          //当mono或Unity引擎已捕获并用于分配目的的内存
                float totalReservedMemory = UnityEngine.Profiler.GetTotalReservedMemory() / m_KBSize;    //Unity引擎已预留的内存
                float totalUnusedReservedMemory = UnityEngine.Profiler.GetTotalUnusedReservedMemory() / m_KBSize;    //Unity引擎已预留的未使用的内存

                float monoHeapSize = UnityEngine.Profiler.GetMonoHeapSize() / m_KBSize;                     //当前mono堆大小
                float monoUsedSize = UnityEngine.Profiler.GetMonoUsedSize() / m_KBSize;                     //当前mono堆被使用的情况，小于等于mono堆大小

                strBuild.Length = 0;
                strBuild.Append("devlog:TotalAllocatedMemory：" + totalMemory);
                strBuild.Append("MB\nTotalReservedMemory：" + totalReservedMemory);
                strBuild.Append("MB\nTotalUnusedReservedMemory:" + totalUnusedReservedMemory);
                strBuild.Append("MB\nMonoHeapSize:" + monoHeapSize);
                strBuild.Append("MB\nMonoUsedSize:" + monoUsedSize);
                Util.LogServer(strBuild.ToString());
                yield return new WaitForSeconds(30);
            }
        }

        /// <summary>
        /// Thresholds are in MB of system memory: up to 1500 gives LEVEL_512M, 1501 to 2500 gives
        /// LEVEL_1024M and above 2500 gives LEVEL_2048M. A 2048 MB device therefore lands on
        /// LEVEL_1024M.
        /// </summary>
        protected void SetPhoneLevel()
        {
            if(SystemInfo.systemMemorySize <= 1500)
            {
                this.mPhoneLevel = Phone_Performance_Level.LEVEL_512M;
            }
            else if(SystemInfo.systemMemorySize > 1500 && SystemInfo.systemMemorySize <= 2500)
            {
                this.mPhoneLevel = Phone_Performance_Level.LEVEL_1024M;
            }
            else if(SystemInfo.systemMemorySize > 2500)
            {
                this.mPhoneLevel = Phone_Performance_Level.LEVEL_2048M;
            }
        }

        /// <summary>
        /// Accepts values from LEVEL_512M up to but not including LEVEL_MAX; anything else is
        /// silently ignored.
        /// </summary>
        public void SetPhoneLevel(int nLV)
        {
            if(nLV < (int)Phone_Performance_Level.LEVEL_512M || nLV >= (int)Phone_Performance_Level.LEVEL_MAX)
            {
                return;
            }

            this.mPhoneLevel = (Phone_Performance_Level)nLV;
        }

        public int GetPhoneLevel()
        {
            return (int)this.mPhoneLevel;
        }

        /// <summary>
        /// With optimisation off every level passes. With it on, the device passes only when its
        /// level's enum value is at least the requested one, which relies on the levels being
        /// declared in ascending order.
        /// </summary>
        public bool IsOptimize(Phone_Performance_Level level)
        {
            if(this.bOptimize)
            {
                return (int)(this.mPhoneLevel) >= (int)level;
            }
            return true;
        }

        public void SetOptimize(bool _bOptimize)
        {
            this.bOptimize = _bOptimize;
        }

        public void SetMarchRootAct(bool bAct)
        {
            this.TopLayerTrans.gameObject.SetActive(bAct);
            this.LineRoot.gameObject.SetActive(bAct);
        }

        /// <summary>
        /// Same timing log as SetGameStartLog, but filed under "BootParseUrl": it reports the time
        /// since the previous log, then resets the clock and advances the index. Entries at 2.0 s
        /// and 2.5 s give CostTime 0.5.
        /// </summary>
        public void SetGameParseUrlLog(int type)
        {
            Logmager.AddBootTime((nLogIndex) + " " + ((GameStartTimeNode)type).ToString() + " CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), "BootParseUrl");
            if(bLogTime)
            {
                Util.Log("TAG:GameStartLog " + (nLogIndex) + " " + ((GameStartTimeNode)type) + " CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), true, false, "<color=#00ff00>");
            }
            fLoadTime = Time.realtimeSinceStartup;
            ++nLogIndex;
        }

        /// <summary>
        /// Every SetGameStartLog overload logs the time since the previous boot log, then resets
        /// fLoadTime and increments nLogIndex, so consecutive entries measure consecutive steps.
        /// </summary>
        public void SetGameStartLog(GameStartTimeNode type)
        {
            Logmager.AddBootTime((nLogIndex) + " " + type.ToString() + " CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), "BootTime");
            if(bLogTime)
            {
                Util.Log("TAG:GameStartLog " + (nLogIndex) + " " + type + " CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), true, false, "<color=#00ff00>");
            }
            fLoadTime = Time.realtimeSinceStartup;
            ++nLogIndex;
        }

        /// <summary>
        /// Int overload for callers such as Lua; the number is cast to GameStartTimeNode without a
        /// range check.
        /// </summary>
        public void SetGameStartLog(int type)
        {
            Logmager.AddBootTime((nLogIndex) + " " + ((GameStartTimeNode)type).ToString() + " CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), "BootTime");
            if(bLogTime)
            {
                Util.Log("TAG:GameStartLog " + (nLogIndex) + " " + ((GameStartTimeNode)type) + " CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), true, false, "<color=#00ff00>");
            }
            fLoadTime = Time.realtimeSinceStartup;
            ++nLogIndex;
        }

        /// <summary>
        /// Adds a free-text name between the node and the cost.
        /// </summary>
        public void SetGameStartLog(int type, string name)
        {
            Logmager.AddBootTime((nLogIndex) + " " + ((GameStartTimeNode)type).ToString() + " " + name + " CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), "BootTime");
            if(bLogTime)
            {
                Util.Log("TAG:GameStartLog " + (nLogIndex) + " " + ((GameStartTimeNode)type) + " " + name + " CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), true, false, "<color=#00ff00>");
            }
            fLoadTime = Time.realtimeSinceStartup;
            ++nLogIndex;
        }

        public void SetGameStartLog(GameStartTimeNode type, string name)
        {
            Logmager.AddBootTime((nLogIndex) + " " + type.ToString() + " " + name + "  CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), "BootTime");
            if(bLogTime)
            {
                Util.Log("TAG:GameStartLog " + nLogIndex + " " + type + " " + name + "  CostTime:" + (Time.realtimeSinceStartup - fLoadTime).ToString(), true, false, "<color=#00ff00>");
            }
            fLoadTime = Time.realtimeSinceStartup;
            ++nLogIndex;
        }

        /// <summary>
        /// Unlike SetGameStartLog, CostTime here is the total time since startup, not the step
        /// time; an end reached at 12.3 s logs 12.3.
        /// </summary>
        public void SetGameLoadEndLog(GameStartTimeNode type)
        {
            Logmager.AddBootTime((nLogIndex) + " " + type.ToString() + "  CostTime:" + UnityEngine.Time.realtimeSinceStartup, "BootTime");
            if(bLogTime)
            {
                Util.Log("TAG:GameStartLog " + (nLogIndex) + " " + type + "  CostTime:" + UnityEngine.Time.realtimeSinceStartup, true, false, "<color=#00ff00>");
            }
            fLoadTime = Time.realtimeSinceStartup;
            ++nLogIndex;
        }

        public void SetGameLoadEndLog(int type)
        {
            Logmager.AddBootTime((nLogIndex) + " " + ((GameStartTimeNode)type).ToString() + "  CostTime:" + UnityEngine.Time.realtimeSinceStartup, "BootTime");
            if(bLogTime)
            {
                Util.Log("TAG:GameStartLog " + (nLogIndex) + " " + ((GameStartTimeNode)type) + "  CostTime:" + UnityEngine.Time.realtimeSinceStartup, true, false, "<color=#00ff00>");
            }
            fLoadTime = Time.realtimeSinceStartup;
            ++nLogIndex;
        }

        /// <summary>
        /// Sets Util.gamemager first so later code can reach this instance. Without the SDK the
        /// login button is hidden. This object and GUIRoot are kept across scene loads. The phone
        /// level is measured only when no saved level was restored. Frame and sleep settings
        /// follow, then PostInitialize starts the viewport and database steps.
        /// </summary>
        public void Init()
        {
            Util.gamemager = this;
            if(AppConst.bUseVelroZoSDK)
            {
                SDKMager.Init();
            }
            else
            {
                this.Login_Btn.gameObject.SetActive(false);
            }
            DontDestroyOnLoad(gameObject);  //防止销毁自己
            DontDestroyOnLoad(this.GUIRoot);  //防止销毁自己
            // Small textures are chosen for devices with 2048 MB of memory or less;
            // InitializeForEdit uses this to pick the city ground bundle.
            bUseSmallPic = UnityEngine.SystemInfo.systemMemorySize <= 2048;
            if(this.mPhoneLevel == Phone_Performance_Level.LEVEL_MAX)
            {
                SetPhoneLevel();
            }
            strmachineid = SystemInfo.deviceUniqueIdentifier;
            Application.targetFrameRate = 60;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Application.runInBackground = true;
            // vSync has to be off for the targetFrameRate of 60 set above to take effect.
            QualitySettings.vSyncCount = 0;
            MathScr.InitAnimaHash();
            this.SetGameStartLog(GameStartTimeNode.Game_Start);
            PostInitialize();
            // Boot progress is reported on a scale of 100; the DB and Lua steps below report 12,
            // 15, 30 and 81 to 83.
            UpdateMager.RefreshProcess(10, 100);
        }

        public void SetLoginBtnAct(bool bAct)
        {
            this.Login_Btn.gameObject.SetActive(bAct);
        }

        /// <summary>
        /// The click listener is added only on the first lookup, so OpenLogin is registered once
        /// however often the property is read.
        /// </summary>
        public Button Login_Btn
        {
            get
            {
                if(loginbtn == null)
                {
                    loginbtn = Util.Get<Button>(this.GUIRoot, "Canvas1/GuiCamera1/Cover/loading/loginbtn");
                    loginbtn.onClick.AddListener(OpenLogin);
                }
                return loginbtn;
            }
        }

        private void OpenLogin()
        {
            SDKMager.LoginToServer();
        }

        /// <summary>
        /// Maps a fixed set of names to SystemInfo values; "os_version" and any unknown name give
        /// an empty string.
        /// </summary>
        public string GetSystemInfo(string strName)
        {
            string strValue = string.Empty;
            switch(strName)
            {
                case "os_version":
                    {
                        break;
                    }
                case "device_name":
                    {
                        strValue = SystemInfo.operatingSystem;
                        break;
                    }
                case "device_id":
                    {
                        strValue = SystemInfo.deviceType.ToString();
                        break;
                    }
                case "open_udid":
                    {
                        strValue = SystemInfo.deviceUniqueIdentifier;
                        break;
                    }
            }
            return strValue;
        }

        /// <summary>
        /// The viewport is fitted before the database check so the cameras are framed before any
        /// loading UI appears.
        /// </summary>
        private void PostInitialize()
        {
            SetViewPort();
            CheckDB();
        }

        /// <summary>
        /// 想要将一个长宽为720 X 1280 图片适配到目标屏幕上。
        /// 并且在目标屏幕上不发生形变，需要将图片显示放大（1- 长或宽占屏幕宽高比 ）倍
        /// 字需要按比例的屏幕分之一* 720的值得到当前适配后的显示效果
        /// </summary>

        private float fScreenW;
        /// <summary>
        /// Ratio of the 1280-unit design height to the screen height; SetViewPort sets it and may
        /// later narrow fScreenW to the cropped width.
        /// </summary>
        private float fScreenH;

        public float fCurW
        {
            get
            {
                return fScreenW;
            }
        }

        public float fCurH
        {
            get
            {
                return fScreenH;
            }
        }

        private Camera guicamer;

        /// <summary>
        /// Camera under "Canvas", separate from UICam under "Canvas1"; SetViewPort crops it and
        /// SetGraphicEnable hands it to the canvas.
        /// </summary>
        public Camera SceneCamera
        {
            get
            {
                if(guicamer == null)
                {
                    guicamer = Util.Get<Camera>(GUIRoot, "Canvas/GuiCamera");
                }
                return guicamer;
            }
        }

        public bool CanScale()
        {
            return this.bCanScale;
        }

        public void SetCanScale(bool bValue)
        {
            this.bCanScale = bValue;
        }

        /// <summary>
        /// Scales a base size of 640 and clamps it to 256 to 1150: 1 gives 640, 2 gives 1280 then
        /// 1150, and 0.3 gives 192 then 256.
        /// </summary>
        public void SetCameraSize(float fValue = 1)
        {
            float fvalue = 640 * fValue;
            fvalue = (fvalue > 1150) ? 1150 : fvalue;
            fvalue = (fvalue < 256) ? 256 : fvalue;
            this.SceneCamera.orthographicSize = fvalue;
        }

        /// <summary>
        /// Fits a 9:16 design to the screen. Within 0.1 of 9/16 the full viewport is kept.
        /// Otherwise the width that height needs is computed, and a wider screen is cropped to a
        /// centred strip. For 1920x1080: needed width 607.5, x = 0.3418, w = 0.3164, fScreenW = 720
        /// / 607.5 ≈ 1.185. Both cameras get the same rect.
        /// </summary>
        private void SetViewPort()
        {
            int nScreenW = Screen.width;
            int nScreenH = Screen.height;
            this.fScreenW = 720f / nScreenW;
            this.fScreenH = 1280f / nScreenH;
            float fScreenSHeight = 0;
            float fTargetWRate = 9f / 16;
            float fCurRate = (float)nScreenW / nScreenH;
            // For example, 1080x1920 (exactly 0.5625) and 1080x2160 (0.5, off by 0.0625) both
            // return here with the viewport unchanged.
            if(Mathf.Abs(fTargetWRate - fCurRate) < 0.1f)
            {
                return;
            }
            float x = 0;
            float y = 0;
            float w = 1;
            float h = 1;
            Util.Log("Cur Screen nW " + nScreenW + "nH" + nScreenH, true, false, "<color=#ffffff>");
            if(nScreenH > 1280)
            {
                fScreenSHeight = 1280;
            }
            else
            {
                fScreenSHeight = nScreenH;
            }
            float fNeedW = nScreenH * fTargetWRate;
            Util.Log("Cur Screen W " + fNeedW.ToString("f3") + "H " + fScreenSHeight.ToString("f1"), true, false, "<color=#ffffff>");
            // Screens narrower than needed (taller than 9:16, such as 1080x2340) skip the crop and
            // keep x = 0, w = 1.
            if(fNeedW < nScreenW)
            {
                x = (nScreenW - fNeedW) * 0.5f / nScreenW;
                w = fNeedW / nScreenW;


                Util.Log("Camera Value X " + x.ToString("f4") + "WValue " + w.ToString("f4"), true, false, "<color=#ffffff>");
            }
            fScreenW = 720 / (w * nScreenW);
            this.SceneCamera.rect = new Rect(x, y, w, h);
            Camera uicamer = Util.Get<Camera>(GUIRoot, "Canvas1/GuiCamera1");
            uicamer.rect = new Rect(x, y, w, h);


        }

        /// <summary>
        /// Music and sound default to on. The phone level is restored only when a value was saved,
        /// so otherwise LEVEL_MAX remains for Init to replace. The language defaults to 3.
        /// </summary>
        private void LoadSetting()
        {
            bMusicON = Util.GetInt(SettingType.set_music.ToString(), 1) == 1;
            this.bSoundON = Util.GetInt(SettingType.set_sound.ToString(), 1) == 1;
            if(Util.HasKey(SettingType.set_phonelv.ToString()))
            {
                this.mPhoneLevel = (Phone_Performance_Level)Util.GetInt(SettingType.set_phonelv.ToString(), 1);
            }
            this.nLanguage = Util.GetInt(SettingType.set_Lang.ToString(), 3);
        }

        /// <summary>
        /// The language is taken from the argument and written to storage only; unlike SetLanguage,
        /// it leaves the nLanguage field unchanged.
        /// </summary>
        public void SaveSeting(int nlang)
        {
            Util.SetInt(SettingType.set_music.ToString(), this.bMusicON == true ? 1 : 0);
            Util.SetInt(SettingType.set_sound.ToString(), this.bSoundON == true ? 1 : 0);
            Util.SetInt(SettingType.set_phonelv.ToString(), (int)mPhoneLevel);
            Util.SetInt(SettingType.set_Lang.ToString(), nlang);
        }

        public void SetLanguage(int nValue)
        {
            nLanguage = nValue;
            Util.SetInt(SettingType.set_Lang.ToString(), nValue);
        }

        public string GetUserAccount()
        {
            return this.strAccountArray[0];
        }

        /// <summary>
        /// With DataFile.db present and the saved version equal to AppConst.strDBVersion, the file
        /// is opened asynchronously and Lua starts. An empty or different saved version, or a
        /// missing file, goes to SetNewDB instead, and that path does not call StartBaseLua here.
        /// </summary>
        private void CheckDB()
        {
            Logmager.AddDataToList("boot", "checkdb", "boot");
            SetGameStartLog(GameStartTimeNode.Game_CheckDB);
            CurState = GameState.Game_CheckDB;
            //判断是否存在数据库
            if(System.IO.File.Exists(Application.persistentDataPath + "/DataFile.db"))
            {
                Util.Log("存在DB!!!", true, false, "<color=#ffffff>");
                //初始化DB
                string dbversion = Util.GetString(SettingType.set_dbversion.ToString(), string.Empty);
                if(dbversion.Equals(string.Empty) || !dbversion.Equals(AppConst.strDBVersion))
                {
                    Util.Log("版本比较失败，删除DB，创建新DB", true, false, "<color=#ffffff>");
                    SetNewDB();
                }
                else
                {
                    SetGameStartLog(GameStartTimeNode.Game_CheckDBOK);
                    Util.Log("版本比较成功，开始初始化", true, false, "<color=#ffffff>");
                    dbmager.SetDBCtr(DBCtrlType.Type_Open, Application.persistentDataPath + "/DataFile.db",
                        null, delegate(DBCtrData dbdata)
                        {
                            // An open failure (null result or unsuccessful flag) shows a restart
                            // message, but progress 15 is reported either way.
                            if(dbdata == null || !dbdata.bSucces)
                            {
                                gamemager.LocalBox.OPenMsg("DB Order is error \nPlease restart game.", MsgType.None);
                                Logmager.AddDataToList("boot", "dbopenfail", "boot");
                                Util.Log("DB打开失败", true, false, "<color=#ffffff>");
                                Logmager.AddTalkingDataGAEvent("DBOpenFail");
                            }
                            else
                            {
                                Logmager.AddDataToList("boot", "dbopenok", "boot");                              
                            }
                            UpdateMager.RefreshProcess(15, 100);
                        });
                    // Called right after the open is requested, not in its callback, so Lua
                    // startup does not wait for the database open to finish.
                    StartBaseLua();
                }


            }
            else
            {
                UpdateMager.RefreshProcess(12, 100);
                //生成DB文件
                SetNewDB();
            }
        }

        /// <summary>
        /// First Lua step after the database check; StartCheckUpdate continues the boot from there.
        /// </summary>
        public void StartBaseLua()
        {
            LuaManager.InitLuaBundle();
        }

        /// <summary>
        /// 开始更新游戏
        /// </summary>
        public void StartCheckUpdate()
        {
            SetGameStartLog(GameStartTimeNode.Game_LoadBaseLua);
            musicMager.PlayBacksound("loading");
            LuaManager.InitStart();
            SetGameStartLog(GameStartTimeNode.Game_LoadLUADll);
            //判断是否开始更新游戏
            if(AppConst.UpdateMode)
            {
                Logmager.AddDataToList("boot", "startupdate", "boot");
                Util.Log("开始更新", true, false, "<color=#ffffff>");
                UpdateMager.GetLocalVersion();
            }
            else
            {

                Util.Log("开始加载游戏", true, false, "<color=#ffffff>");
                gamemager.OnInitialize();
            }
            imagemager.LoadDependImage("ui3", delegate()
            {

                SetGameStartLog(GameStartTimeNode.Game_LoadPic_UI3);
            });
        }

        /// <summary>
        /// Shows or hides the Trade object found under Canvas1/GuiCamera1.
        /// </summary>
        public void ShowTradeAnima(bool bShow)
        {
            TradeEffect.SetActive(bShow);
        }

        public void ShowBeAtkAnima(bool bShow)
        {
            BeAtk.SetActive(bShow);
        }

        //生成或更新DB文件
        private void SetNewDB()
        {
            string desDBPath = Application.persistentDataPath + "/DataFile.db";
            if(System.IO.File.Exists(desDBPath))
            {
                Util.Log("存在DB ! 删除DB", true, false, "<color=#ffffff>");
                try
                {
                    System.IO.File.Delete(desDBPath);
                    Util.Log("开始转移DB !", true, false, "<color=#ffffff>");
                    UpdateMager.RefreshProcess(30, 100);
                    StartCoroutine(dbmager.LoadFormWWWForAndroid());
                }
                catch(Exception e)
                {
                    Util.Log(e.Message, true, false, "<color=#ffffff>");
                }
            }
            else
            {
                Util.Log("开始转移DB !", true, false, "<color=#ffffff>");
                StartCoroutine(dbmager.LoadFormWWWForAndroid());
            }
        }

        /// <summary>
        /// 从更新返回初始化执行 
        /// 开始读取游戏数据 
        /// 测试模式时直接执行 
        /// </summary>
        public void OnInitialize()
        {
            UpdateMager.CloseGateWaySocket();
            Logmager.AddDataToList("boot", "startloadgame", "boot");
            CurState = GameState.Game_LoadLua;
            if(AppConst.LuaServerMode)
            {
                StartCoroutine(UpdateMager.GetLuaDataFormSeverByBuildModel());
            }
            else
            {
                UpdateMager.RefreshProcess(81, 100);
                InitEnd();
            }
        }

        /// <summary>
        /// Branches on the "event" entry; a missing "event" key makes hash["event"] null and
        /// ToString throws. For "trackEvent" every entry of the "params" Hashtable is copied into a
        /// string dictionary through ToString on its key and value.
        /// </summary>
        public void SetTGTS(Hashtable hash)
        {
            string strkey = hash["event"].ToString();
            if(strkey == "trackEnterScene")
            {
                string param1 = hash["param1"].ToString(); //场景名称，参数:场景名称
            }
            else if(strkey == "trackBeginPay")
            {
                string param1 = hash["param1"].ToString(); //获得订单ID,参数:订单ID
                string param2 = hash["param2"].ToString(); //获得物品,参数:物品名称
                double param3 = Convert.ToDouble(hash["param3"]); //费用,参数:货币单位
                int param4 = Convert.ToInt32(hash["param4"]);  //数目,参数:数量
            }
            else if(strkey == "trackCancelPay")
            {
                string param1 = hash["param1"].ToString(); //获得订单ID,参数:订单ID
                string param2 = hash["param2"].ToString(); //获得物品,参数:物品名称
                double param3 = Convert.ToDouble(hash["param3"]); //费用,参数:货币单位
                int param4 = Convert.ToInt32(hash["param4"]);  //数目,参数:数量
            }
            else if(strkey == "trackEndPayStore")
            {
                string param1 = hash["param1"].ToString(); //获得订单ID,参数:订单ID
                string param2 = hash["param2"].ToString(); //获得物品,参数:物品名称
                double param3 = Convert.ToDouble(hash["param3"]); //费用,参数:货币单位
                int param4 = Convert.ToInt32(hash["param4"]);  //数目,参数:数量
                string param5 = hash["param5"].ToString(); //渠道，如IOS STORE,CYDIA商店
                bool param6 = Convert.ToBoolean(hash["param6"]);     //货币类型,参数:虚拟币传true,真实货币传false
            }
            else if(strkey == "trackEndPay")
            {
                string param1 = hash["param1"].ToString(); //获得订单ID,参数:订单ID
                string param2 = hash["param2"].ToString(); //获得物品,参数:物品名称
                double param3 = Convert.ToDouble(hash["param3"]); //费用,参数:货币单位
                int param4 = Convert.ToInt32(hash["param4"]);  //数目,参数:数量
                string param5 = hash["param5"].ToString(); //渠道，如IOS STORE,CYDIA商店
                bool param6 = Convert.ToBoolean(hash["param6"]);     //货币类型,参数:虚拟币传true,真实货币传false
            }
            else if(strkey == "trackEvent")
            {
                string eventName = hash["eventName"].ToString();
                Dictionary<string, string> dichash = new Dictionary<string, string>();
                Hashtable paramhash = (Hashtable)hash["params"];
                IDictionaryEnumerator it = paramhash.GetEnumerator();
                while(it.MoveNext())
                {
                    dichash[it.Key.ToString()] = it.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Both branches run InitializeForEdit; bundle mode also reports progress 82 once it
        /// returns.
        /// </summary>
        public void InitEnd()
        {
            if(AppConst.LuaBundleMode)
            {
                InitializeForEdit();
                UpdateMager.RefreshProcess(82, 100);
            }
            else
            {
                InitializeForEdit();
            }
        }

        /// <summary>
        /// True once InitializeForEdit has run the game Lua; nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool bInitGame
        {
            get { return bInit; }
        }


        private bool bInit = false;
        /// <summary>
        /// Marks the connect state, runs the game Lua synchronously and sets bInit. It then
        /// requests the city ground bundle (small_cityground on devices with 2048 MB or less,
        /// otherwise cityground) and four shared image bundles. Their callbacks only log timing,
        /// and the method returns without waiting for them.
        /// </summary>
        public void InitializeForEdit()
        {
            SetGameStartLog(GameStartTimeNode.Game_LoadGameLua);
            Logmager.AddDataToList("boot", "startinitgame", "boot");
            UpdateMager.RefreshProcess(83, 100);
            CurState = GameState.Game_ConnectSever;
            Util.Log("Start Game!", true, false, "<color=#ffffff>");
            LuaManager.RunGameLua();

            SetGameStartLog(GameStartTimeNode.Game_RequireLua);
            bInit = true;
            if(this.bUseSmallPic)
            {
                imagemager.LoadImageAb("small_cityground", "test", delegate ()
                {
                    SetGameStartLog(GameStartTimeNode.Game_CityGround);
                });
            }
            else
            {
                imagemager.LoadImageAb("cityground", "test", delegate ()
                {
                    SetGameStartLog(GameStartTimeNode.Game_CityGround);
                });
            }
            imagemager.LoadDependImage("equip_material", delegate ()
            {
                SetGameStartLog(GameStartTimeNode.Game_UiPic_equip_material);
            });
            imagemager.LoadDependImage("uipic", delegate ()
            {
                SetGameStartLog(GameStartTimeNode.Game_UiPic_uipic);
            });
            imagemager.LoadDependImage("item", delegate ()
            {
                SetGameStartLog(GameStartTimeNode.Game_UiPic_item);
            });
            imagemager.LoadDependImage("mapback", delegate ()
            {
                SetGameStartLog(GameStartTimeNode.Game_UiPic_mapback);
            });
        }

        /// <summary>
        /// nState is set before the fade, so language refreshes and SetWorldActive treat the game
        /// as on the map at once. When the cover is opaque, UI images are cleared and the map UV
        /// data is requested; ExitCity runs right after that request without waiting for the data.
        /// The cover is not hidden here.
        /// </summary>
        public void CreateMap(string strName)
        {
            nState = 1;
            citymager.ExitAnima();
            ShowCoverImage(delegate
            {
                imagemager.ClearAllUiPic();
                fLoadmapStart = Time.realtimeSinceStartup;
                // This check runs only after the cover has faded in, so returning here leaves the
                // cover shown.
                if(mapManager == null)
                {
                    Util.LogError("MapManger is null!!!!");
                    return;
                }

                mapManager.GetMapData("WorldMap_UV", delegate (byte[] data)
                {
                    mapManager.SetOrignalUV(data);
                    mapManager.LoadLocalMap(null);
                });
                citymager.ExitCity();
            });
        }

        /// <summary>
        /// Switches back to city view: nState is set first, and the rebuild runs under the opaque
        /// cover. UI images are cleared only when a city already exists. The city is built with the
        /// "cityground" data and the arguments 8, 4, 512, 512, then the map is exited and the main
        /// panel is re-enabled through Lua.
        /// </summary>
        public void CreateCity()
        {
            nState = 0;
            mapManager.ExitAnima();
            ShowCoverImage(delegate
            {
                if(citymager.IsCreateCity)
                {
                    imagemager.ClearAllUiPic();
                }
                citymager.SetMapData("cityground", 8, 4, 512, 512);
                mapManager.ExitMap();
                Util.CallMethod("panel_main", "Enable");
                Util.CallMethod("panel_serverlist", "clearcurserver");
            });
        }

        /// <summary>
        /// Rebuilds whichever view nState says is showing: the city for 0, the map otherwise.
        /// </summary>
        public void RefreshByLanguageChange()
        {
            if(nState == 0)
            {
                citymager.RefreshBuild();
            }
            else
            {
                mapManager.RefreshBuildData();
            }
        }

        //名字是否包括特殊字符
        public bool CheckNameRegexp(string strInfo, string strMatch)
        {

            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(strMatch);
            System.Text.RegularExpressions.Match mat = reg.Match(strInfo);
            return mat.Success;
        }

        //用户名和Email
        public bool CheckUserName(string strInfo)
        {

            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"^\w{4,32}$");
            System.Text.RegularExpressions.Match mat = reg.Match(strInfo);
            if(!mat.Success)
            {
                reg = new System.Text.RegularExpressions.Regex(@"^[(\w)+(\.\w+)*]{4,30}@(\w)+((\.\w{2,3}){1,3})$");
                mat = reg.Match(strInfo);
                return mat.Success;
            }
            return true;
        }


        //密码
        public bool CheckPassword(string strInfo)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"^\w{4,32}$");
            System.Text.RegularExpressions.Match mat = reg.Match(strInfo);
            return mat.Success;
        }

        /// <summary>
        /// Clears cached memory, closes Lua if it exists, then unloads unused assets and forces a
        /// garbage collection.
        /// </summary>
        void OnDestroy()
        {
            Util.ClearMemory();
            if(LuaManager != null)
            {
                LuaManager.Close();
            }
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            Util.Log("~GameManager was destroyed", true, false, "<color=#ffffff>");
        }

        /// <summary>
        /// GameObject.Find returns only active objects, so a hidden or missing panel, or one
        /// without UIAttrBindParent, is silently skipped.
        /// </summary>
        public void UpdatePanel(string panelName)
        {
            GameObject panelObj = GameObject.Find(panelName);
            if(panelObj != null)
            {
                UIAttrBindParent bind = panelObj.GetComponent<UIAttrBindParent>();
                if(bind != null)
                {
                    bind.UpdateData();
                }
            }
        }

        /// <summary>
        /// Counts how many real focus changes OnApplicationFocus has handled.
        /// </summary>
        private int nFocus = 0;

        /// <summary>
        /// Escape (also the back button on Android) goes to QuitGame. A left click while CurState
        /// is GameState.City sends the click's UI-camera world position to the Lua click effect.
        /// </summary>
        void Update()
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                QuitGame();
            }
            if(Input.GetMouseButtonDown(0))
            {
                if(this.GetGameState() == (int)GameState.City && UICam != null)
                {
                    Util.CallGlobalMethod("ClickButtonEffect", UICam.ScreenToWorldPoint(Input.mousePosition));
                }
            }
        }

        public Vector3 GetMousePos()
        {
            return UICam.ScreenToWorldPoint(Input.mousePosition);
        }

        /// <summary>
        /// Acts only when focus really changes: frame rate 60 with focus and 1 without. In SDK mode
        /// the frame rate and the analytics session are touched only after the SDK has initialised,
        /// but bFocus and nFocus are updated regardless.
        /// </summary>
        public void OnApplicationFocus(bool hasFocus)
        {
            if(!AppConst.bUseVelroZoSDK)
            {
                if(bFocus != hasFocus)
                {
                    nFocus++;
                    bFocus = hasFocus;
                    if(bFocus)
                    {
                        Util.Log("Applicaton is focus", true, false, "<color=#ffffff>");
                        Application.targetFrameRate = 60;
                    }
                    else
                    {
                        Application.targetFrameRate = 1;
                        Util.Log("Applicaton is bPause", true, false, "<color=#ffffff>");
                    }

                }
            }
            else
            {
                if(bFocus != hasFocus)
                {
                    nFocus++;
                    bFocus = hasFocus;
                    if(SDKManager.bInitSdk)
                    {
                        if(bFocus)
                        {
                            Util.Log("Applicaton is focus", true, false, "<color=#ffffff>");
                            Application.targetFrameRate = 60;
                            TalkingDataGA.OnStart(KeyConst.strTalkingDataID[AppConst.nLoginType], KeyConst.strTalkingDataChanel[AppConst.nLoginType]);
                        }
                        else
                        {
                            Application.targetFrameRate = 1;
                            Util.Log("Applicaton is bPause", true, false, "<color=#ffffff>");
                            TalkingDataGA.OnEnd();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only in SDK mode is the analytics kill event sent; otherwise quitting does nothing here.
        /// </summary>
        public void OnApplicationQuit()
        {
            if(!AppConst.bUseVelroZoSDK)
            {
                return;
            }
            Util.Log("Applicaton bekill", true, false, "<color=#ffffff>");
            TalkingDataGA.OnKill();
        }

        public void QuitGameByLocal()
        {
            Application.Quit();
        }

        /// <summary>
        /// In SDK mode the analytics session is ended first. Login types numbered above
        /// BINDTYPE_YIJIE leave through SDKMager.ExitGame; the rest call Application.Quit directly.
        /// </summary>
        public void QuitGame()
        {
            if(AppConst.bUseVelroZoSDK)
            {
                TalkingDataGA.OnEnd();
            }
            if(AppConst.nLoginType > (int)SDK_Type.BINDTYPE_YIJIE)
            {
                SDKMager.ExitGame();
            }
            else
            {
                Application.Quit();
            }
        }
    }
}
