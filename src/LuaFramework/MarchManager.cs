/*
 * Tracks troop marches on the world map and draws them as animated lines, alongside the plain data
 * holders for buildings, their status effects, scene pictures and alliance land. A march table is
 * handed to SetHash, and RefreshMarchData turns each entry into a WarLineData keyed by its source
 * and destination tiles. Lines from the previous pass sit in a backup list so that a line with the
 * same endpoints is reused rather than rebuilt, and whatever is left unused is destroyed. Each
 * frame Update moves the active lines and rebuilds them all once the camera has travelled far
 * enough.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuaInterface;

namespace LuaFramework {
    /// <summary>
    /// Per-building state for one city or resource point on the world map, with the text and image
    /// parts that show its name, level, flag, HP and protection.
    /// </summary>
    public class BuildData
    {
        public Color NameColor;
        public string strNameText;
        public string strLVText;
        public string strFlag;
        public string strUnion;
        public string strAB;
        public string strPic;
        public GameObject BuildObj = null;
        public int nPos = 0;
        /// <summary>
        /// Bit mask of active city effects, one bit per effect slot 0 to 6; 0 means none.
        /// </summary>
        public int nCityStatus = 0;
        public int nX = 0;
        public int nY = 0;
        public int nXOfMap = 0;
        public int nYofMap = 0;
        public int nMapPos = 0;
        public Image BuildPic;
        public string strName;
        public long nID = 0;
        public int nLv = 0;
        public int nType = 0;        
        public int nIndex = 0;
        public long nCurHP = 0;
        public long nMaxHP = 0;
        public WorldBuildType BuildType;

        public Transform textparent = null;
        public Transform playerText = null;
        public TextMesh[] playerName = null;

        public TextMesh[] unionName = null;

        public TextMesh[] resName = null;

        public Transform resText = null;
        public TextMesh[] resLv = null;
        public TextMesh[] LvText = null;

        // 旗子
        public Image flag = null;
        public Image flagpole = null;
        // 资源点名称背景
        public Image resNameBg = null;
        // 叛乱
        public Image RebelBg = null;
        public RectTransform resrect = null;

        // 建筑名称背景
        public Image buildNameBg = null;

        // HP相关UI
        public Image HpBack = null;
        public Image HpBanner = null;

        // 建筑保护罩
        public Image ResStatus = null;
        public Image HeroCaptiveBg = null;
        public Image HeroCaptive = null;
        public Transform flagTrans = null;
        private Vector3 vtemp;
        public bool bCaptive = false;

        /// <summary>
        /// Sets the z of the building, either world or local by bWorld, and shows it only when
        /// fValue is above -300, so the default -500 hides it. The effects the map manager holds
        /// for nPos get the same z and the same active state, which keeps them together with their
        /// building.
        /// </summary>
        public void SetAct(MapManager mapmager, float fValue = -500, bool bWorld = false)
        {
            bool bact = fValue > -300;
            if(bWorld)
            {
                vtemp = BuildObj.transform.position;         
                vtemp.z = fValue;
                BuildObj.transform.position = vtemp;
            }
            else 
            {
                vtemp = BuildObj.transform.localPosition;
                vtemp.z = fValue;
                BuildObj.transform.localPosition = vtemp;
            }

            BuildObj.SetActive(bact);

            List<CityEffectData> Effectlist = mapmager.GetCityEffectList(nPos);
            if (Effectlist != null)
            {
                for(int i = 0; i < Effectlist.Count; i++)
                {
                    if (Effectlist[i].EffectObj != null)
                    {
                        ExternFunction.SetAct(Effectlist[i].EffectObj.transform, fValue);
                        Effectlist[i].EffectObj.SetActive(bact);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a status bit mask to this building's effect objects, which are held by the map
        /// manager per slot and position.
        /// </summary>
        public void SetCityStatus(int nstatus, GameObject[] objpre, Transform TransParent, MapManager mapmager)
        {
            List<CityEffectData> Effectlist = mapmager.GetCityEffectList(nPos);

            // 设置为0代表清除该城所有的保护效果
            if(nstatus == 0)
            {
                nCityStatus = 0;
                if (Effectlist != null)
                {
                    for (int i = 0; i < Effectlist.Count; i++)
                    {
                        if (Effectlist[i].EffectObj != null)
                        {
                            UnityEngine.GameObject.Destroy(Effectlist[i].EffectObj);
                        }
                        Effectlist[i].EffectObj = null;
                    }
                }
                return ;
            }

            nCityStatus = nstatus;
            // Bit i selects slot i. For example a status of 5 (binary 101) keeps or creates slots
            // 0 and 2 and destroys slots 1 and 3 to 6.
            for (int i = 0; i < 7; i++)
            {
                GameObject obj = mapmager.GetCityEffect(i, nPos);

                int nCheck = 1 << i;

                if ((nCityStatus & nCheck) == nCheck)
                {
                    if (obj == null)
                    {
                        // A slot is only created when objpre has a prefab for it, so objpre needs
                        // an entry for each slot that may be set.
                        if (objpre[i] != null)
                        {
                            obj = GameObject.Instantiate(objpre[i]);
                            obj.transform.SetParent(TransParent);

                            // New effects start at the building's world position, after parenting,
                            // so that the parent's transform does not move them away from it.
                            obj.transform.position = BuildObj.transform.position;
                            obj.transform.localScale = Vector3.one;
                            obj.SetActive(true);
                            obj.name = "CoverObj" + nPos;
                            mapmager.SetCityEffect(i, nPos, obj);
                        }
                    }
                    if (obj != null)
                    {
                        obj.SetActive(true);
                    }
                }
                else
                {
                    if (obj != null)
                    {
                        UnityEngine.GameObject.Destroy(obj);
                        obj = null;
                    }
                }
            }

        }
    }

    /// <summary>
    /// The effect objects attached to one map position.
    /// </summary>
    public class BuildEffectData
    {
        public int nPos = 0;
        public List<CityEffectData> EffectList = new List<CityEffectData>();

        /// <summary>
        /// Deactivates the effects without destroying them, so they can be shown again later.
        /// </summary>
        public void HideEffect()
        {
            for (int i = 0; i < EffectList.Count; i++)
            {
                if (EffectList[i].EffectObj != null)
                {
                    EffectList[i].EffectObj.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// One effect instance and the slot type it belongs to.
    /// </summary>
    public class CityEffectData
    {
        public int nType = 0;
        public UnityEngine.GameObject EffectObj = null;
    }

    public class SceneObjData
    {
        public int nX = 0;
        public int nY = 0;
        public int nArrayPos = 0;
        public string strPicName;
        public int nMapX = 0;
        public int nMapY = 0;
        public int nMapPos = 0;
        public UnityEngine.GameObject PicObj = null;
        public UnityEngine.UI.Image UiPic = null;
        public Vector3 vPos;
        public float fW = 0;
        public float fH = 0;

        /// <summary>
        /// Copies position, size and picture name only; PicObj and UiPic stay as they are, so an
        /// existing display object can be reused for new data.
        /// </summary>
        public void CopyData(SceneObjData data)
        {
            nArrayPos = data.nArrayPos;
            nX = data.nX;
            nY = data.nY;
            strPicName = data.strPicName;
            nMapX = data.nMapX;
            nMapY = data.nMapY;
            nMapPos = data.nMapPos;
            vPos = data.vPos;
            fW = data.fW;
            fH = data.fH;
        }
    }

    /// <summary>
    /// The land tiles of one alliance and the colour used to draw them.
    /// </summary>
    public class AllianceLand
    {
        public int nAllianceID = 0;
        public Color col;
        public List<int> IndexList = new List<int>();
    }

    public class LandNameData
    {
        public string strName = string.Empty;
        public TextMesh text = null;
        public Vector3 vPos = Vector3.zero;
    }
    /// <summary>
    /// Owns all war lines and the march objects on them, and keeps the camera's view rectangle in
    /// map units.
    /// </summary>
    public class MarchManager : Base
    {
        /// <summary>
        /// Lines built in the current pass; only these are updated each frame.
        /// </summary>
        private List<WarLineData> LineList = new List<WarLineData>();
        /// <summary>
        /// Lines from the previous pass that are waiting to be reused by a matching source and
        /// destination.
        /// </summary>
        private List<WarLineData> LineBackUpList = new List<WarLineData>();

        private Vector3[] CameraRect = null;
        private Hashtable MarchHash = null;
        private Hashtable Delayhash = null;
        private GameObject LinePre = null;
        private GameObject MarchPre = null;

        private Transform MapTrans = null;
        private Transform CameraTrans = null;
        private Vector3 vMapPos = Vector3.zero;
        private Vector3 vLastCamerPos = Vector3.zero;

        /// <summary>
        /// Map zoom factor; view rectangle sizes are divided by it.
        /// </summary>
        private float fMapScale = 2;

        /// <summary>
        /// Animator controllers cached by type after their first load.
        /// </summary>
        private Dictionary<AnimaType, RuntimeAnimatorController> AnimaCtrList = new Dictionary<AnimaType, RuntimeAnimatorController>();

        public bool bTest = false;
        /// <summary>
        /// When false, Update does nothing, and SetLineRootAct hides the lines.
        /// </summary>
        private bool bRefreshLine = true;

        private GameObject KnifePre = null;
        private GameObject SmokePre = null;

        /// <summary>
        /// Running counter used to give each new line object a unique name.
        /// </summary>
        private int nlinecount = 0;
        private int nrefreshcount = 0;
        /// <summary>
        /// Loads the effect prefabs, builds the starting view rectangle and finds the map, the
        /// march template and the GUI camera.
        /// </summary>
        void Awake()
        {
            KnifePre = Resources.Load("Knife") as UnityEngine.GameObject;
            SmokePre = Resources.Load("Smoke") as UnityEngine.GameObject;

            if (mapManager != null)
            {
                fMapScale = mapManager.GetMapScale();
            }
            // The corners are half of a 720 by 1280 view divided by the scale; at scale 2 they are
            // (-180, 320), (180, 320), (180, -320) and (-180, -320).
            CameraRect = new Vector3[4];
            CameraRect[0] = new Vector3(-360 / fMapScale, 640 / fMapScale, 0);
            CameraRect[1] = new Vector3(360 / fMapScale, 640 / fMapScale, 0);
            CameraRect[2] = new Vector3(360 / fMapScale, -640 / fMapScale, 0);
            CameraRect[3] = new Vector3(-360 / fMapScale, -640 / fMapScale, 0);

            if (gamemager != null)
            {
                gamemager.LineRoot.localScale = Vector3.one * fMapScale;
            }

            GameObject objui = GameObject.Find("GUIRoot/Canvas");
            MapTrans = Util.Get<Transform>(objui, "WorldMap/Map");
            // March objects are copied from this scene object rather than from a resource.
            MarchPre = Util.Get<Transform>(MapTrans, "Build/March").gameObject;

            CameraTrans = GameObject.FindGameObjectWithTag("GuiCamera").transform;
            // Both reference points start at the camera, so the first Update does not trigger a
            // rebuild or a line refresh.
            vMapPos = CameraTrans.position;
            vLastCamerPos = CameraTrans.position;
        }

        public WarManager GetWarMager()
        {
            return Warmager;
        }

        public MapManager GetMapManger()
        {
            return mapManager;
        }

        public ImageManger GetImageMager()
        {
            return imagemager;
        }

        public GameObject GetKnife()
        {
            return KnifePre;
        }
        public GameObject GetSmoke()
        {
            return SmokePre;
        }

        /// <summary>
        /// Loads a controller from the resource named after the enum value the first time it is
        /// asked for, then serves it from the cache; a failed load caches null, so it is not tried
        /// again.
        /// </summary>
        public RuntimeAnimatorController GetAnimaCtr(AnimaType ntype)
        {
            if (AnimaCtrList.ContainsKey(ntype))
            {
                return AnimaCtrList[ntype];
            }

            AnimaCtrList.Add(ntype, Resources.Load(ntype.ToString()) as RuntimeAnimatorController);
            return AnimaCtrList[ntype];
        }

        /// <summary>
        /// Returns the shared CameraRect array moved to the camera position and scaled by foffset.
        /// Every call overwrites the same array, so callers must read it before the next call. At
        /// scale 2 and offset 1.5 the half size is 270 by 480.
        /// </summary>
        public Vector3[] GetCameraRect(float foffset = 1)
        {
            if (CameraTrans != null)
            {
                RefreshCameraRect(foffset);
                for (int i = 0; i < 4; i++)
                {
                    // RefreshCameraRect has just reset the corners to be relative to the camera,
                    // so the position is added only once.
                    CameraRect[i].x = CameraRect[i].x + CameraTrans.position.x;
                    CameraRect[i].y = CameraRect[i].y + CameraTrans.position.y;
                }
            }
            return CameraRect;
        }

        public float GetMapScale()
        {
            return fMapScale;
        }

        /// <summary>
        /// Changes the zoom, scales the line root to match and rebuilds the view corners without
        /// offset or camera position.
        /// </summary>
        public void SetCamerRect(float fValue)
        {
            fMapScale = fValue;
            gamemager.LineRoot.localScale = Vector3.one * fMapScale;
            if(CameraRect == null)
            {
                CameraRect = new Vector3[4];
                for (int i = 0; i < 4; i++)
                {
                    CameraRect[i] = Vector3.zero;
                }
                
            }
            if (CameraRect != null)
            {
                CameraRect[0] = new Vector3(-360 / fMapScale, 640 / fMapScale, 0);
                CameraRect[1] = new Vector3(360 / fMapScale, 640 / fMapScale, 0);
                CameraRect[2] = new Vector3(360 / fMapScale, -640 / fMapScale, 0);
                CameraRect[3] = new Vector3(-360 / fMapScale, -640 / fMapScale, 0);
            }
        }

        /// <summary>
        /// Resets the corners around the origin for the current scale and offset; GetCameraRect
        /// then adds the camera position.
        /// </summary>
        private void RefreshCameraRect(float fOffset = 1)
        {
            if (CameraRect != null)
            {
                CameraRect[0].x = -360 / fMapScale* fOffset;
                CameraRect[0].y = 640 / fMapScale * fOffset;
                CameraRect[1].x = 360 / fMapScale * fOffset;
                CameraRect[1].y = 640 / fMapScale * fOffset; 
                CameraRect[2].x = 360 / fMapScale * fOffset;
                CameraRect[2].y = -640 / fMapScale * fOffset; 
                CameraRect[3].x = -360 / fMapScale * fOffset;
                CameraRect[3].y = -640 / fMapScale * fOffset;                
            }
        }

        public long GetCurServerTime()
        {
            return gamemager.GetCurServerTime();
        }

        public bool IsMe(long nID)
        {
            return gamemager.IsMe(nID);
        }

        public Hashtable GetMarchHash()
        {
            return MarchHash;
        }

        /// <summary>
        /// Replaces the march table and rebuilds all lines from it at once.
        /// </summary>
        public void SetHash(Hashtable hash)
        {
            MarchHash = hash;
            RefreshMarchData();
        }

        /// <summary>
        /// Finds a line in the current pass with these endpoints, so that marches on the same route
        /// share one line.
        /// </summary>
        private WarLineData GetWarLine(int nSx, int nSy,int nDx,int nDy)
        {
            for(int i = 0; i < LineList.Count;i++)
            {
                if(LineList[i].IsMe(nSx,nSy,nDx,nDy))
                {
                    return LineList[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Takes a backup line with the same endpoints that still has its line object, removing it
        /// so that it is not destroyed later. If there is none, it builds a new line from the
        /// WarLine resource under the line root. The caller must add the result to LineList.
        /// </summary>
        private WarLineData GetFreeWarLine(int nSx, int nSy, int nDx, int nDy)
        {
            WarLineData scr = null;
            for (int i = 0; i < LineBackUpList.Count; i++)
            {
                if (LineBackUpList[i].IsMe(nSx, nSy, nDx, nDy))
                {
                    scr = LineBackUpList[i];
                    if(scr != null && scr.LineScr != null)
                    {
                        // Removing while iterating is fine here because the method returns right
                        // away.
                        LineBackUpList.RemoveAt(i);
                        return scr;
                    }
                }
            }

            if (LinePre == null)
            {
                LinePre = Resources.Load("WarLine") as UnityEngine.GameObject;
            }

            GameObject obj = Instantiate(LinePre);
            obj.transform.SetParent(gamemager.LineRoot);
            obj.transform.localScale = Vector3.one;
            obj.name = nlinecount.ToString();
            nlinecount++;

            scr = new WarLineData();
            scr.LineScr = obj.GetComponent<LineAnima>();

            return scr;
        }


        /// <summary>
        /// Adds one march to the line for its route, creating and setting up that line if the route
        /// has none yet.
        /// </summary>
        public void AddMarch(WarMarchData data)
        {
            WarLineData scr = GetWarLine(data.nSrcX,data.nSrcY,data.nDestX,data.nDestY);
            if (scr != null)
            {
                scr.AddNewMarchiObj(data, marchmager.GetCurServerTime());
            }
            else//NEW ONE
            {
                scr = GetFreeWarLine(data.nSrcX, data.nSrcY, data.nDestX, data.nDestY);
                scr.nSrcX = data.nSrcX;
                scr.nSrcY = data.nSrcY;
                scr.nDestX = data.nDestX;
                scr.nDestY = data.nDestY;
                scr.vSrcPos = data.vSrcPos;
                scr.vDestPos = data.vDestPos;
                // The line colour type comes from the owner and alliance, see GetLineType.
                scr.LineScr.SetLineData(scr.vSrcPos, scr.vDestPos, CameraTrans, this, GetLineType(data.nOwnID,data.nAllianceID));
                scr.AddNewMarchiObj(data, marchmager.GetCurServerTime());

                LineList.Add(scr);
            }
        }

        /// <summary>
        /// Searches only the backup lines for a march with this bind id and returns the line that
        /// holds it through scr.
        /// </summary>
        private WarMarchData GetMarch(int nID,out WarLineData scr)
        {
            scr = null;
            WarMarchData data = null;
            for(int i = 0; i < LineBackUpList.Count; i++)
            {
                data = LineBackUpList[i].LineScr.GetMarchDataByBindid(nID);
                if (data != null)
                {
                    scr = LineBackUpList[i];
                    break;
                }
            }
            return data;
        }

        /// <summary>
        /// Destroys the line objects of both lists and empties them.
        /// </summary>
        public void ResetMarch()
        {

            for (int i = 0; i < LineBackUpList.Count; i++)
            {
                Util.Log("Clear Back List" + LineBackUpList.Count);
                LineBackUpList[i].LineScr.DestroyME();
                LineBackUpList[i].LineScr = null;
            }
            LineBackUpList.Clear();

            for (int i = 0; i < LineList.Count; i++)
            {
                LineList[i].LineScr.DestroyME();
                LineList[i].LineScr = null;
            }
            LineList.Clear();
        }

        /// <summary>
        /// Treats a route as visible only when it crosses the view rectangle, enlarged by 1.5, at
        /// exactly two points.
        /// </summary>
        private bool IsInView(Vector3 vSrc, Vector3 vDest)
        {
            Vector3[] vCross = null;
            int nCnt = MathScr.GetCrossPt(GetCameraRect(1.5f), vSrc, vDest, out vCross);
            switch (nCnt)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    // 两个交点来判断
                    return true;
            }
            return false;
        }

       private bool ProcessTwo(Vector3[] vCross, Vector3 vSrc, Vector3 vDest)
        {
            return true;
        }

        /// <summary>
        /// True when either endpoint lies inside the enlarged view rectangle.
        /// </summary>
        private bool ProcessOne(Vector3 vSrc, Vector3 vDest)
        {
            Vector3 vTemp = Vector3.zero;

            if(MathScr.IsInRect(GetCameraRect(1.5f), vSrc,1280))
            {
                return true;
            }
            if (MathScr.IsInRect(GetCameraRect(1.5f), vDest,1280))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when both endpoints lie inside the enlarged view rectangle.
        /// </summary>
        private bool ProcessZero(Vector3 vSrc, Vector3 vDest)
        {
            if ((MathScr.IsInRect(marchmager.GetCameraRect(1.5f), vSrc,1280))
                && (MathScr.IsInRect(marchmager.GetCameraRect(1.5f), vDest,1280)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds every line from MarchHash. Last pass's lines become backups, each live march is
        /// placed on a reused or new line, and the unused backups are destroyed at the end.
        /// </summary>
        public void RefreshMarchData()
        {
            if (MarchHash == null)
            {
                return;
            }
            // Older backups are destroyed first, so that only the lines from the pass just ending
            // can be reused.
            for (int i = 0; i < LineBackUpList.Count; i++)
            {
                Util.Log("Clear Back List" + LineBackUpList.Count);
                LineBackUpList[i].LineScr.DestroyME();
                LineBackUpList[i].LineScr = null;
            }
            LineBackUpList.Clear();

            for (int i = 0; i < LineList.Count; i++)
            {
                // Current lines are reset and kept as backups; GetFreeWarLine takes back the ones
                // whose routes appear again.
                LineList[i].LineScr.ResetFlag();
                LineBackUpList.Add(LineList[i]);
            }
            LineList.Clear();
            Util.Log("MarchList.count " + MarchHash.Count);
            Vector3[] vCross = null;

            foreach (DictionaryEntry kvp in MarchHash)
            {

                Hashtable data = (Hashtable)kvp.Value;
                int nSy = Convert.ToInt32(data["src_y"]);
                int nSx = Convert.ToInt32(data["src_x"]);
                int nDy = Convert.ToInt32(data["dst_y"]);
                int nDx = Convert.ToInt32(data["dst_x"]);
                // 世界数据放到屏幕空间
                Vector3 vSrc = MathScr.CacluateVectorByBuild(nSx, nSy, 144, 71.111115f, mapManager.GetOrignalPos());
                Vector3 vDest = MathScr.CacluateVectorByBuild(nDx, nDy, 144, 71.111115f, mapManager.GetOrignalPos());

                int nResult = MathScr.GetCrossPt(GetCameraRect(1.5f), vSrc, vDest, out vCross);

                // Routes that cross the enlarged view more than twice are left out.
                if(nResult > 2)
                {
                    continue;
                }

                long nBegin = Convert.ToInt64(data["prog_start"]);
                long nEnd = Convert.ToInt64(data["prog_end"]);
                int nBindID = Convert.ToInt32(data["march_id"]);
                long nCurTime = GetCurServerTime();
                // Marches that have already ended by server time are not drawn.
                if (nCurTime > nEnd)
                {
                    continue;
                }
                int nType = Convert.ToInt32(data["march_type"]);
                ushort occupy_type = Convert.ToUInt16(data["occupy_type"]);
                long nOwnId = Convert.ToInt64(data["owner"]);
                Util.Log("Scr" + nSx + "," + nSy+ "Dest" + nDx + "," + nDy + "type" + nType + "own" + nOwnId + "   " + nrefreshcount++, true, false, "<color=#ff0000>");
                WarLineData scr = null;

                switch (nType)
                {
                    // Resource marches that are returning drop out of the switch and still get a
                    // line.
                    case (int)CommandCmd.CMD_TROOP_BACK:
                        if (nType == (int)CommandCmd.CMD_TROOP_BACK && occupy_type == (ushort)MarchType.MARCH_RESOURCE)
                        {
                           break;
                        }

                        // For the player's own returning march with a known war record, the record
                        // takes the new timing, route and positions, is marked as no longer in
                        // battle, and gets no line in this pass.
                        if (gamemager.IsMe(nOwnId))
                        {
                            int nMarchBindID = Convert.ToInt32(data["march_bindid"]);
                            WarData warData = Warmager.GetWarData(nMarchBindID);
                            if (warData != null)
                            {
                                warData.CurData.StartTime = Convert.ToInt64(data["prog_start"]);
                                warData.CurData.EndTime = Convert.ToInt64(data["prog_end"]);
                                warData.CurData.nMarchType = nType;
                                warData.CurData.nDestX = nDx;
                                warData.CurData.nDestY = nDy;
                                warData.CurData.nSrcX = nSx;
                                warData.CurData.nSrcY = nSy;
                                warData.CurData.vSrcPos = MathScr.CacluateVectorByBuild(nSx, nSy, 144, 71.111115f, mapManager.GetOrignalPos());
                                warData.CurData.vDestPos = MathScr.CacluateVectorByBuild(nDx, nDy, 144, 71.111115f, mapManager.GetOrignalPos());
                                warData.bBattle = false;
                                continue;
                            }
                        }
                        break;
                }

                Util.Log(" march! " + nSx + "_" + nSy + " To " + nDx + "_" + nDy);

                scr = GetWarLine(nSx, nSy, nDx, nDy);

                if (scr != null)
                {
                    scr.CreateNewMarchObj(data, gamemager.GetCurServerTime(), gamemager.TopLayerTrans,MarchPre);
                }
                else
                {
                    scr = GetFreeWarLine(nSx, nSy, nDx, nDy);
                    // The alliance id is only read when a new line is built, so each such march
                    // entry must have an alliance table with an id.
                    int allianceid = Convert.ToInt32(((Hashtable)data["alliance"])["id"]);

                    scr.nSrcX = nSx;
                    scr.nSrcY = nSy;
                    scr.nDestX = nDx;
                    scr.nDestY = nDy;
                    scr.vSrcPos = vSrc;
                    scr.vDestPos = vDest;
                    scr.LineScr.SetLineData(scr.vSrcPos, scr.vDestPos, CameraTrans, this, GetLineType(nOwnId, allianceid));
                    scr.CreateNewMarchObj(data, gamemager.GetCurServerTime(), gamemager.TopLayerTrans, MarchPre);

                    LineList.Add(scr);
                }
            }
            // Backups not taken back by any march in this pass are destroyed.
            for (int i = 0; i < LineBackUpList.Count; i++)
            {
                LineBackUpList[i].LineScr.DestroyME();
                LineBackUpList[i].LineScr = null;            
            }
            LineBackUpList.Clear();

            // Lines left with no march after CheckMarch are destroyed; i is decreased so that the
            // next entry is not skipped after RemoveAt.
            for (int i = 0; i < LineList.Count; i++)
            {
                LineList[i].LineScr.CheckMarch();
                if (LineList[i].LineScr.CheckIsNull())
                {
                    LineList[i].LineScr.DestroyME();
                    LineList[i].LineScr = null;
                    LineList.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Owner takes precedence over alliance: the player's own lines are Mine, lines of alliance
        /// members are Own, and all others are Enemy.
        /// </summary>
        private int GetLineType(long nOwnID , int nAllianceID)
        {
            if(gamemager.IsMe(nOwnID) == true)
            {
                return (int)( LineType.LinType_Mine);
            }
            if (gamemager.IsAllianceMember(nAllianceID) == true)
            {
                return (int)(LineType.LinType_Own);
            }
            return (int)(LineType.LinType_Enemy); 
        }

        /// <summary>
        /// Turning lines off also stops the per-frame work in Update and hides every current line.
        /// </summary>
        public void SetLineRootAct(bool bValue)
        {
            bRefreshLine = bValue;
            gamemager.LineRoot.gameObject.SetActive(bValue);
            if(bValue == false)
            {
                for(int i = 0; i < LineList.Count;i++)
                {
                    LineList[i].LineScr.HideMe();
                }
            }
        }

        /// <summary>
        /// Restarts every line animation and records the camera position, so Update calls this
        /// again only after the camera moves.
        /// </summary>
        public void RefreshLine()
        {
            for (int i = 0; i < LineList.Count; i++)
            {
                LineList[i].LineScr.RepeatLineAnima();
            }
            vMapPos = CameraTrans.position;
        }

        /// <summary>
        /// Lets objects that are not components run coroutines on this one.
        /// </summary>
        public void CreateCoroutine(IEnumerator act)
        {
            StartCoroutine(act);
        }

        /// <summary>
        /// Hides the march object when its return animation ends.
        /// </summary>
        private void BackAnimaCompeteCallBack(FunParms fundata)
        {
            fundata.Marchdata.MarchObj.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            // Nothing is updated while lines are turned off.
            if (bRefreshLine == false)
            {
                return;
            }

            // With no lines left, the line prefab is released and unused assets are unloaded;
            // GetFreeWarLine loads it again when needed.
            if (LineList.Count == 0)
            {
                if (LinePre != null)
                {
                    LinePre = null;
                    Resources.UnloadUnusedAssets();
                }
                return;
            }

            for (int i = 0; i < LineList.Count; i++)
            {                
                // IsMoveEnd may shrink LineList, so the index is checked again before it is used.
                LineList[i].LineScr.IsMoveEnd();

                if (i >= LineList.Count)
                {
                    break;
                }
                if (LineList[i].LineScr.CheckIsNull())
                {
                    LineList[i].LineScr.DestroyME();
                    // i is decreased so that the entry moved into this index is still checked.
                    LineList.RemoveAt(i--);
                }
            }

            for (int i = 0; i < LineList.Count; i++)
            {
                if (LineList[i].LineScr.IsLineAct())
                {
                    LineList[i].LineScr.CaclutPos();
                }
            }

            // A camera move of more than 0.1 units restarts the line animations.
            if (Vector3.Distance(vMapPos, CameraTrans.position) > 0.1f)
            {
                RefreshLine();
            }

            // Moving more than half the 720 by 1280 view width or height since the last rebuild
            // reloads the visible marches; for example a move of 400 in x does it, and the new
            // position becomes the next reference.
            if ( (Mathf.Abs(vLastCamerPos.x - CameraTrans.position.x) > 360)
                || (Mathf.Abs(vLastCamerPos.y - CameraTrans.position.y) > 640)
                )
            {
                RefreshMarchData();
                vLastCamerPos = CameraTrans.position;
             }
        }
    }
}
