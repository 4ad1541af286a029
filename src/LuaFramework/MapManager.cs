/*
 * Runs the scrolling world map. A 3x3 window of mesh pieces follows the camera transform; each
 * piece is 720 by 1280 units and holds 36 staggered rows of five diamond cells. When the camera
 * crosses into a new piece, the piece that drops off one edge is moved to the opposite edge and
 * gets its UVs from per-piece tile records loaded from asset bundles. Server map objects become
 * pooled building objects with labels, flags and status icons, and scene decorations from a config
 * file are hidden wherever a building covers their cells. Drags, flings, taps and jumps are
 * animated in Update, and CheckViewPos reports the centre cell to Lua once the camera has moved
 * far enough, which also stops any building pass still working on the old area. The config bundle
 * must be loaded through GetMapData before LoadLocalMap, which builds the window on first entry
 * and reuses it on later entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using UnityEngine.UI;
using System;
using System.Text;
namespace LuaFramework
{
    public class MapManager:Base
    {
        /// <summary>
        /// Receives the bytes of a named config asset from GetMapData, or null when the loaded
        /// bundle has no asset of that name.
        /// </summary>
        public delegate void MapCallBack(byte[] data);
        /// <summary>
        /// Set when a touch ends. CheckViewPos reports a new centre cell only while this is true or
        /// a send is forced, and it clears the flag when it does.
        /// </summary>
        private bool bFingerUp = false;
        /// <summary>
        /// Becomes true once the nine pieces exist (LoadMapByFirst, RefreshMap). Until then the
        /// building refresh, the arrow update, the view check and ExitAnima all return at once.
        /// </summary>
        private bool bCreateMap = false;
        /// <summary>
        /// Current zoom of the world root. SetScale keeps the camera limits vLimitW and vLimitH in
        /// step with it.
        /// </summary>
        public  float fScale = 1f;
        /// <summary>
        /// Number of 720-wide pieces across the map. It is also the stride for piece indices, so a
        /// piece at column x and row y has nMapPos = y * nMaxMapX + x.
        /// </summary>
        public int nMaxMapX;
        public int nMaxMapY;
        /// <summary>
        /// Cell grid size, set to 512 by SetMapSize. Cell positions elsewhere are y * 512 + x, so
        /// cell (10, 20) is 10250.
        /// </summary>
        public int nMaxArrayX;
        public int nMaxArrayY;
        private bool bRecoveScale=false;
        /// <summary>
        /// Server table of map objects read by RefreshBuildData. Each value is a Hashtable, and
        /// only values with a listtype entry become buildings.
        /// </summary>
        private Hashtable WorldHash=null;
        /// <summary>
        /// Flag config keyed by the flag id as a string. Entry 2.0 of a flag's table gives the
        /// prefix of that flag's city picture in SetBuildData.
        /// </summary>
        private Hashtable FlagHash=null;
        /// <summary>
        /// Template piece that CreateMap clones nine times. Init gives its Plane child the diamond
        /// mesh through CreateTriangle before any clone is made, so every clone starts with that
        /// mesh.
        /// </summary>
        private Transform MapCode;
        /// <summary>
        /// The 3x3 window of pieces, row by row: index row * 3 + column. The camera's piece is at
        /// index 4 after each layout or shift.
        /// </summary>
        private MapData[] MapArray;
        /// <summary>
        /// Field-by-field snapshot of MapArray taken after every layout or shift, so
        /// FormatImageArray can read the old arrangement while it rewrites MapArray.
        /// </summary>
        private MapData[] MapArrayBackUp;
        /// <summary>
        /// The GUI camera transform. Its localPosition is the map view position that drags, flings
        /// and jumps move and that every cell conversion reads.
        /// </summary>
        private Transform MapTrans;
        /// <summary>
        /// Root of the world map content. Its parent is scaled for zoom and is shown on entry and
        /// hidden on exit.
        /// </summary>
        private Transform WorldTrans;
        /// <summary>
        /// Board that building labels are moved under. Labels therefore have to be shown, hidden
        /// and destroyed separately from their building objects.
        /// </summary>
        private Transform NameTextParent;

        private Dictionary<string, byte[]> MapList=new Dictionary<string, byte[]>();
        /// <summary>
        /// Decoration records from the WorldMapBuild config, grouped by piece index. It stays empty
        /// until LoadSceneBuildData has finished, and SetSceneObj starts that load when it finds
        /// the dictionary empty.
        /// </summary>
        private Dictionary<int, List<SceneObjData>> SceneDataList=new Dictionary<int,List<SceneObjData>>();
        /// <summary>
        /// Decorations now on screen, keyed by piece index and then by the decoration's cell
        /// position (y * 512 + x).
        /// </summary>
        private Dictionary<int, Dictionary<int, SceneObjData>> SceneObjList=new Dictionary<int,Dictionary<int,SceneObjData>>();
        /// <summary>
        /// Cell positions (y * 512 + x) read from BuildObstacle. A tap on one of these cells is
        /// ignored.
        /// </summary>
        private List<int> ObstacleList = new List<int>();

        /// <summary>
        /// Camera x limits computed by SetScale: x holds the largest allowed value and y the
        /// smallest. vLimitH holds the same pair for the camera's y.
        /// </summary>
        private Vector2 vLimitW;
        private Vector2 vLimitH;
        /// <summary>
        /// Piece column and row that held the camera at the last layout or shift. CheckMapPos
        /// shifts the window one step for each piece of difference.
        /// </summary>
        private int nCenterX;
        private int nCenterY;
        private Vector2 vOrignalSize;
        /// <summary>
        /// Top-left corner of the map in view coordinates, set by SetMapSize. Every
        /// cell-to-position and position-to-cell conversion is measured from it.
        /// </summary>
        public Vector3 vOrignalPos=Vector3.zero;
        /// <summary>
        /// Map size rounded up to whole pieces by SetMapSize.
        /// </summary>
        public Vector2 vMapSize=Vector3.zero;
        /// <summary>
        /// Scratch UVs for one diamond. SetCurUV fills it and SetMapUV copies all six into the mesh
        /// for each tile record.
        /// </summary>
        private Vector2[] vCurUV;
        /// <summary>
        /// Default UVs for the six vertices of each diamond. CreateTriangle uses them before any
        /// tile data has reached the mesh.
        /// </summary>
        private Vector2[] vUV={
                                    new Vector2(0.06494141f,0.9922f),
                                    new Vector2(0.06494141f,0.929f),
                                    new Vector2(0.00341796f,0.9609f),
                                    new Vector2(0.1269f,0.9609f),
                                    new Vector2(0.1929f,0.9922f),
                                    new Vector2(0.1929f,0.929f),
                                 };
        /// <summary>
        /// Type and tile index from the last SetCurUV call.
        /// </summary>
        private byte nUvType;
        private byte nUvIndex;

        /// <summary>
        /// Time of the last ambient sound. With fTimeDelay it decides when PlaySceneSound may play
        /// the next one.
        /// </summary>
        private float fSoundStart;
        private float fTimeDelay;
        /// <summary>
        /// Timed move toward vAutoDest, started by GoToPos and ExitAnima and run by Update. In
        /// Update it takes priority over a fling and over a zoom on its own.
        /// </summary>
        private bool bAutoMove;
        private Queue<int> SendMapPosList = new Queue<int>();
        /// <summary>
        /// When true, an auto move goes through SetMapPos, so the camera is clamped and the window
        /// shifts. ExitAnima sets it to false, and the camera position is then written directly.
        /// </summary>
        private bool bMoveChangeMap = true;
        /// <summary>
        /// Camera position at the start of an auto move. Update lerps from here to vAutoDest.
        /// </summary>
        private Vector3 vecAutoStart = Vector3.zero;
        /// <summary>
        /// Zoom at the start of an animated zoom. Update lerps from here to fNextScale.
        /// </summary>
        private float fStartScale = 1f;
        /// <summary>
        /// Scratch list of piece keys that SetSceneObj removes from SceneObjList after it has
        /// finished iterating over the dictionary.
        /// </summary>
        private ArrayList templist = new ArrayList();
        /// <summary>
        /// Decorations waiting for CreateNewSceneObjCall, queued when the picture pool had nothing
        /// free. Each entry keeps the piece dictionary it belongs to.
        /// </summary>
        private List<NewSceneObjData> NewSceneObjList = new List<NewSceneObjData>();
        /// <summary>
        /// Factor in the first SetLerpMove: speed = distance / (time * fTimeValue).
        /// </summary>
        private float fTimeValue = 2f;
        /// <summary>
        /// Alliance land per piece. The outer key is piece y * nMaxArrayX + piece x, and the inner
        /// key is the alliance id, which maps to the diamond indices and the colour to paint.
        /// </summary>
        private Dictionary<int, Dictionary<int, AllianceLand>> LandDataList = new Dictionary<int, Dictionary<int, AllianceLand>>();
        /// <summary>
        /// Pool of land name labels. nLandNameIndex counts how many of them the current pass uses,
        /// and RefreshBuildData resets it to 0.
        /// </summary>
        private List<LandNameData> LandNameList = new List<LandNameData>();
        /// <summary>
        /// Target camera position of an auto move.
        /// </summary>
        private Vector3 vAutoDest = Vector3.zero;

        private NoviceGuideCtr GuideCtrScr;
        /// <summary>
        /// Finds the guide component on first use, so it works even when read before Init.
        /// </summary>
        public NoviceGuideCtr GuideScr
        {
            get
            {
                if (GuideCtrScr == null)
                    GuideCtrScr = gamemager.GuideRoot.GetComponent<NoviceGuideCtr>();
                return GuideCtrScr;
            }
        }

        /// <summary>
        /// Tile records per piece index, each a list of 180 two-byte entries (5 columns by 36 rows)
        /// in mesh order. They are filled from WorldMap bundles and read by SetSigleMapData.
        /// </summary>
        private Dictionary<int, List<byte[]>> MapRecordList=new Dictionary<int,List<byte[]>>();
        /// <summary>
        /// Stores a cell to jump to once the loading cover is hidden. Type 1 only jumps, and the
        /// cell is cleared after use.
        /// </summary>
        public void SetLinkPos(int nx,int ny)
        {
            nPosType = 1;
            nLinkPosX = nx;
            nLinkPosY = ny;
        }
        /// <summary>
        /// Same as SetLinkPos but type 2: after the jump the novice guide is also started through
        /// Lua.
        /// </summary>
        public void settransferpos(int nx,int ny)
        {
            nPosType = 2;
            nLinkPosX = nx;
            nLinkPosY = ny;
        }
        /// <summary>
        /// Pool of building objects. Entries 0 to nFreeBuildIndex - 1 are used in the current pass
        /// and the rest are hidden.
        /// </summary>
        private List<BuildData> BuildBackUpList = new List<BuildData>();
        private GameObject SceneObjPre;
        private GameObject BuildPre;
        private GameObject LandNamePre;
        /// <summary>
        /// Templates for city status visuals, passed to each city's SetCityStatus. Init fills
        /// indexes 0 to 2 of the seven slots.
        /// </summary>
        private GameObject[] CityStatusPre;
        private Transform CityStatusParent;
        private GameObject MoveCityPre;
        /// <summary>
        /// Returns the live effect list of a position, so changes to it affect the stored entry.
        /// Returns null when the position has no effects.
        /// </summary>
        public List<CityEffectData> GetCityEffectList(int nPos)
        {
            for (int i = 0; i < CityEffectList.Count; i++)
            {
                if (CityEffectList[i].nPos == nPos)
                {
                    return CityEffectList[i].EffectList;
                }
            }
            return null;
        }
        /// <summary>
        /// Destroys every effect whose position is not in PosList and drops that entry. The i--
        /// after RemoveAt keeps the next entry from being skipped. A null list leaves everything in
        /// place.
        /// </summary>
        public void CheckAllCityEffect(List<int> PosList)
        {
            if (PosList == null)
                return;
            for (int i = 0; i < CityEffectList.Count; i++)
            {
                if (PosList.Contains(CityEffectList[i].nPos))
                    continue;
                for (int n = 0; n < CityEffectList[i].EffectList.Count; n++)
                {
                    Destroy(CityEffectList[i].EffectList[n].EffectObj);
                }
                CityEffectList[i].EffectList.Clear();
                CityEffectList.RemoveAt(i--);
            }
        }
        /// <summary>
        /// Destroys all effects of one position and removes its entry. Returns false when the
        /// position had none. Only the first matching entry is handled.
        /// </summary>
        public bool ClearCityEffect(int nPos)
        {
            for (int i = 0; i < CityEffectList.Count; i++)
            {
                if (CityEffectList[i].nPos == nPos)
                {
                    for (int n = 0; n < CityEffectList[i].EffectList.Count; n++)
                    {
                        Destroy(CityEffectList[i].EffectList[n].EffectObj);
                    }
                    CityEffectList[i].EffectList.Clear();
                    CityEffectList.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first effect object of the given type at the position, or null when there is
        /// none.
        /// </summary>
        public GameObject GetCityEffect(int nType, int nPos)
        {
            for (int i = 0; i < CityEffectList.Count; i++)
            {
                if (CityEffectList[i].nPos == nPos)
                {
                    for (int n = 0; n < CityEffectList[i].EffectList.Count; n++)
                    {
                        if (CityEffectList[i].EffectList[n].nType == nType)
                        {
                            return CityEffectList[i].EffectList[n].EffectObj;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Handles three cases. If the position already has an effect of this type, the old object
        /// is destroyed and replaced. If the position exists but lacks the type, a new typed entry
        /// is appended. If the position is new, a new position entry is created holding Obj.
        /// </summary>
        public void SetCityEffect(int nType, int nPos, GameObject Obj)
        {
            for (int i = 0; i < CityEffectList.Count; i++)
            {
                if (CityEffectList[i].nPos == nPos)
                {
                    for (int n = 0; n < CityEffectList[i].EffectList.Count; n++)
                    {
                        if (CityEffectList[i].EffectList[n].nType == nType)
                        {
                            GameObject CurObj = CityEffectList[i].EffectList[n].EffectObj;
                            if (CurObj != null)
                            {
                                Destroy(CurObj);
                            }
                            // Clearing the local only drops this method's copy. The list entry
                            // itself is replaced on the next line.
                            CurObj = null;
                            CityEffectList[i].EffectList[n].EffectObj = Obj;
                            return;
                        }
                    }
                    CityEffectData Effectdata = new CityEffectData();
                    Effectdata.nType = nType;
                    Effectdata.EffectObj = Obj;
                    CityEffectList[i].EffectList.Add(Effectdata);
                    return;
                }
            }
            BuildEffectData data = new BuildEffectData();
            data.nPos = nPos;
            CityEffectData Cdata = new CityEffectData();
            Cdata.nType = nType;
            Cdata.EffectObj = Obj;
            data.EffectList.Add(Cdata);
            CityEffectList.Add(data);
        }
        /// <summary>
        /// Converts the camera position into a cell, using a cell size of 144 by 71.111115 measured
        /// from vOrignalPos. Before Init has found the camera, it returns (0, 0).
        /// </summary>
        public Vector2 GetCurWorldPos()
        {
            int nCurX = 0;
            int nCurY = 0;
            if (MapTrans != null)
            {
                MathScr.CacluateBuildPos(MapTrans.localPosition, vOrignalPos, 144f, 71.111115f, out nCurX, out nCurY);
            }
            Vector2 vPt = new Vector2(nCurX, nCurY);
            return vPt;
        }
        /// <summary>
        /// Off-screen arrow pointing back to the player's city. It is set up in Init and refreshed
        /// by CheckArow.
        /// </summary>
        private ArowData ArowObj= null;
        /// <summary>
        /// Run every 0.03 s through InvokeRepeating from LoadLocalMap. It does nothing before the
        /// map and the arrow exist.
        /// </summary>
        private void CheckArow()
        {
            if (!bCreateMap||ArowObj==null)
                return;
            RefershArow();
        }
        /// <summary>
        /// Shows the arrow only when the camera is more than fdefault (360) units from the player's
        /// city, and otherwise hides it. The arrow's angle is measured from the left direction, and
        /// its length puts the tip on a band 280 units wide on each side, capped at 426.
        /// </summary>
        public void RefershArow(float fdefault = 360f)
        {
            float fdis = Vector3.Distance(MapTrans.position, vMeWorldPos);
            if (fdis > fdefault)
            {
                ArowObj.ArowTrans.gameObject.SetActive(true);
                Vector3 vDir = vMeWorldPos - MapTrans.position;
                Vector3 vdefault = Vector3.left;
                // The dot product with the left vector is the cosine of the angle to the city.
                // With 3.14 standing for pi, a city straight left gives 0 degrees and one straight
                // right gives about 180.
                float fdot = Vector3.Dot(vDir.normalized, vdefault);
                float fvalue = Mathf.Acos(fdot);
                fvalue = fvalue / 3.14f * 180f;
                // Acos gives no sign, so a city above the camera negates the angle. For example, a
                // city straight up gives dot 0 and about 90, which becomes about -90.
                if (vMeWorldPos.y > MapTrans.position.y)
                {
                    fvalue = -fvalue;
                }
                // Dividing by the cosine keeps the horizontal reach at 280. A city straight left
                // gives 280, one at 60 degrees gives 560 and is capped to 426, and one straight up
                // gives infinity and is also capped.
                float fLen = Mathf.Abs(280f / fdot);
                fLen = fLen > 426f ? 426f : fLen;
                ArowObj.ArowTrans.localPosition = Vector3.zero + vDir.normalized * fLen;
                vDir = Vector3.zero;
                vDir.z = fvalue;
                ArowObj.ArowTrans.localEulerAngles = vDir;
                // Distance is shown in whole cell widths of 144 units: 1000 units reads 6 KM.
                ArowObj.DistText.text = (int)(fdis / 144f) + " KM";
                // An angle within 90 degrees of left means the city lies on the left half. In that
                // case the picture and the text get an extra 180-degree turn, and on the right
                // half they keep no extra turn.
                if (fvalue < -90f || fvalue > 90f)
                {
                    ArowObj.PicTrans.localEulerAngles = Vector3.zero;
                    ArowObj.Objtrans.localEulerAngles = Vector3.zero;
                }
                else
                {
                    ArowObj.PicTrans.localEulerAngles = new Vector3(0f, 0f, -180f);
                    ArowObj.Objtrans.localEulerAngles = new Vector3(0f, 0f, -180f);
                }
            }
            else
            {
                ArowObj.ArowTrans.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Click handler of the arrow button, added in Init. It scrolls back to the player's city
        /// and flashes the marker there.
        /// </summary>
        public void GoHome()
        {
            GoToPos(nMePosX, nMePosY);
        }
        /// <summary>
        /// References to the arrow's root, its distance text, the text holder and the picture, all
        /// found in Init.
        /// </summary>
        private class ArowData
        {
            public Transform ArowTrans;
            public Text DistText;
            public Transform Objtrans;
            public Transform PicTrans;
        }

        /// <summary>
        /// Base seconds between ambient sounds and the number of sound ids. SetSoundValue replaces
        /// both.
        /// </summary>
        private int nSoundTime = 5;
        private int nSoundCount = 9;
        private int nBackMusic = 1;
        public void SetSoundValue(int nCount,int nTime)
        {
            nSoundCount = nCount;
            nSoundTime = nTime;
        }
        /// <summary>
        /// Called every 5 s, but it plays only once the random wait has passed. The next wait is
        /// nSoundTime times 1 to 4, so the default 5 gives 5 to 20 s. The id is drawn from 0 to
        /// nSoundCount - 1 with 0 turned into 1, so with 9 the ids are 1 to 8 and 1 comes up twice
        /// as often.
        /// </summary>
        private void PlaySceneSound()
        {
            if (Time.time - fSoundStart > fTimeDelay)
            {
                fSoundStart = Time.time;
                fTimeDelay = nSoundTime*UnityEngine.Random.Range(1f,4f);
                int nBgmSound = UnityEngine.Random.Range(0,nSoundCount);
                nBgmSound = nBgmSound == 0 ? 1 : nBgmSound;
                Util.CallMethod("audio", "playworldscenesound",nBgmSound);
            }
        }
        
        /// <summary>
        /// Colour per land square for the land overlay, keyed by the first vertex index of a
        /// six-vertex square in VecList.
        /// </summary>
        private Dictionary<int, UnityEngine.Color> VerColList = new Dictionary<int, Color>();
        /// <summary>
        /// Six UVs per land square for the line mesh, keyed like VerColList.
        /// </summary>
        private Dictionary<int, Vector2[]> LineUVList = new Dictionary<int, Vector2[]>();
        /// <summary>
        /// Vertices of the 16 by 9 grid of land squares, built once by CreateLandTriangle1.
        /// </summary>
        private List<Vector3> VecList = new List<Vector3>();
        /// <summary>
        /// Decoded config assets by name, filled by GetMapData. LoadLocalMap reads WorldMap_Size
        /// from it, and LoadMapObstacle reads BuildObstacle and BuildSize.
        /// </summary>
        private Dictionary<string, byte[]> localmapdata = new Dictionary<string, byte[]>();
        int ntempcolor = 1;
        /// <summary>
        /// Runs its body once, because it returns as soon as MapTrans is set. It looks up every
        /// scene object this class uses, builds the template diamond mesh before any piece is
        /// cloned, sizes the two 3x3 arrays, and starts filling the building pool over the next 60
        /// frames.
        /// </summary>
        private void Init()
        {
            if (MapTrans != null)
                return;
            LandNamePre = Util.Get<Transform>(gamemager.GUIRoot, "Canvas/WorldMap/Map/LandName/name").gameObject;
            GuideCtrScr = gamemager.GuideRoot.GetComponent<NoviceGuideCtr>();
            ArowObj = new ArowData();
            ArowObj.ArowTrans = Util.Get<Transform>(gamemager.GUIRoot, "Canvas1/GuiCamera1/Arow");
            ArowObj.DistText = Util.Get<Text>(ArowObj.ArowTrans, "Image/obj/Text");
            ArowObj.Objtrans = Util.Get<Transform>(ArowObj.ArowTrans, "Image/obj");
            ArowObj.PicTrans = Util.Get<Transform>(ArowObj.ArowTrans, "Image/Image");
            Button btn = Util.Get<Button>(ArowObj.ArowTrans, "Image");
            // The arrow button scrolls back to the player's city.
            btn.onClick.AddListener(GoHome);
            strCurName = string.Empty;
            vCurUV = new Vector2[6];
            for (int i = 0; i < 6; i++)
            {
                vCurUV[i] = Vector2.zero;
            }
            Transform parent = Util.Get<Transform>(gamemager.GUIRoot, "Canvas/WorldMap");
            BuildPre = Util.Get<Transform>(parent,"Map/Build/Build0").gameObject;
            CityStatusPre = new GameObject[7];
            CityStatusPre[0] = Util.Get<Transform>(parent, "Map/SafetyCover/fire").gameObject;
            CityStatusPre[2] = Util.Get<Transform>(parent, "Map/SafetyCover/CoverObj").gameObject;
            CityStatusPre[1] = Util.Get<Transform>(parent, "Map/SafetyCover/Smoke").gameObject;
            CityStatusParent = Util.Get<Transform>(parent, "Map/SafetyCover");
            selobj = Util.Get<Image>(parent, "Map/Build/selpicobj/selpic");
            WorldTrans = Util.Get<Transform>(parent,"Map");
            SceneObjPre = Util.Get<Transform>(WorldTrans,"SceneObj/SceneObj").gameObject;
            MapTrans = Util.Get<Transform>(gamemager.GUIRoot, "Canvas/GuiCamera");
            NameTextParent = Util.Get<Transform>(WorldTrans,"board");
            MapCode = Util.Get<Transform>(parent, "Map/MapTrans/Code");
            // Must run before CreateMap clones the template, because the clones copy this mesh.
            CreateTriangle(Util.Get<Transform>(MapCode, "Plane"));
            vOrignalPos = Vector3.zero;
            MapArray = new MapData[9];
            MapArrayBackUp = new MapData[9];
            for (int i = 0; i < 9; i++)
            {
                MapArray[i] = new MapData();
                MapArrayBackUp[i] = new MapData();
            }
            // The coroutine puts one building object into the pool per frame. BuildPre and
            // NameTextParent are found above, so they exist by then.
            StartCoroutine(CreateBuildCacheByMapCreate());
        }
        public float GetMapScale()
        {
            return fScale;
        }
        /// <summary>
        /// Lets touch input say whether the finger is up. CheckViewPos reports a new cell only
        /// while this is true or when it is forced.
        /// </summary>
        public void SetFingerStatus(bool bValue)
        {
            bFingerUp = bValue;
        }
        public Hashtable GetWorldHash()
        {
            return WorldHash;
        }
        public Hashtable GetFlagHash()
        {
            return FlagHash;
        }
        public void SetMusicCount(int nCount)
        {
            nBackMusic = nCount;
            nBackMusic = 1;
        }
        public int GetBackMusic()
        {
            int nBgmMusic = UnityEngine.Random.Range(0, nBackMusic);
            nBgmMusic = nBgmMusic == 0 ? 1 : nBgmMusic;
            return 1;
        }
        /// <summary>
        /// Player's city cell. -1 means unknown, and CreateMap and RefreshMap then leave the camera
        /// at the origin.
        /// </summary>
        private int nMePosX=-1;
        private int nMePosY=-1;
        /// <summary>
        /// Centre cell last reported to Lua through SendMapMove. It is also passed to
        /// Cachemager.CheckData and used by ShowOtherCityEffect.
        /// </summary>
        private int nMoveX = -1;
        private int nMoveY = -1;
        /// <summary>
        /// Player's city as a single position from MathScr.CoverArrayPosToPos. ClickBuildToCallUI
        /// compares a clicked building with it.
        /// </summary>
        private int nMePos = -1;
        /// <summary>
        /// Pending jump cell set by SetLinkPos or settransferpos. -1 means no jump.
        /// </summary>
        private int nLinkPosX = -1;
        private int nLinkPosY = -1;
        /// <summary>
        /// Stores the player's city cell and recomputes its view position, so the arrow and GoHome
        /// use the new place.
        /// </summary>
        public void SetMePos(int nX,int nY)
        {
            nMePosX = nX;
            nMePosY = nY;
            GetMeWorldPos();
        }
        /// <summary>
        /// Plays the 5-second relocation effect at the player's city. It is skipped in
        /// small-picture mode, and the prefab is loaded from Resources on first use.
        /// </summary>
        public void ShowCityEffect()
        {
            if (gamemager.bUseSmallPic)
                return;
            if (MoveCityPre == null)
            {
                MoveCityPre = Resources.Load("Move_City") as GameObject;
            }
            GameObject obj = GameObject.Instantiate(MoveCityPre);
            obj.transform.SetParent(BuildPre.transform.parent);
            obj.transform.position = vMeWorldPos;
            Destroy(obj, 5f);
        }
        private bool bShowLand = false;
        /// <summary>
        /// Shows land names only while land display is on. Labels are created lazily from
        /// LandNamePre. Entries past nLandNameIndex belong to an earlier pass, so they are hidden
        /// rather than destroyed.
        /// </summary>
        public void showlandnameAct(bool bAct)
        {
            if (bShowLand)
            {
                LandNamePre.transform.parent.gameObject.SetActive(bAct);
                if (bAct)
                {
                    for (int i = 0; i < nLandNameIndex&&i<LandNameList.Count; i++)
                    {
                        if (LandNameList[i].text == null)
                        {
                            GameObject obj = GameObject.Instantiate(LandNamePre);
                            obj.transform.SetParent(LandNamePre.transform.parent);
                            LandNameList[i].text = obj.GetComponent<TextMesh>();
                        }
                        LandNameList[i].text.text = LandNameList[i].strName;
                        LandNameList[i].text.transform.localPosition = LandNameList[i].vPos;
                        LandNameList[i].text.gameObject.SetActive(true);
                    }
                    // Pooled labels beyond this pass's count stay alive but are turned off, so a
                    // later pass can reuse them.
                    for (int i = nLandNameIndex; i < LandNameList.Count; i++)
                    {
                        if (LandNameList[i].text != null)
                        {
                            LandNameList[i].text.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                LandNamePre.transform.parent.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Plays the relocation effect at another cell.
        /// </summary>
        public void ShowOtherCityEffect(int nPosX,int nPosY)
        {

            if (gamemager.bUseSmallPic)
                return;
            // The effect is skipped only when the cell is both more than 3 columns and more than 4
            // rows away from the last reported centre.
            if (Mathf.Abs(nMoveX - nPosX) > 3 &&Mathf.Abs(nMoveY-nPosY)>4)
                return;
            if (MoveCityPre == null)
            {
                MoveCityPre = Resources.Load("Move_City") as GameObject;
            }
            GameObject obj = GameObject.Instantiate(MoveCityPre);
            obj.transform.SetParent(BuildPre.transform.parent);
            // The cell is converted to a view position with the same 144 by 71.111115 cell size
            // used everywhere in this class.
            obj.transform.position = MathScr.CacluateVectorByBuild(nPosX, nPosY, 144f, 71.111115f, vOrignalPos);
            Destroy(obj, 5f);
        }
        private Image selobj;
        private Vector3 vMeWorldPos;
        /// <summary>
        /// Kind of pending jump: 0 none, 1 plain link, 2 transfer with guide. It is reset to 0
        /// after the loading cover is hidden.
        /// </summary>
        private byte nPosType = 0;
        /// <summary>
        /// Recomputes and caches the player's city view position from nMePosX and nMePosY.
        /// </summary>
        public Vector3 GetMeWorldPos()
        {
            vMeWorldPos = MathScr.CacluateVectorByBuild(nMePosX, nMePosY, 144f, 71.111115f, vOrignalPos);
            return vMeWorldPos;
        }
        public Vector3 GetOrignalPos()
        {
            return vOrignalPos;
        }
        public void SetHash(Hashtable hash)
        {
            WorldHash = hash;
        }
        public void SetFlagHash(Hashtable hash)
        {
            FlagHash = hash;
        }
        /// <summary>
        /// Serves a named config asset from localmapdata when it is cached. Otherwise it loads the
        /// whole config bundle, decodes and caches every asset in it, and then answers. Init runs
        /// first so the scene references exist. A null callback is allowed.
        /// </summary>
        public void GetMapData(string strName, MapCallBack call)
        {
            Init();
            if (localmapdata.ContainsKey(strName))
            {
                if (call != null)
                {
                    call(localmapdata[strName]);
                }
                return;
            }
            if (dbmager == null)
                return;
            dbmager.SetDBCtr(DBCtrlType.Type_Get, "config", null, null, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    return;
                }
                TextAsset[] map = ab.LoadAllAssets<TextAsset>();
                if (map == null)
                {
                    if (call != null)
                    {
                        call(null);
                    }
                    return;
                }
                for (int i = 0; i < map.Length; i++)
                {
                    byte[] bDataByte = map[i].bytes;
                    // Every asset except WorldMap_UV is stored as Base64 text and decoded here.
                    // WorldMap_UV is kept as raw bytes.
                    if (map[i].name != "WorldMap_UV")
                    {
                        string strResults = System.Text.Encoding.UTF8.GetString(map[i].bytes);
                        bDataByte = System.Convert.FromBase64String(strResults);
                    }
                    // A second load replaces the cached bytes of an asset instead of adding a
                    // duplicate key.
                    if (localmapdata.ContainsKey(map[i].name))
                    {
                        localmapdata[map[i].name] = bDataByte;
                    }
                    else
                    {
                        localmapdata.Add(map[i].name, bDataByte);
                    }
                }
                // The callback gets null when the bundle holds no asset of the requested name.
                if (localmapdata.ContainsKey(strName))
                {
                    if (call != null)
                    {
                        call(localmapdata[strName]);
                    }
                }
                else
                {
                    if (call != null)
                    {
                        call(null);
                    }
                }
            }, true);
        }
        public void SetCurMapName(string strName)
        {
            strCurName = strName;
        }
        /// <summary>
        /// Drops all land colours and line UVs before the Lua side sets a new land layout.
        /// </summary>
        public void ClearVerColList()
        {
            VerColList.Clear();
            LineUVList.Clear();
        }
        /// <summary>
        /// UVs for the six vertices of a land square that has a colour (OwnLand) or has none
        /// (EmptyLand). CreateLandBackTriangle needs both to be set first.
        /// </summary>
        Vector2[] OwnLand;
        Vector2[] EmptyLand;
        public void SetOwnLandUV(Vector2 uv1,Vector2 uv2,Vector2 uv3,Vector2 uv4,Vector2 uv5,Vector2 uv6)
        {
            OwnLand = new Vector2[6];
            OwnLand[0] = uv1;
            OwnLand[1] = uv2;
            OwnLand[2] = uv3;
            OwnLand[3] = uv4;
            OwnLand[4] = uv5;
            OwnLand[5] = uv6;
        }
        public void SetEmptyLandUV(Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4, Vector2 uv5, Vector2 uv6)
        {
            EmptyLand = new Vector2[6];
            EmptyLand[0] = uv1;
            EmptyLand[1] = uv2;
            EmptyLand[2] = uv3;
            EmptyLand[3] = uv4;
            EmptyLand[4] = uv5;
            EmptyLand[5] = uv6;

        }
        private int nLandNameIndex = 0;
        /// <summary>
        /// Stores a square's colour with alpha fixed at 0.5, whatever a holds. A repeated index
        /// overwrites the earlier colour.
        /// </summary>
        public void SetVerColAlone(int nIndex,float r,float g,float b,float a)
        {
            Color col = new Color(r, g, b, 0.5f);
            if (VerColList.ContainsKey(nIndex))
            {
                VerColList[nIndex] = col;
            }
            else
            {
                VerColList.Add(nIndex, col);
            }
        }
        /// <summary>
        /// Stores a colour (alpha fixed at 0.5) and six line UVs for the square whose first vertex
        /// is nIndex. A repeated index replaces both.
        /// </summary>
        public void SetVerCol(int nIndex, float r, float g, float b, float a, Vector2 UV1, Vector2 UV2, Vector2 UV3, Vector2 UV4, Vector2 UV5, Vector2 UV6)
        {
            Color col = new Color(r,g,b,0.5f);
            if (VerColList.ContainsKey(nIndex))
            {
                VerColList[nIndex] = col;
            }
            else
            {
                VerColList.Add(nIndex, col);
            }
            Vector2[] UVArray=new Vector2[6];
            UVArray[0]=UV1;
            UVArray[1]=UV2;
            UVArray[2]=UV3;
            UVArray[3]=UV4;
            UVArray[4]=UV5;
            UVArray[5]=UV6;
            if (LineUVList.ContainsKey(nIndex))
            {
                LineUVList[nIndex] = UVArray;
            }
            else
            {
                LineUVList.Add(nIndex, UVArray);
            }
        }
        /// <summary>
        /// The order matters: CreateLandTriangle1 builds VecList on first use, and
        /// CreateLandBackTriangle reads it.
        /// </summary>
        public void SetMeshVerColor(MeshFilter MeshTrans,MeshFilter LineTrans,MeshFilter BackTrans)
        {
            CreateLandTriangle1(MeshTrans);
            CreateLandBackTriangle(BackTrans);
        }
        /// <summary>
        /// Builds the line mesh from LineUVList. It needs VecList, which only exists after
        /// CreateLandTriangle1 has run, and each key must be the first of six vertices in it.
        /// </summary>
        public void CreateLandLineTriangle(MeshFilter MeshTrans)
        {
            if (MeshTrans == null)
                return;
            Vector3[] BaseVecList = new Vector3[LineUVList.Count * 6];
            int[] BaseVecIndexList = new int[LineUVList.Count * 6];
            Vector2[]BaseVecUVList = new Vector2[LineUVList.Count * 6];
            int n = 0;
            foreach (KeyValuePair<int, Vector2[]> Items in LineUVList)
            {
                int nInnerIndex = 0;
                int nMinIndex = Items.Key;
                // Each key is the first vertex of its square, so the six vertices copied are key
                // to key + 5. For example, key 126 copies vertices 126 to 131.
                for (int i = nMinIndex; i < nMinIndex + 6; i++)
                {
                    BaseVecList[n] = VecList[i];
                    BaseVecIndexList[n] = n;
                    BaseVecUVList[n++] = Items.Value[nInnerIndex++];
                }
            }
            MeshTrans.mesh.Clear();
            MeshTrans.mesh.vertices = BaseVecList;
            MeshTrans.mesh.triangles = BaseVecIndexList;
            MeshTrans.mesh.uv = BaseVecUVList;
        }
        /// <summary>
        /// Builds the coloured overlay from VerColList. The land grid is 16 rows by 9 columns of
        /// 80-unit squares, each made of two triangles, for 864 vertices in all. The grid is built
        /// once and then reused.
        /// </summary>
        public void CreateLandTriangle1(MeshFilter MeshTrans)
        {
            if (MeshTrans == null)
                return;
            float fX = 80;
            Vector3[] OrignalPoint = new Vector3[6];
            for (int i = 0; i < 6; i++)
            {
                OrignalPoint[i] = Vector3.zero;
            }
            // The six corners make two triangles of one 80 by 80 square. With fX 80, they are
            // (-360, 640), (-280, 560), (-360, 560), then (-360, 640), (-280, 640), (-280, 560).
            OrignalPoint[0].x=-360f;
            OrignalPoint[0].z = 640f;
            OrignalPoint[1].x = OrignalPoint[0].x + fX;
            OrignalPoint[1].z = OrignalPoint[0].z - fX;
            OrignalPoint[2].z = OrignalPoint[1].z;
            OrignalPoint[2].x = OrignalPoint[0].x;
            OrignalPoint[3] = OrignalPoint[0];
            OrignalPoint[4].z = OrignalPoint[0].z;
            OrignalPoint[4].x = OrignalPoint[1].x;
            OrignalPoint[5] = OrignalPoint[1];
            // Row j moves down by 80 * j in z and column k moves right by 80 * k in x, so square
            // (row 2, column 3) starts at vertex (2 * 9 + 3) * 6 = 126.
            if (VecList.Count == 0)
            {
                for (int j = 0; j < 16; j++)
                {
                    float fOrignalXValue = fX * j;
                    for (int k = 0; k < 9; k++)
                    {
                        float fOrignalYValue = fX * k;
                        for (int i = 0; i < 6; i++)
                        {
                            Vector3 vCurPos = OrignalPoint[i];
                            vCurPos.z -= fOrignalXValue;
                            vCurPos.x += fOrignalYValue;
                            VecList.Add(vCurPos);
                        }
                    }
                }
            }
            // Only squares with a colour get geometry. The mesh therefore holds six vertices per
            // entry, and every index points at its own vertex.
            Vector3[] BaseVecList = new Vector3[VerColList.Count*6];
            int[] BaseVecIndexList = new int[VerColList.Count*6];
            Color[] BaseColList = new Color[VerColList.Count*6];
            int n = 0;
            foreach (KeyValuePair<int, Color> Items in VerColList)
            {
                int nMinIndex = Items.Key;
                for (int i = nMinIndex; i < nMinIndex + 6; i++)
                {
                    BaseVecList[n] = VecList[i];
                    BaseVecIndexList[n] = n;
                    BaseColList[n++] = Items.Value;
                }
            }
            MeshTrans.mesh.Clear();
            MeshTrans.mesh.vertices = BaseVecList;
            MeshTrans.mesh.triangles = BaseVecIndexList;
            MeshTrans.mesh.colors = BaseColList;
        }
        /// <summary>
        /// Builds the full land background: each of the 144 squares gets the OwnLand UVs when it
        /// has a colour in VerColList and the EmptyLand UVs when it does not. It needs VecList and
        /// both UV sets to be filled first.
        /// </summary>
        public void CreateLandBackTriangle(MeshFilter MeshTrans)
        {
            if (MeshTrans == null)
                return;
            Vector3[] BaseVecList = new Vector3[VecList.Count * 6];
            int[] BaseVecIndexList = new int[VecList.Count * 6];
            Vector2[] BaseUVList = new Vector2[VecList.Count * 6];
            // Squares are visited by their first vertex index (0, 6, 12, ...), which is also the
            // key format of VerColList.
            for(int i=0;i<VecList.Count;i+=6)
            {
                if (VerColList.ContainsKey(i))
                {
                    for (int n = 0; n < 6; n++)
                    {
                        BaseVecList[i + n] = VecList[i + n];
                        BaseVecIndexList[i + n] = i + n;
                        BaseUVList[i + n] = OwnLand[n];
                    }
                }
                else
                {
                    for (int n = 0; n < 6; n++)
                    {
                        BaseVecList[i + n] = VecList[i + n];
                        BaseVecIndexList[i + n] = i + n;
                        BaseUVList[i + n] = EmptyLand[n];
                    }
                }
            }
            MeshTrans.mesh.Clear();
            MeshTrans.mesh.vertices = BaseVecList;
            MeshTrans.mesh.triangles = BaseVecIndexList;
            MeshTrans.mesh.uv = BaseUVList;
        }
        /// <summary>
        /// Builds a black diamond mesh with zero UVs on the given transform, adding a MeshFilter
        /// when there is none. Each pass of j lays two staggered rows of five diamonds 71.1 units
        /// apart, giving 18 × 10 = 180 diamonds and 1080 vertices.
        /// </summary>
        public void CreateLandTriangle(Transform MeshTrans)
        {
            if (MeshTrans == null)
                return;
            MeshFilter mf = MeshTrans.GetComponent<MeshFilter>();
            if (mf == null)
            {
                mf = MeshTrans.gameObject.AddComponent<MeshFilter>();
            }

            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> triangleIndices = new List<int>();
            float fX = 72f;
            float fW = 144f;
            float fH = 35.5555572f;
            int nIndex = 0;
            Vector3[] OrignalPoint = new Vector3[6];
            for (int i = 0; i < 6; i++)
            {
                OrignalPoint[i] = Vector3.zero;
            }
            // The corners are top, bottom and left, then top, right and bottom of one diamond 144
            // wide and 71.1 tall, centred at x -216.
            OrignalPoint[0].x = -360f + fW;
            OrignalPoint[0].z = 640f;
            OrignalPoint[1].x = OrignalPoint[0].x;
            OrignalPoint[1].z = OrignalPoint[0].z - fH * 2;
            OrignalPoint[2].z = OrignalPoint[0].z - fH;
            OrignalPoint[2].x = OrignalPoint[0].x-fX;
            OrignalPoint[3] = OrignalPoint[0];
            OrignalPoint[4].z = OrignalPoint[2].z;
            OrignalPoint[4].x = OrignalPoint[0].x + fX;
            OrignalPoint[5] = OrignalPoint[1];
            for (int j = 0; j < 18; j++)
            {
                float fCurX = 0;
                float fCurY = -j*fH*2;
                // The first row of each pair is shifted 72 to the left. The second row is shifted
                // 72 right of it and 35.56 lower, so its diamonds fill the gaps.
                fCurX = -fX;
                for (int n = 0; n < 5; n++)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Vector3  vPointPos=Vector3.zero;
                        vPointPos.x = OrignalPoint[i].x + fCurX+n*fW;
                        vPointPos.z = OrignalPoint[i].z + fCurY;
                        vertices.Add(vPointPos);
                        triangleIndices.Add(nIndex++);
                        uvs.Add(Vector2.zero);
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        Vector3 vPointPos = Vector3.zero;
                        vPointPos.x = OrignalPoint[i].x + fCurX + n * fW+fX;
                        vPointPos.z = OrignalPoint[i].z + fCurY-fH;
                        vertices.Add(vPointPos);
                        triangleIndices.Add(nIndex++);
                        uvs.Add(Vector2.zero);
                    }
                }
            }
            Vector3[] vertex = new Vector3[vertices.Count];
            Color[] ColorList = new Color[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                vertex[i] = vertices[i];
                ColorList[i] = Color.black;
            }
            int[] triangle = new int[triangleIndices.Count];

            for (int i = 0; i < triangleIndices.Count; i++)
            {
                triangle[i] = triangleIndices[i];
            }

            Vector2[] uv = new Vector2[uvs.Count];
            for (int i = 0; i < uvs.Count; i++)
            {
                uv[i] = uvs[i];
            }
            mf.mesh.vertices = vertex;
            mf.mesh.triangles = triangle;
            mf.mesh.uv = uv;
            mf.mesh.colors = ColorList;
        }
        Color[] BaseColor;
        /// <summary>
        /// Builds the template diamond mesh of one piece: 36 rows of 5 diamonds, 1080 vertices, 6
        /// per diamond, and no shared vertices. Diamond k covers vertices 6k to 6k + 5 and sits at
        /// row k / 5 and column k % 5. SetMapUV, CacluateLand and ShowLandMesh all rely on this
        /// order.
        /// </summary>
        public void CreateTriangle(Transform MeshTrans)
        {
            if (MeshTrans == null)
                return;
            MeshFilter mf = MeshTrans.GetComponent<MeshFilter>();
            if (mf == null)
            {
                mf = MeshTrans.gameObject.AddComponent<MeshFilter>();
            }

            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> triangleIndices = new List<int>();
            float fX = 72f;
            float fW=144f;
            float fH=35.5555572f;
            int nIndex = 0;
            Vector3[] OrignalPoint = new Vector3[6];
            for (int i = 0; i < 6; i++)
            {
                OrignalPoint[i] = Vector3.zero;
            }
            // The diamond is 144 wide (720 / 5) and 71.1 tall (two rows of 1280 / 36). Its corners
            // are top (-216, 640), bottom (-216, 568.9), left (-288, 604.4) and right (-144,
            // 604.4), in the piece's x/z plane.
            OrignalPoint[0].x = -360f + fW;
            OrignalPoint[0].z = 640f;
            OrignalPoint[1].x = OrignalPoint[0].x;
            OrignalPoint[1].z = OrignalPoint[0].z - fH*2;
            OrignalPoint[2].z = OrignalPoint[0].z-fH;
            OrignalPoint[2].x = OrignalPoint[0].x-fX;
            OrignalPoint[3] = OrignalPoint[0];
            OrignalPoint[4].z = OrignalPoint[2].z;
            OrignalPoint[4].x = OrignalPoint[0].x + fX;
            OrignalPoint[5] = OrignalPoint[1];
            // Rows step down by 35.56, half a diamond. Odd rows move 72 to the left, so each
            // diamond's lower neighbours sit in the gaps of the row below.
            for (int j = 0; j < 36; j++)
            {
                float fCurX = 0;
                float fCurY = -j*fH;
                if (j % 2 != 0)
                {
                    fCurX = -fX;
                }
                for (int n = 0; n < 5;n++)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Vector3 vPointPos = Vector3.zero;
                        vPointPos.x = OrignalPoint[i].x + fCurX+n*fW;
                        vPointPos.z = OrignalPoint[i].z + fCurY;
                        vertices.Add(vPointPos);
                        triangleIndices.Add(nIndex++);
                        uvs.Add(vUV[i]);
                    }
                }
            }
            Vector3[] vertex = new Vector3[vertices.Count];
            // BaseColor is red with alpha 0 for every vertex. ShowLandMesh copies it as the
            // uncoloured state of all nine pieces.
            if (BaseColor == null)
            {
                BaseColor = new Color[vertices.Count];
            }
            for (int i = 0; i < vertices.Count; i++)
            {
                vertex[i] = vertices[i];
                BaseColor[i] = Color.red;
                BaseColor[i].a = 0f;
            }
            int[] triangle = new int[triangleIndices.Count];

            for (int i = 0; i < triangleIndices.Count; i++)
            {
                triangle[i] = triangleIndices[i];
            }

            Vector2[] uv = new Vector2[uvs.Count];
            for (int i = 0; i < uvs.Count; i++)
            {
                uv[i] = uvs[i];
            }
            mf.mesh.vertices = vertex;
            mf.mesh.triangles = triangle;
            mf.mesh.uv = uv;
            mf.mesh.colors = BaseColor;
        }
        /// <summary>
        /// Clamps a camera position to the limits set by SetScale. When both axes hit a limit, a
        /// running fling is stopped. For example, with a 3600-wide map at scale 1, x is held
        /// between -1440 and 1440.
        /// </summary>
        private Vector3 CheckPos(Vector3 vWorldPos,bool bOffset=false)
        {
            bool bX=false;
            bool bY=false;
            Vector3 vReturn=vWorldPos;
            if (vReturn.x < vLimitW.y)
            {
                vReturn.x = vLimitW.y;
                bX = true;
            }
            if (vReturn.x > vLimitW.x)
            {
                vReturn.x = vLimitW.x;
                bX = true;
            }
            if (vReturn.y < vLimitH.y)
            {
                vReturn.y = vLimitH.y;
                bY = true;
            }
            if (vReturn.y > vLimitH.x)
            {
                vReturn.y = vLimitH.x;
                bY = true;
            }
            if (bX&&bY)
            {
                bMovelerp = false;
            }
            return vReturn;
        }
        List<Vector2[]> OrignalUVList = new List<Vector2[]>();
        /// <summary>
        /// Parses the tile UV table. Each text line is one tile of up to four points written as
        /// "x,y;x,y;x,y;x,y". Empty lines are skipped, and an empty or unparsable value leaves 0.
        /// Line i becomes the UV set for tile index i in SetCurUV.
        /// </summary>
        public void SetOrignalUV(byte[] UVdata)
        {
            OrignalUVList.Clear();
            string strLine = System.Text.Encoding.UTF8.GetString(UVdata);
            string [] strList=strLine.Split('\n');
            for (int i = 0; i < strList.Length; i++)
            {
                if (strList[i] == string.Empty)
                    continue;
                string [] curlist = strList[i].Split(';');
                Vector2[] vListPt = new Vector2[4];
                for (int n = 0; n < curlist.Length; n++)
                {
                    if (n > 3)
                        break;
                    if(curlist[n]==string.Empty)
                        continue;
                    string[] curpt = curlist[n].Split(',');
                    vListPt[n]=Vector3.zero;
                    float.TryParse(curpt[0], out vListPt[n].x);
                    float.TryParse(curpt[1], out vListPt[n].y);
                }
                OrignalUVList.Add(vListPt);
            }
        }
        /// <summary>
        /// Diamonds per piece: 36 rows (nNodeY) by 5 columns (nNodeX). They are used to index tile
        /// records and to turn a clicked diamond into a map-wide index.
        /// </summary>
        private int nNodeY = 36;
        private int nNodeX = 5;
        /// <summary>
        /// Rounds the map up to whole 720 by 1280 pieces and puts the map's centre at the origin.
        /// For example, 3000 by 5000 gives 5 by 4 pieces, a 3600 by 5120 map, and vOrignalPos
        /// (-1800, 2560).
        /// </summary>
        public void SetMapSize(float fX, float fY)
        {
            vMapSize = Vector3.zero;
            vMapSize.x = fX;
            vMapSize.y = fY;
            vOrignalSize = vMapSize;
            nMaxMapX = (int)vMapSize.x / 720;
            if ((int)vMapSize.x % 720 != 0)
            {
                nMaxMapX++;
            }
            nMaxMapY = (int)vMapSize.y / 1280;
            if ((int)vMapSize.y % 1280 != 0)
            {
                nMaxMapY++;
            }
            nMaxArrayX = 512;
            nMaxArrayY = 512;
            vMapSize.x = 720 * nMaxMapX;
            vMapSize.y = 1280 * nMaxMapY;
            vOrignalPos.x = -vMapSize.x * 0.5f;
            vOrignalPos.y = vMapSize.y * 0.5f;
        }
        /// <summary>
        /// Enters the world view. On the first entry it builds the window from the cached size,
        /// obstacle and footprint data. On later entries it re-centres the existing pieces and
        /// handles a pending jump once the cover is hidden. Each entry restarts the repeating sound
        /// and arrow calls, which ExitMap cancels.
        /// </summary>
        public void LoadLocalMap(byte[] mapdata)
        {
            InvokeRepeating("PlaySceneSound", 1f, 5);
            gamemager.TopLayerTrans.gameObject.SetActive(true);
            // The player's city cell is read from the user data each time, so the camera opens on
            // it.
            nMePosX = Convert.ToInt32(gamemager.GetUserDataByKey("x"));
            nMePosY = Convert.ToInt32(gamemager.GetUserDataByKey("y"));
            string strcurab = "worldbuild";
            if (gamemager.bUseSmallPic)
            {
                strcurab = "small_worldbuild";
            }
            imagemager.LoadImageAb(strcurab, string.Empty);
            // First entry: GetMapData must already have cached WorldMap_Size, BuildObstacle and
            // BuildSize, or these lookups throw.
            if (!bCreateMap)
            {
                Init();
                int nPos = 0;
                // WorldMap_Size holds two 4-byte integers, width first and then height.
                int nx = BitConverter.ToInt32(localmapdata["WorldMap_Size"], nPos);
                nPos += 4;
                int ny = BitConverter.ToInt32(localmapdata["WorldMap_Size"],nPos);
                SetMapSize(nx,ny);
                MapTrans.localPosition = Vector3.zero;
                // Resetting the scale also sets the camera limits from the new map size.
                SetScale(1f);
                MapRecordList.Clear();
                // Destroys every decoration picture left from an earlier map before the dictionary
                // is cleared.
                foreach (KeyValuePair<int, Dictionary<int, SceneObjData>> datalist in SceneObjList)
                {
                    if (datalist.Value != null)
                    {
                        for (int i = 0; i < datalist.Value.Count; i++)
                        {
                            if (datalist.Value[i].UiPic != null)
                            {
                                Destroy(datalist.Value[i].UiPic.gameObject);
                            }
                        }
                        datalist.Value.Clear();
                    }
                }
                SceneObjList.Clear();
                CreateMap();
                LoadMapObstacle();
            }
            else
            {
                // Later entries reuse the nine pieces. The forced view check sends the player's
                // cell to the server right away.
                RefreshMap();
                bFingerUp = true;
                CheckViewPos(true);
                SetScale(1f);
                // The jump waits until the cover is hidden, so the move is visible. Type 2 also
                // starts the novice guide.
                gamemager.HideCoverImage(() => {
                    switch (nPosType)
                    {
                        case 1:
                            if (nLinkPosX != -1 && nLinkPosY != -1)
                            {
                                GoToPos(nLinkPosX, nLinkPosY, true);
                                nLinkPosX = -1;
                                nLinkPosY = -1;
                            }
                            break;
                        case 2:
                            if (nLinkPosX != -1 && nLinkPosY != -1)
                            {
                                GoToPos(nLinkPosX, nLinkPosY, true);
                                Util.CallMethod("noviceguide", "ActGuide");
                                nLinkPosX = -1;
                                nLinkPosY = -1;
                            }
                            break;
                    }
                    nPosType = 0;
                }, 1f);
            }
            // The arrow is refreshed every 0.03 s until ExitMap cancels it.
            InvokeRepeating("CheckArow",0.1f,0.03f);
            WorldTrans.parent.gameObject.SetActive(true);
            marchmager.SetLineRootAct(true);
            marchmager.RefreshLine();
            marchmager.RefreshMarchData();
            Util.CallMethod("panel_world", "setMapPos", nMePosX,nMePosY);
            Util.CallMethod("audio", "playworldbackmusic", GetBackMusic());
        }
        /// <summary>
        /// Reads two binary tables. BuildObstacle has 4-byte records (x, y as ushort), and each
        /// becomes a blocked position y * 512 + x. BuildSize has 8-byte records (x, y as ushort,
        /// then a 4-byte scene position), which link a building cell with the decoration that
        /// covers it, in both directions.
        /// </summary>
        private void LoadMapObstacle()
        {
            byte[] curdata = localmapdata["BuildObstacle"];
            int nMaxCount = curdata.Length;
            int nIndex = 0;
            while (nIndex < nMaxCount)
            {
                ushort nx = MathScr.ByteToUshort(curdata, nIndex);
                nIndex += 2;
                ushort ny = MathScr.ByteToUshort(curdata, nIndex);
                nIndex += 2;
                // Example: x 100 and y 40 give 40 * 512 + 100 = 20580.
                int nPos = ny * 512 + nx;
                ObstacleList.Add(nPos);
            }
            curdata = localmapdata["BuildSize"];
            nMaxCount = curdata.Length;
            nIndex = 0;
            while (nIndex < nMaxCount)
            {
                Vector3 curpt = Vector3.zero;
                curpt.x = MathScr.ByteToUshort(curdata, nIndex);
                nIndex += 2;
                curpt.y = MathScr.ByteToUshort(curdata, nIndex);
                nIndex += 2;
                // The z of each footprint point holds the covering decoration's position, the same
                // key used inside SceneObjList.
                int nCurBuildPos=(int)curpt.y * 512 + (int)curpt.x;
                curpt.z =MathScr.ByteToInt(curdata, nIndex);
                nIndex += 4;
                if (!BuildSizeList.ContainsKey(nCurBuildPos))
                {
                    List<Vector3> sizelist = new List<Vector3>();
                    sizelist.Add(curpt);
                    BuildSizeList.Add(nCurBuildPos, sizelist);
                }
                else
                {
                    BuildSizeList[nCurBuildPos].Add(curpt);
                }
                // The reverse map lets SetSceneObj ask which building cells a decoration covers,
                // without scanning BuildSizeList.
                if (SceneObjSizeList.ContainsKey((int)curpt.z))
                {
                    SceneObjSizeList[(int)curpt.z].Add(nCurBuildPos);
                }
                else
                {
                    List<int> listdata = new List<int>();
                    listdata.Add(nCurBuildPos);
                    SceneObjSizeList.Add((int)curpt.z, listdata);
                }
            }
        }
        /// <summary>
        /// Building cell to the footprint points (x, y, decoration position) at that cell.
        /// </summary>
        private Dictionary<int, List<Vector3>> BuildSizeList = new Dictionary<int, List<Vector3>>();
        /// <summary>
        /// Decoration position to the building cells it covers.
        /// </summary>
        private Dictionary<int, List<int>> SceneObjSizeList = new Dictionary<int, List<int>>();

        /// <summary>
        /// Decoration pictures taken off screen and waiting to be reused by SetSceneObj.
        /// </summary>
        private List<SceneObjData> SceneObjBackUPList = new List<SceneObjData>();
        /// <summary>
        /// City effects grouped by position, each with typed effect objects.
        /// </summary>
        private List<BuildEffectData> CityEffectList = new List<BuildEffectData>();
        /// <summary>
        /// Finds a pooled building at the cell using the 512 stride. The search covers the whole
        /// pool, including slots that are not in use this pass.
        /// </summary>
        public BuildData GetBuildByXY(int nx, int ny)
        {
            int nPos = ny * nMaxArrayX + nx;
            for (int i = 0; i < BuildBackUpList.Count; i++)
            {
                if (BuildBackUpList[i].nPos == nPos)
                {
                    return BuildBackUpList[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Finds a pooled building by position with a linear scan. It returns null when none
        /// matches.
        /// </summary>
        public BuildData GetBuild(int nPos)
        {
            for (int i = 0; i < BuildBackUpList.Count; i++)
            {
                if (BuildBackUpList[i].nPos == nPos)
                {
                    return BuildBackUpList[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Positions filled in the current building pass. Effects at other positions are hidden at
        /// the end of CreateCurFrameBuild.
        /// </summary>
        private List<int> CurPosList = new List<int>();
        private string strCurName = string.Empty;
        /// <summary>
        /// Hands out the next land label. Entries are reused after RefreshBuildData resets
        /// nLandNameIndex, and the pool grows only when it runs out.
        /// </summary>
        public LandNameData GetLandName()
        {
            if (nLandNameIndex < LandNameList.Count)
            {
                return LandNameList[nLandNameIndex++];
            }
            else
            {
                LandNameData data = new LandNameData();
                LandNameList.Add(data);
                nLandNameIndex++;
                return data;
            }
        }
        /// <summary>
        /// Count of pooled buildings handed out in the current pass. CreateCurFrameBuild resets it
        /// to 0.
        /// </summary>
        private int nFreeBuildIndex = 0;
        /// <summary>
        /// Returns the next pooled slot, or creates a hidden building with all its parts looked up
        /// and its fixed images loaded. New slots are appended, so slot order still matches the
        /// order they are handed out.
        /// </summary>
        private BuildData GetFreeBuildData()
        {
            if (BuildBackUpList.Count > nFreeBuildIndex)
            {
                return BuildBackUpList[nFreeBuildIndex++];
            }
            BuildData curdata = new BuildData();
            curdata.BuildObj =Instantiate(BuildPre);
            curdata.BuildObj.transform.SetParent(BuildPre.transform.parent, false);
            curdata.BuildObj.transform.localScale = Vector3.one;
            curdata.BuildObj.SetActive(true);
            curdata.BuildPic = Util.Get<Image>(curdata.BuildObj, "Build");
            curdata.playerText = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/player");
            curdata.playerName = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/player/name").GetComponentsInChildren<TextMesh>();
            curdata.unionName = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/player/union").GetComponentsInChildren<TextMesh>();
            curdata.LvText = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/player/lv").GetComponentsInChildren<TextMesh>();
            curdata.resText = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/res");
            curdata.resLv = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/res/level").GetComponentsInChildren<TextMesh>();
            curdata.resName = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/res/name").GetComponentsInChildren<TextMesh>();
            curdata.flag = Util.Get<Image>(curdata.BuildObj, "flag/qi");
            curdata.flagpole = Util.Get<Image>(curdata.BuildObj, "flag/qigan");
            curdata.flagTrans = Util.Get<Transform>(curdata.BuildObj, "flag");
            curdata.buildNameBg = Util.Get<Image>(curdata.BuildObj, "text_bg/player_bg");
            curdata.HpBack = Util.Get<Image>(curdata.BuildObj, "hp");
            curdata.HpBanner = Util.Get<Image>(curdata.BuildObj, "hp/tiao");
            curdata.resNameBg = Util.Get<Image>(curdata.BuildObj, "text_bg/res_bg");
            curdata.ResStatus = Util.Get<Image>(curdata.BuildObj, "status");
            curdata.HeroCaptiveBg = Util.Get<Image>(curdata.BuildObj, "captivestatus_bg");
            curdata.HeroCaptive = Util.Get<Image>(curdata.BuildObj, "captivestatus_bg/captivestatus_icon");
            curdata.RebelBg = Util.Get<Image>(curdata.BuildObj, "text_bg/npc_bg");
            curdata.resrect = Util.Get<RectTransform>(curdata.BuildObj, "text_bg/res_bg");
            curdata.textparent = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo");
            // The label holder is moved under the shared board, so from now on it has to be shown
            // and destroyed separately.
            curdata.textparent.SetParent(NameTextParent);
            // This class passes -500 when putting a part away and -10 when displaying it. A new
            // slot starts with every part put away.
            curdata.SetAct(this, -500f,false);
            ExternFunction.SetAct(curdata.textparent, -10f, false);
            ExternFunction.SetAct(curdata.playerText, -500f, false);
            ExternFunction.SetAct(curdata.flagTrans, -500f, false);
            ExternFunction.SetAct(curdata.resText, -500f, false);
            ExternFunction.SetAct(curdata.ResStatus.transform, -500f, false);
            ExternFunction.SetAct(curdata.buildNameBg.transform, -500f, false);
            ExternFunction.SetAct(curdata.resNameBg.transform, -500f, false);
            ExternFunction.SetAct(curdata.HpBack.transform, -500f, false);
            ExternFunction.SetAct(curdata.HpBanner.transform, -500f, false);
            ExternFunction.SetAct(curdata.RebelBg.transform, -500f, false);
            ExternFunction.SetAct(curdata.HeroCaptiveBg.transform, -500f, false);
            BuildBackUpList.Add(curdata);
            string strcurab = "worldbuild";
            if (gamemager.bUseSmallPic)
            {
                strcurab = "small_worldbuild";
            }
            imagemager.LoadImage2(strcurab, "w4", curdata.flag);
            imagemager.LoadImage2(strcurab, "bg_flagpole", curdata.flagpole);
            imagemager.LoadImage2(strcurab, "mapbg_namebar", curdata.resNameBg);
            imagemager.LoadImage2(strcurab, "mapbg_name2", curdata.buildNameBg);
            imagemager.LoadImage2(strcurab, "mapbg_name2", curdata.RebelBg);
            imagemager.LoadImage2(strcurab, "mapHP_Back", curdata.HpBack);
            imagemager.LoadImage2(strcurab, "mapHP_Tiao", curdata.HpBanner);
            // The new slot is also counted as used, just like a reused one.
            nFreeBuildIndex++;
            return curdata;
        }
        /// <summary>
        /// Fills the pool with 60 hidden buildings, one per frame, so the first building pass
        /// rarely has to create objects. CreateCurFrameBuild keeps the pool at 60 when fewer are in
        /// use.
        /// </summary>
        public IEnumerator CreateBuildCacheByMapCreate()
        {
            int nAddCount = 60;
            for (int i = 0; i < nAddCount; i++)
            {
                BuildData curdata = new BuildData();
                curdata.BuildObj = Instantiate(BuildPre);
                curdata.BuildObj.transform.SetParent(BuildPre.transform.parent, false);
                curdata.BuildObj.transform.localScale = Vector3.one;
                curdata.BuildObj.SetActive(true);
                curdata.BuildPic = Util.Get<Image>(curdata.BuildObj, "Build");
                curdata.playerText = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/player");
                curdata.playerName = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/player/name").GetComponentsInChildren<TextMesh>();
                curdata.unionName = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/player/union").GetComponentsInChildren<TextMesh>();
                curdata.LvText = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/player/lv").GetComponentsInChildren<TextMesh>();
                curdata.resText = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/res");
                curdata.resLv = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/res/level").GetComponentsInChildren<TextMesh>();
                curdata.resName = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo/res/name").GetComponentsInChildren<TextMesh>();
                curdata.flag = Util.Get<Image>(curdata.BuildObj, "flag/qi");
                curdata.flagpole = Util.Get<Image>(curdata.BuildObj, "flag/qigan");
                curdata.HpBack = Util.Get<Image>(curdata.BuildObj, "hp");
                curdata.HpBanner = Util.Get<Image>(curdata.BuildObj, "hp/tiao");
                curdata.buildNameBg = Util.Get<Image>(curdata.BuildObj, "text_bg/player_bg");
                curdata.resrect = Util.Get<RectTransform>(curdata.BuildObj, "text_bg/res_bg");
                curdata.resNameBg = Util.Get<Image>(curdata.BuildObj, "text_bg/res_bg");
                curdata.ResStatus = Util.Get<Image>(curdata.BuildObj, "status");
                curdata.HeroCaptiveBg = Util.Get<Image>(curdata.BuildObj, "captivestatus_bg");
                curdata.HeroCaptive = Util.Get<Image>(curdata.BuildObj, "captivestatus_bg/captivestatus_icon");
                curdata.RebelBg = Util.Get<Image>(curdata.BuildObj, "text_bg/npc_bg");
                curdata.flagTrans = Util.Get<Transform>(curdata.BuildObj, "flag");
                curdata.textparent = Util.Get<Transform>(curdata.BuildObj, "info/worldinfo");
                curdata.textparent.SetParent(NameTextParent);
                BuildBackUpList.Add(curdata);
                curdata.SetAct(this, -500f, false);
                ExternFunction.SetAct(curdata.textparent, -10f, false);
                ExternFunction.SetAct(curdata.playerText, -500f, false);
                ExternFunction.SetAct(curdata.flagTrans, -500f, false);
                ExternFunction.SetAct(curdata.resText, -500f, false);
                ExternFunction.SetAct(curdata.ResStatus.transform, -500f, false);
                ExternFunction.SetAct(curdata.buildNameBg.transform, -500f, false);
                ExternFunction.SetAct(curdata.resNameBg.transform, -500f, false);
                ExternFunction.SetAct(curdata.HpBack.transform, -500f, false);
                ExternFunction.SetAct(curdata.HpBanner.transform, -500f, false);
                ExternFunction.SetAct(curdata.RebelBg.transform, -500f, false);
                ExternFunction.SetAct(curdata.HeroCaptiveBg.transform, -500f, false);
                string strcurab = "worldbuild";
                if (gamemager.bUseSmallPic)
                {
                    strcurab = "small_worldbuild";
                }
                imagemager.LoadImage2(strcurab, "w4", curdata.flag);
                imagemager.LoadImage2(strcurab, "bg_flagpole", curdata.flagpole);
                imagemager.LoadImage2(strcurab, "mapbg_namebar", curdata.resNameBg);
                imagemager.LoadImage2(strcurab, "mapbg_name2", curdata.buildNameBg);
                imagemager.LoadImage2(strcurab, "mapbg_name2", curdata.RebelBg);
                imagemager.LoadImage2(strcurab, "mapHP_Back", curdata.HpBack);
                imagemager.LoadImage2(strcurab, "mapHP_Tiao", curdata.HpBanner);
                // Any value other than a Unity yield instruction waits one frame.
                yield return 1;
            }
        }
        /// <summary>
        /// Takes a pooled slot and gives it only a name from the map data. The slot still counts as
        /// used in this pass.
        /// </summary>
        private void CreateBuildNameByLocalData(MapBaseCacheData localdata)
        {
            if (localdata == null)
                return;
            BuildData CurData=GetFreeBuildData();
            SetBuildPos(CurData, localdata);
        }
        /// <summary>
        /// Takes a pooled slot and fills it from one cached server entry.
        /// </summary>
        private void CreateBuildByLocalData(MapBaseCacheData localdata)
        {
            if (localdata == null)
                return;
            BuildData CurData = GetFreeBuildData();
            SetBuildData(CurData, localdata);
        }
        /// <summary>
        /// Names the object "&lt;type&gt;_&lt;position&gt;_&lt;x&gt;_&lt;y&gt;". BuildCallBack and
        /// ClickCaptiveHeroBtn read the position back from the second part.
        /// </summary>
        private void SetBuildPos(BuildData data, MapBaseCacheData localdata)
        {
            if (data == null || localdata == null)
                return;
            switch (localdata.BuildType)
            {
                case WorldBuildType.Type_City:
                    data.BuildObj.name = "city_" + localdata.nArrayPos+"_"+ localdata.nX + "_" + localdata.nY;
                    break;
                case WorldBuildType.Type_Res:
                    data.BuildObj.name = "res_" + localdata.nArrayPos + "_" + localdata.nX + "_" + localdata.nY;
                    break;
                case WorldBuildType.Type_Fort:
                    data.BuildObj.name = "fort_" +localdata.nArrayPos+ "_" + localdata.nX + "_" + localdata.nY;
                    break;
                case WorldBuildType.Type_Land:
                    data.BuildObj.name = "land_" + localdata.nArrayPos + "_" + localdata.nX + "_" + localdata.nY;
                    break;
                case WorldBuildType.Type_Rebel:
                    data.BuildObj.name = "rebel_" + localdata.nArrayPos + "_" + localdata.nX + "_" + localdata.nY;
                    break;
            }
        }
        /// <summary>
        /// Copies one server entry into a pooled slot and works out the picture bundle and name,
        /// texts, colours and status. It also registers alliance land for land entries. Nothing
        /// becomes visible here; CreateCurFrameBuild shows the slots later.
        /// </summary>
        private void SetBuildData(BuildData data, MapBaseCacheData localdata)
        {
            if (data == null || localdata == null)
                return;
            string strPicName = string.Empty;
            data.BuildType = localdata.BuildType;
            string strcurab = "worldbuild";
            if (gamemager.bUseSmallPic)
            {
                strcurab = "small_worldbuild";
            }
            // A slot may come from an earlier pass with its images already set, so an image is
            // loaded only when it has no sprite.
            if (data.flag.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "w4", data.flag);
            }
            if (data.flagpole.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "bg_flagpole", data.flagpole);
            }
            if (data.resNameBg.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "mapbg_namebar", data.resNameBg);
            }
            if (data.buildNameBg.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "mapbg_name2", data.buildNameBg);
            }
            if (data.RebelBg.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "mapbg_name2", data.RebelBg);
            }
            if (data.HpBack.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "mapHP_Back", data.HpBack);
            }
            if (data.HpBanner.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "mapHP_Tiao", data.HpBanner);
            }
            if (data.ResStatus.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "icon_function_map_enemy1", data.ResStatus);
            }
            if (data.HeroCaptive.sprite == null)
            {
                imagemager.LoadImage2(strcurab, "world_jindutiao_button_white1", data.HeroCaptiveBg);
                imagemager.LoadImage2(strcurab, "icon_function_map_prisoner1", data.HeroCaptive);
            }
            // Marks this position as present in the current pass, so its city effects stay
            // visible.
            CurPosList.Add(localdata.nArrayPos);
            data.nPos = localdata.nArrayPos;
            data.nX = localdata.nX;
            data.nY = localdata.nY;
            data.nIndex=localdata.nIndex;
            data.strName = localdata.strName;
            object[] name = null;
            switch (data.BuildType)
            {
                case WorldBuildType.Type_City:
                    data.nID = localdata.GetOwnID();
                    data.nLv = int.Parse(localdata.strLV);
                    data.strNameText = localdata.strName;
                    data.strLVText = "[Lv." + localdata.strLV + "]";
                    if (localdata.abbr != null && localdata.abbr != string.Empty)
                    {
                        data.strUnion = "[" + localdata.abbr + "]";
                    }
                    else
                    {
                        data.strUnion = string.Empty;
                    }
                    data.nCityStatus = localdata.GetCityStatus();
                    // Own city: white name and the player's own flag. Alliance member: green.
                    // Anyone else: red. The last two use the flag stored with the entry.
                    long nflagID = 0;
                    if (gamemager.GetMeID() == data.nID)
                    {
                        data.NameColor = Color.white;
                        nflagID = gamemager.GetFlagId();
                    }
                    else if (gamemager.IsAllianceMember(localdata.nGuildID))
                    {
                        nflagID = localdata.GetFlag();
                        data.NameColor = Color.green;
                    }
                    else
                    {
                        nflagID = localdata.GetFlag();
                        data.NameColor = Color.red;
                    }
                    int ncurlv = data.nLv;
                    // Flag id 23 uses picture w99, and every other id uses "w" followed by the id.
                    if (nflagID == 23)
                    {
                        data.strFlag = "w99";
                    }
                    else
                    {
                        data.strFlag = "w" + nflagID;
                    }
                    // Maps the city level to a picture tier. Levels 5 to 9 give 2, 10 to 14 give
                    // 3, and 15 to 21 give 4 to 10. Any other level, including 1 to 4, gives 1.
                    // For example, level 17 gives tier 6.
                    int nlv = 1;
                    if (ncurlv >= 5 && ncurlv < 10)
                    {
                        nlv = 2;
                    }
                    else if (ncurlv >= 10 && ncurlv < 15)
                    {
                        nlv = 3;
                    }
                    else if (ncurlv == 15)
                    {
                        nlv = 4;
                    }
                    else if (ncurlv == 16)
                    {
                        nlv = 5;
                    }
                    else if (ncurlv == 17)
                    {
                        nlv = 6;
                    }
                    else if (ncurlv == 18)
                    {
                        nlv = 7;
                    }
                    else if (ncurlv == 19)
                    {
                        nlv = 8;
                    }
                    else if (ncurlv == 20)
                    {
                        nlv = 9;
                    }
                    else if (ncurlv == 21)
                    {
                        nlv = 10;
                    }
                    // The picture is the flag's prefix from FlagHash plus "lv" and the tier, or
                    // "t1_lv" plus the tier without one. Level 17 without a flag table gives
                    // t1_lv6.
                    if (FlagHash != null)
                    {
                        Hashtable table = FlagHash[nflagID.ToString()] as Hashtable;
                        if (table != null && table[2.0] != null)
                        {
                            string strTemp = table[2.0].ToString();
                            strPicName = strTemp + "lv" + nlv;
                        }
                        else
                        {
                            strPicName = "t1_lv" + nlv;
                        }
                    }
                    else
                    {
                        strPicName = "t1_lv" + nlv;
                    }
                    // A city shows the captive icon when its captive table has any entry.
                    Hashtable captiveHash = localdata.GetCaptive();
                    data.bCaptive = false;
                    if (captiveHash != null && captiveHash.Count > 0)
                    {
                        data.bCaptive = true;
                    }
                    break;
                case WorldBuildType.Type_Res:
                    data.nType = (int)localdata.GetResType();
                    int.TryParse(localdata.strLV, out data.nLv);
                    data.nID = localdata.GetOwnID();
                    Transform own = data.BuildObj.transform.FindChild("collect_flag_own");
                    Transform other=data.BuildObj.transform.FindChild("collect_flag_other");
                    long nOwnID=localdata.GetOwnID();
                    // Ownership status used for the icon: 0 unowned, 1 the player, 2 an alliance
                    // member, 3 anyone else.
                    if (nOwnID == 0)
                    {
                        data.nCityStatus = 0;
                    }
                    else if (gamemager.IsMe(nOwnID))
                    {
                        data.nCityStatus = 1;
                    }
                    else if (gamemager.IsAllianceMember(localdata.nGuildID))
                    {
                        data.nCityStatus = 2;
                    }
                    else
                    {
                        data.nCityStatus = 3;
                    }
                    // Only resource objects that have both collect flags show one of them, chosen
                    // by whether the owner is the player. Unowned resources show neither.
                    if (own != null && other != null)
                    {
                        if (data.nID != 0)
                        {
                            if (data.nID == gamemager.GetMeID())
                            {
                                own.gameObject.SetActive(true);
                                other.gameObject.SetActive(false);
                            }
                            else
                            {
                                own.gameObject.SetActive(false);
                                other.gameObject.SetActive(true);
                            }
                        }
                        else
                        {
                            own.gameObject.SetActive(false);
                            other.gameObject.SetActive(false);
                        }
                    }
                    string strname = string.Empty;
                    // Lua returns the display name of the resource type as its first value. Types
                    // 1 to 5 pick the picture, and any other type leaves the picture name empty.
                    name = Util.CallGlobalMethod("getMapBuildName", data.nType);
                    switch (data.nType)
                    {
                        case 1:
                            strPicName = "rss_rise_1";
                            strname = (string)name[0];
                            break;
                        case 2:
                            strPicName = "rss_wood_1";
                            strname = (string)name[0];
                            break;
                        case 3:
                            strPicName = "rss_stone_1";
                            strname = (string)name[0];
                            break;
                        case 4:
                            strPicName = "rss_ore_1";
                            strname = (string)name[0];
                            break;
                        case 5:
                            strPicName = "rss_gold_1";
                            strname = (string)name[0];
                            break;
                    }
                    data.strLVText = localdata.strLV;
                    data.strNameText = strname;
                    break;
                case WorldBuildType.Type_Fort:
                    data.nType = localdata.GetDataType();
                    data.nID = localdata.GetOwnID();
                    strPicName = "other_camp";
                    break;
                case WorldBuildType.Type_Land:
                    data.nType = localdata.GetDataType();
                    // For land, the id holds the invader and is 0 when there is none.
                    data.nID = localdata.GetInvade();

                    Vector3 vCurPos = localdata.vPos;
                    // The land cell is taken 80 units below the building's anchor, the same offset
                    // used for taps and the selection marker.
                    vCurPos.y -= 80f;
                    int nPos = localdata.nMapPos;
                    Util.Log("LandX" + localdata.nX + "Y" + localdata.nY,true,false,"<color=#ff0000>");
                    ntempcolor = localdata.nLandColor;
                    // Colour indexes outside 1 to 50 fall back to 50, so 0 and 51 both give 50.
                    if (ntempcolor < 1 || ntempcolor > 50)
                    {
                        ntempcolor = 50;
                    }
                    // Lua gives the alliance colour as r, g, b values. It is drawn at alpha 0.35,
                    // and plain white is kept when the call returns too little.
                    object[] bgobj = Util.CallMethod("alliance_color", "getcolor", ntempcolor);
                    Color col = Color.white;
                    if (bgobj != null && bgobj.Length > 1)
                    {
                        col.r = (float)Convert.ToDouble(bgobj[0]);
                        col.g = (float)Convert.ToDouble(bgobj[1]);
                        col.b = (float)Convert.ToDouble(bgobj[2]);
                        col.a = 0.35f;
                    }
                    // The land name is placed at the land cell and shown later by showlandnameAct.
                    LandNameData landData = GetLandName();
                    landData.strName = localdata.strLandabbr;
                    landData.vPos = vCurPos;
                    if (localdata.nX == 17 && localdata.nY == 53)
                    {
                        Util.Log("232", true, false, "<color=#ffffff>");
                    }
                    // The piece column and row come from the entry's piece index, so piece 12 on a
                    // 5-wide map is column 2, row 2.
                    SetLand(vCurPos, nPos % nMaxMapX, nPos / nMaxMapX, localdata.nLandGuildID, col);

                    strPicName = string.Empty;
                    // Land only shows a picture (other_camp) while it is invaded.
                    // CreateCurFrameBuild leaves it hidden otherwise.
                    if (localdata.GetInvade() != 0)
                    {
                        strPicName = "other_camp";
                    }
                    break;
                case WorldBuildType.Type_Rebel:
                    // The HP values feed the rebel's bar in CreateCurFrameBuild.
                    data.nCurHP = localdata.GetCurHp();
                    data.nMaxHP = localdata.GetMaxHp();
                    data.nType = localdata.GetDataType();

                    strPicName = "npc_2";
                    name = Util.CallGlobalMethod("getRebelName", localdata.GetCfgID().ToString());
                    data.strNameText = (string)name[0];
                    data.strLVText = string.Empty;
                    data.strUnion = string.Empty;
                    data.NameColor = Color.white;
                    // The picture name is npc_ followed by the rebel level from Lua. It overrides
                    // npc_2.
                    name = Util.CallGlobalMethod("getRebellv", localdata.GetCfgID().ToString());
                    strPicName = "npc_" + (string)name[0];
                    break;
            }
            data.strAB = strcurab;
            data.strPic = strPicName;
        }
        /// <summary>
        /// Rebuilds the visible buildings from WorldHash. If a fling is running, it sets a flag and
        /// Update calls it again when nothing moves. Otherwise it stops any earlier pass, clears
        /// land data, reloads the cache from the hash and starts CreateCurFrameBuild.
        /// </summary>
        public void RefreshBuildData()
        {
            if (!bCreateMap)
                return;
            if (bMovelerp)
            {
                bDelayRefreshMap = true;
                return;
            }
            Hashtable table = null;
            if (WorldHash != null)
            {
                LandDataList.Clear();
                nLandNameIndex = 0;
                // Starting and stopping by name go together: Unity can only stop a coroutine by
                // name if it was started by name.
                StopCoroutine("CreateCurFrameBuild");
                BuildList.Clear();
                Cachemager.ClearDataListFormServer();
                // Only entries with a listtype are cached, and alliance and base entries are
                // skipped.
                foreach (DictionaryEntry Item in WorldHash)
                {
                    table = (Hashtable)Item.Value;
                    if (table.ContainsKey("listtype"))
                    {
                        WorldBuildType BuildType = (WorldBuildType)System.Convert.ToInt32(table["listtype"]);
                        switch (BuildType)
                        {
                            case WorldBuildType.Type_City:
                                Cachemager.AddWorldMapData(table, WorldBuildType.Type_City);
                                break;
                            case WorldBuildType.Type_Res:
                                Cachemager.AddWorldMapData(table, WorldBuildType.Type_Res);
                                break;
                            case WorldBuildType.Type_Land:
                                Cachemager.AddWorldMapData(table, WorldBuildType.Type_Land);
                                break;
                            case WorldBuildType.Type_Alliance:
                                break;
                            case WorldBuildType.Type_Fort:
                                Cachemager.AddWorldMapData(table, WorldBuildType.Type_Fort);
                                break;
                            case WorldBuildType.Type_Rebel:
                                Cachemager.AddWorldMapData(table, WorldBuildType.Type_Rebel);
                                break;
                            case WorldBuildType.Type_Base:
                                break;
                        }
                    }
                }
                // Hands the last reported centre cell to the cache along with the fresh data.
                Cachemager.CheckData(nMoveX, nMoveY);
                // A new pass clears the stop request set by CheckViewPos.
                bBreakCreateBuild = false;
                StartCoroutine("CreateCurFrameBuild");
            }
        }
        private List<int> BuildList = new List<int>();
        /// <summary>
        /// Set when a refresh arrives during a fling. Update runs the refresh once no move or zoom
        /// is active.
        /// </summary>
        private bool bDelayRefreshMap = false;
        /// <summary>
        /// Set by CheckViewPos after a new centre cell is sent. A running pass then stops, because
        /// its data belongs to the old area.
        /// </summary>
        private bool bBreakCreateBuild=false;
        private float fAutoMoveTime = 0;
        private float fAutoStartTime = 0;
        private SceneObjData GoverData = null;
        private Image GoverPic;
        /// <summary>
        /// Fills the building pool from the cached server list over several frames, then shows and
        /// labels each slot by type, trims the pool and repaints land. It stops early when
        /// bBreakCreateBuild is set.
        /// </summary>
        private IEnumerator CreateCurFrameBuild()
        {
            // The half-second wait gives a quick new view move time to set bBreakCreateBuild
            // before any work is done.
            yield return new WaitForSeconds(0.5f);
            if (bBreakCreateBuild)
                yield break;
            BuildList.Clear();
            List<MapBaseCacheData> Curlist = Cachemager.GetServerDataList();
            // Pool slots are handed out again from 0, so slot i is read together with Curlist[i]
            // below.
            nFreeBuildIndex = 0;
            CurPosList.Clear();
            for (int i = 0; i < Curlist.Count; i++)
            {
                CreateBuildByLocalData(Curlist[i]);
                // Yields at items 0, 10, 20 and so on, spreading the work over frames.
                if (i % 10 == 0)
                {
                    yield return 1;
                }
                if (bBreakCreateBuild)
                    yield break;
            }
            if (bBreakCreateBuild)
                yield break;
            // City effects of cities missing from this pass are destroyed.
            List<int> CityList = new List<int>();
            for (int i = 0; i < nFreeBuildIndex; i++)
            {
                BuildData data = BuildBackUpList[i];
                if (data.BuildType == WorldBuildType.Type_City)
                {
                    CityList.Add(data.nPos);
                }
            }
            CheckAllCityEffect(CityList);
            for (int i = 0; i < nFreeBuildIndex; i++)
            {
                BuildData data = BuildBackUpList[i];
                if (data == null)
                    continue;
                Vector3 vCurPos = Curlist[i].vPos;
                imagemager.LoadImage2(data.strAB, data.strPic, data.BuildPic);
                // A slot whose picture did not load gets only its picture turned off. Its other
                // parts keep the state they already had.
                if (data.BuildPic.sprite == null)
                {
                    data.BuildPic.gameObject.SetActive(false);
                }
                else
                {
                    data.BuildPic.gameObject.SetActive(true);
                    data.BuildObj.transform.localPosition =vCurPos;
                    vCurPos.y -= 80f;
                    // The cell's piece is found 80 units below the anchor, and nMapPos uses the
                    // same piece stride as MapArray.
                    MathScr.GetMapArrayPos(vCurPos, vOrignalPos,out data.nXOfMap,out data.nYofMap);
                    data.nMapPos = data.nYofMap * nMaxMapX + data.nXOfMap;
                    BuildList.Add(data.nPos);
                    // Decorations whose footprint covers this building's cell are put away, so
                    // they don't overlap the building.
                    if (BuildSizeList.ContainsKey(data.nPos))
                    {
                        List<Vector3> BuildPosList = BuildSizeList[data.nPos];
                        for (int n = 0; n < BuildPosList.Count; n++)
                        {
                            Vector3 curpos = BuildPosList[n];
                            int nScenePos = (int)curpos.z;
                            Dictionary<int, Dictionary<int, SceneObjData>> CurSceneList = SceneObjList;
                            if (CurSceneList.ContainsKey(data.nMapPos))
                            {
                                if (CurSceneList[data.nMapPos].ContainsKey(nScenePos))
                                {
                                    ExternFunction.SetAct(SceneObjList[data.nMapPos][nScenePos].PicObj.transform, -500f, false);
                                }
                            }
                        }
                    }
                    // Every part is put away first, and each type then shows only its own parts.
                    data.SetAct(this, -500f,false);
                    ExternFunction.SetAct(data.textparent, -10f, false);
                    ExternFunction.SetAct(data.playerText, -500f, false);
                    ExternFunction.SetAct(data.flagTrans, -500f, false);
                    ExternFunction.SetAct(data.resText, -500f, false);
                    ExternFunction.SetAct(data.ResStatus.transform, -500f, false);
                    ExternFunction.SetAct(data.buildNameBg.transform, -500f, false);
                    ExternFunction.SetAct(data.resNameBg.transform, -500f, false);
                    ExternFunction.SetAct(data.HpBack.transform, -500f, false);
                    ExternFunction.SetAct(data.HpBanner.transform, -500f, false);
                    ExternFunction.SetAct(data.RebelBg.transform, -500f, false);
                    ExternFunction.SetAct(data.HeroCaptiveBg.transform, -500f, false);
                    switch (data.BuildType)
                    {
                        case WorldBuildType.Type_City:
                            data.BuildObj.name = "city_" + data.nPos + "_" + data.nX + "_" + data.nY;
                            data.SetAct(this, -10f, false);
                            data.textparent.position = data.BuildObj.transform.position;
                            ExternFunction.SetAct(data.buildNameBg.transform, -10f, false);
                            ExternFunction.SetAct(data.playerText, -10f, false);
                            ExternFunction.SetAct(data.flagTrans, -10f, false);
                            ExternFunction.SetAct(data.buildNameBg.transform, -10f, false);
                            // Label colours keep the name colour but always use full alpha.
                            data.LvText[0].color = data.NameColor;
                            data.playerName[0].color = data.NameColor;
                            data.unionName[0].color = data.NameColor;
                            Color tempcolor = data.NameColor;
                            for (int j = 0; j < data.playerName.Length; j++)
                            {
                                tempcolor.a = 1f;
                                data.playerName[j].text = data.strNameText;
                                data.LvText[j].text = data.strLVText;
                                data.unionName[j].text = data.strUnion;
                                data.playerName[j].color = tempcolor;
                                data.LvText[j].color = tempcolor;
                                data.unionName[j].color = tempcolor;
                            }
                            imagemager.LoadImage2(data.strAB, data.strFlag, data.flag);
                            data.SetCityStatus(data.nCityStatus,CityStatusPre,CityStatusParent,this);
                            if (data.bCaptive)
                            {
                                ExternFunction.SetAct(data.HeroCaptiveBg.transform, -10f, false);
                            }
                            break;
                        case WorldBuildType.Type_Res:
                            data.BuildObj.name = "res_" + data.nPos + "_" + data.nX + "_" + data.nY;
                            data.SetAct(this, -10f, false);
                            data.textparent.position = data.BuildObj.transform.position;
                            ExternFunction.SetAct(data.resNameBg.transform, -10f, false);
                            ExternFunction.SetAct(data.resNameBg.transform, -10f, false);
                            ExternFunction.SetAct(data.resText, -10f, false);

                            // Status icon by owner: 1 own, 2 ally, 3 enemy. Unowned resources show
                            // none.
                            if (data.nCityStatus > 0)
                            {
                                switch (data.nCityStatus)
                                {
                                    case 1:
                                        imagemager.LoadImage2(data.strAB, "icon_function_map_self1", data.ResStatus);
                                        ExternFunction.SetAct(data.ResStatus.transform, -10f, false);
                                        break;
                                    case 2:
                                        imagemager.LoadImage2(data.strAB, "icon_function_map_ally1", data.ResStatus);
                                        ExternFunction.SetAct(data.ResStatus.transform, -10f, false);
                                        break;
                                    case 3:
                                        imagemager.LoadImage2(data.strAB, "icon_function_map_enemy1", data.ResStatus);
                                        ExternFunction.SetAct(data.ResStatus.transform, -10f, false);
                                        break;
                                }
                            }
                            tempcolor = data.resName[0].color;
                            // The name bar is 80 + 15 per character + 40 wide, or + 80 for
                            // languages 3, 7 and 35. A 6-letter name gives 210, or 250.
                            Vector2 vSize = data.resrect.sizeDelta;
                            switch(gamemager.nLang)
                            {
                                case 3:
                                case 7:
                                case 35:
                                    vSize.x = 80 + 15 * data.strNameText.Length + 80;
                                    break;
                                default:
                                    vSize.x = 80 + 15 * data.strNameText.Length + 40;
                                    break;
                            }
                            data.resrect.sizeDelta = vSize;
                            for (int j = 0; j < data.resName.Length; j++)
                            {
                                tempcolor.a = 1f;
                                data.resName[j].text = data.strNameText;
                                data.resLv[j].text = data.strLVText;
                                data.resName[j].color = tempcolor;
                                data.resLv[j].color = tempcolor;
                            }
                            break;
                        case WorldBuildType.Type_Land:
                            data.BuildObj.name = "land_" + data.nPos + "_" + data.nX + "_" + data.nY;
                            // Land shows only when SetBuildData chose a picture, which happens
                            // only while it is invaded.
                            if (data.strPic != string.Empty)
                            {
                                data.SetAct(this, -10f, false);
                            }
                            break;
                        case WorldBuildType.Type_Fort:
                            data.BuildObj.name = "fort_" + data.nPos + "_" + data.nX + "_" + data.nY;
                            data.SetAct(this, -10f, false);
                            break;
                        case WorldBuildType.Type_Rebel:
                            data.BuildObj.name = "rebel_" + data.nPos + "_" + data.nX + "_" + data.nY;
                            data.SetAct(this, -10f, false);
                            data.textparent.position = data.BuildObj.transform.position;
                            ExternFunction.SetAct(data.RebelBg.transform, -10f, false);
                            ExternFunction.SetAct(data.RebelBg.transform, -10f, false);
                            data.LvText[0].color = data.NameColor;
                            data.playerName[0].color = data.NameColor;
                            data.LvText[0].color = data.NameColor;
                            data.unionName[0].color = data.NameColor;
                            tempcolor = data.NameColor;
                            for (int j = 0; j < data.playerName.Length; j++)
                            {
                                tempcolor.a = 1f;
                                data.playerName[j].text = data.strNameText;
                                data.LvText[j].text = string.Empty;
                                data.unionName[j].text = string.Empty;
                                data.playerName[j].color = tempcolor;
                            }
                            ExternFunction.SetAct(data.playerText, -10f, false);
                            if (data.BuildType == WorldBuildType.Type_Rebel)
                            {
                                ExternFunction.SetAct(data.HpBack.transform, -10f, false);
                                ExternFunction.SetAct(data.HpBanner.transform, -10f, false);
                                // The bar shows current / max HP: 300 of 1200 fills a quarter. A
                                // max of 0 shows it empty.
                                if (data.nMaxHP > 0)
                                {
                                    data.HpBanner.fillAmount = (float)data.nCurHP / data.nMaxHP;
                                }
                                else
                                {
                                    data.HpBanner.fillAmount = 0f;
                                }
                            }
                            break;

                    }
                }
            }
            // Effects of positions not filled in this pass are hidden but kept.
            for (int i = 0; i < CityEffectList.Count; i++)
            {
                if (!CurPosList.Contains(CityEffectList[i].nPos))
                {
                    CityEffectList[i].HideEffect();
                }
            }
            // The pool is trimmed back to 60. For example, with 85 slots and 40 used, slots 40 to
            // 59 are put away and the 25 slots from 60 on are destroyed together with their
            // labels. With 70 used, the else branch only puts away slots 70 to 84.
            if (BuildBackUpList.Count > 60 && nFreeBuildIndex < 60)
            {
                for (int j = nFreeBuildIndex; j < 60; j++)
                {
                    BuildBackUpList[j].SetAct(this, -500f, false);
                    ExternFunction.SetAct(BuildBackUpList[j].textparent, -500f, false);
                }
                for (int j = 60; j < BuildBackUpList.Count; )
                {
                    Destroy(BuildBackUpList[j].BuildObj);
                    Destroy(BuildBackUpList[j].textparent.gameObject);
                    BuildBackUpList.RemoveAt(j);
                }
            }
            else
            {
                for (int j = nFreeBuildIndex; j < BuildBackUpList.Count; j++)
                {
                    BuildBackUpList[j].SetAct(this, -500f, false);
                    ExternFunction.SetAct(BuildBackUpList[j].textparent, -500f, false);
                }
            }
            // Land data was rebuilt during this pass, so the overlay is repainted.
            ShowLandMesh();
            yield return 0;
        }
        /// <summary>
        /// Toggles land display and repaints the overlay at once.
        /// </summary>
        public void SetShowLand()
        {
            bShowLand = !bShowLand;
            ShowLandMesh();
        }
        /// <summary>
        /// Resets the nine piece meshes to the transparent base colours, then, when land display is
        /// on, paints the six vertices of every claimed diamond with its alliance colour. Pieces
        /// outside the window are skipped.
        /// </summary>
        private void ShowLandMesh()
        {
            for (int m = 0; m < 9; m++)
            {
                    MapArray[m].MapMesh.colors = BaseColor;
            }
            if (bShowLand)
            {
                foreach (KeyValuePair<int, Dictionary<int, AllianceLand>> Items in LandDataList)
                {
                    Dictionary<int, AllianceLand> Itemslist = Items.Value;
                    // The key is decoded with the same nMaxArrayX stride that AddLandDataToList
                    // used to build it.
                    MapData data = GetDataInMapArray(Items.Key % nMaxArrayX, Items.Key / nMaxArrayX);
                    if (data == null)
                        continue;
                    Color[] Colorlist = new Color[data.MapMesh.vertexCount];
                    for (int i = 0; i < Colorlist.Length; i++)
                    {
                        Colorlist[i] = BaseColor[i];
                    }
                    foreach (KeyValuePair<int, AllianceLand> Pair in Itemslist)
                    {
                        List<int> pList = Pair.Value.IndexList;
                        for (int i = 0; i < pList.Count; i++)
                        {
                            // Diamond k covers vertices 6k to 6k + 5 in the CreateTriangle layout.
                            int nIndex = pList[i] * 6;
                            for (int n = 0; n < 6; n++)
                            {
                                Colorlist[nIndex + n] = Pair.Value.col;
                            }
                        }
                    }
                    data.MapMesh.colors = Colorlist;
                }
            }
        }
        /// <summary>
        /// Finds the window slot that holds a given piece transform, or null when it is not one of
        /// the nine.
        /// </summary>
        public MapData GetDataInMapArray(Transform curtrans)
        {
            for (int i = 0; i < MapArray.Length; i++)
            {
                if (MapArray[i].MapTrans == curtrans)
                {
                    return MapArray[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the window slot showing piece (x, y), or null when that piece is not in the
        /// window.
        /// </summary>
        public MapData GetDataInMapArray(int x,int y)
        {
            for (int i=0;i<MapArray.Length;i++)
            {
                if (MapArray[i].nX == x && MapArray[i].nY == y)
                {
                    return MapArray[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the cell from the cache and puts away the first pooled building at that cell,
        /// label included.
        /// </summary>
        public void ClearPos(int nx,int ny)
        {
            Cachemager.RemoveDataByPos(nx, ny);
            for (int i = 0; i < BuildBackUpList.Count; i++)
            {
                if (BuildBackUpList[i].nX == nx && BuildBackUpList[i].nY == ny)
                {
                    BuildBackUpList[i].SetAct(this, -500f, false);
                    ExternFunction.SetAct(BuildBackUpList[i].textparent, -500f, false);
                    break;
                }
            }
        }
        /// <summary>
        /// Re-centres the existing nine pieces on the player's city when it is known, reloads their
        /// tiles and decoration pictures, and puts away every building until the next refresh.
        /// </summary>
        private void RefreshMap()
        {
            MapTrans.localPosition = Vector3.zero;
            if (nMePosY != -1 && nMePosX != -1)
            {
                nMePos = MathScr.CoverArrayPosToPos(nMaxArrayX,nMaxArrayY,nMePosX,nMePosY);
                vMeWorldPos = MathScr.CacluateVectorByBuild(nMePosX, nMePosY, 144f, 71.111115f, vOrignalPos);
                MapTrans.localPosition = vMeWorldPos;
                nMoveX = nMePosX;
                nMoveY = nMePosY;
            }
            // Finds the camera's piece. The window then starts one piece to the left of it and one
            // piece above it.
            MathScr.GetArrayPos(MapTrans.localPosition, vMapSize, 720f, 1280f, out nCenterX, out nCenterY);
            int nCurCenterIndex_X = nCenterX - 1;
            int nCurCenterIndex_Y = nCenterY - 1;
            // The first piece's centre is vOrignalPos plus (column * 720 + 360, -(row * 1280 +
            // 640)). On a 3600 by 5120 map with the camera in piece (2, 2), that gives (-720,
            // 640).
            float fTempX = vOrignalPos.x + nCurCenterIndex_X * 720f + 360f;
            float fTempY = vOrignalPos.y - nCurCenterIndex_Y * 1280f - 640f;
             for (int n = 0; n < 3; n++)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            MapArray[n*3+i].nX = nCurCenterIndex_X + i;
                            MapArray[n * 3 + i].nY = nCurCenterIndex_Y + n;
                            MapArray[n*3+i].MapTrans.localPosition = new Vector3(fTempX + i * 720f, fTempY - n * 1280f, 0f);
                            MapArray[n * 3 + i].MapTrans.name = MapArray[n * 3 + i].nX + "_" + MapArray[n * 3 + i].nY;
                            MapArray[n*3+i].nMapPos = MapArray[n * 3 + i].nY * nMaxMapX + MapArray[n * 3 + i].nX;
                            // The snapshot is taken so the next FormatImageArray starts from this
                            // layout.
                            MapArrayBackUp[n*3+i].InitData(MapArray[n*3+i]);
                            SetSigleMapData(MapArray[n * 3 + i].nMapPos, MapArray[n * 3 + i].MapMesh);
                        }
                    }

            // Passing true reloads the pictures of decorations that stay in the window.
            SetSceneObj(true);
            bCreateMap = true;
            for (int i = 0; i < BuildBackUpList.Count; i++)
            {
                BuildBackUpList[i].SetAct(this, -500f, false);
                ExternFunction.SetAct(BuildBackUpList[i].textparent, -500f, false);
            }
        }
        /// <summary>
        /// Loads the WorldMapBuild bundle and passes the raw bytes of its WorldMapBuild asset to
        /// the callback, or null when the asset is missing.
        /// </summary>
        private void LoadSceneBuildConfig(Action<byte[]> call = null)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Get, "WorldMapBuild", null, null, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    return;
                }
                TextAsset map = ab.LoadAsset<TextAsset>("WorldMapBuild");
                if (map != null)
                {
                    if (call != null)
                    {
                        call(map.bytes);
                    }
                }
                else
                {
                    if (call != null)
                    {
                        call(null);
                    }
                }
            }, true);
        }
        /// <summary>
        /// First load of the window. It waits for the tile bundles of the top and bottom window
        /// rows, fills the nine pieces' UVs, handles any pending jump after the cover is hidden,
        /// sends the player's cell, and one second later loads the decorations.
        /// </summary>
        private IEnumerator LoadMapByFirst()
        {
            // Each tile bundle holds two rows of pieces, so a row's bundle is row / 2. With top
            // row 3 and bottom row 5, that gives bundles 1 and 2.
            int nY = MapArray[0].nMapPos/nMaxMapX;
            int nPos1 = nY / 2;
            nY = MapArray[8].nMapPos / nMaxMapX;
            int nPos2 = nY / 2;
            MapBundleOperation mapop = new MapBundleOperation(nPos1, this);
            yield return StartCoroutine(mapop);
            mapop = new MapBundleOperation(nPos2, this);
            yield return StartCoroutine(mapop);
            bCreateMap = true;
            // The map counts as created before the UVs are applied, so view checks and refreshes
            // work from here on.
            for (int i = 0; i < 9; i++)
            {
                SetSigleMapData(MapArray[i].nMapPos, MapArray[i].MapMesh);
            }
            gamemager.HideCoverImage(() => {
                switch (nPosType)
                {
                    case 1:
                        if (nLinkPosX != -1 && nLinkPosY != -1)
                        {
                            GoToPos(nLinkPosX, nLinkPosY, true);
                            nLinkPosX = -1;
                            nLinkPosY = -1;
                        }
                        break;
                    case 2:
                        if (nLinkPosX != -1 && nLinkPosY != -1)
                        {
                            GoToPos(nLinkPosX, nLinkPosY, true);
                            Util.CallMethod("noviceguide", "ActGuide");
                            nLinkPosX = -1;
                            nLinkPosY = -1;
                        }
                        break;
                }
                nPosType = 0;
            }, 1f);
            // Resets the scratch UVs to tile 0.
            SetCurUV(0);
            nMoveX = nMePosX;
            nMoveY = nMePosY;
            // Forced, so the first cell is sent even though the camera hasn't moved.
            CheckViewPos(true);
            StartCoroutine(LoadAllMapConfigData(nPos1, nPos2));
        }
        /// <summary>
        /// Starts the exit zoom: over 0.3 s the scale grows to 1.2 times its value and the camera
        /// position is multiplied by the same factor. The move bypasses clamping and window shifts.
        /// Running war effects are cleared.
        /// </summary>
        public void ExitAnima()
        {
            if (!bCreateMap)
                return;
            bMoveChangeMap = false;
            bAutoMove = true;
            bScale = true;
            fStartScale = fScale;
            fNextScale = fScale * 1.2f;
            Vector3 vLen = MapTrans.localPosition - Vector3.zero;
            if (vLen.magnitude < 10f)
            {
                vLen = Vector3.left;
            }
            vAutoDest = MapTrans.localPosition;
            vAutoDest.x = vAutoDest.x * fNextScale;
            vAutoDest.y = vAutoDest.y * fNextScale;
            fAutoMoveTime = 0.3f;
            fAutoStartTime = Time.time;
            vecAutoStart = MapTrans.localPosition;
            Warmager.ClearWar();
        }
        /// <summary>
        /// Leaves the world view. It cancels the sound and arrow repeats, puts away every building
        /// and its label, stops any move, and hides the world root and march lines.
        /// </summary>
        public void ExitMap()
        {
            CancelInvoke("CheckArow");
            CancelInvoke("PlaySceneSound");
            if (ArowObj != null)
            {
                ArowObj.ArowTrans.gameObject.SetActive(false);
            }
            for (int i = 0; i < BuildBackUpList.Count; i++)
            {
                BuildBackUpList[i].SetAct(this, -500f, false);
                ExternFunction.SetAct(BuildBackUpList[i].textparent, -500f, false);
            }
            gamemager.TopLayerTrans.gameObject.SetActive(false);
            bFingerUp = true;
            bAutoMove = false;
            bMovelerp = false;
            if (WorldTrans != null)
            {
                WorldTrans.parent.gameObject.SetActive(false);
            }
            if (marchmager != null)
                marchmager.SetLineRootAct(false);
        }
        /// <summary>
        /// Starts a 0.5 s move to the cell and returns its view position. Only the upper end is
        /// limited, at 508. With bShowMark, the marker flashes four times after a 1-second delay
        /// and no panel opens.
        /// </summary>
        public Vector3 GoToPos(int nX, int nY,bool bShowMark=true)
        {
            nX = nX > 508 ? 508 : nX;
            nY = nY > 508 ? 508 : nY;
            Vector3 vCurPos=MathScr.CacluateVectorByBuild(nX, nY, 144f, 71.111115f, vOrignalPos);
            vAutoDest = vCurPos;
            bAutoMove = true;
            bMoveChangeMap = true;
            fAutoMoveTime = 0.5f;
            fAutoStartTime = Time.time;
            vecAutoStart = MapTrans.localPosition;
            if (bShowMark)
            {
                ClickGround(vCurPos, string.Empty, 4, 1f);
            }
            return vCurPos;
        }
        /// <summary>
        /// Shifts the window until its centre piece matches the camera's piece, one step per piece
        /// crossed. For example, moving from column 2 to 4 recycles the left column to the right
        /// twice. Decorations are updated afterwards unless the caller asks not to.
        /// </summary>
        private void CheckMapPos(bool bRefreshScene=true)
        {
            Vector3 vPos = MapTrans.localPosition;
            int nCurCenterIndex_X = 0;
            int nCurCenterIndex_Y = 0;
            MathScr.GetArrayPos(vPos, vMapSize, 720f, 1280f, out nCurCenterIndex_X, out nCurCenterIndex_Y);
            if (nCurCenterIndex_X != nCenterX)
            {
                int ntempCount = Mathf.Abs(nCurCenterIndex_X - nCenterX);
                for (int i = 0; i < ntempCount; i++)
                {
                    FormatImageArray(true, nCurCenterIndex_X < nCenterX);
                }
                nCenterX = nCurCenterIndex_X;
            }
            if (nCurCenterIndex_Y != nCenterY)
            {
                int ntempCount = Mathf.Abs(nCurCenterIndex_Y - nCenterY);
                for (int i = 0; i < ntempCount; i++)
                {
                    FormatImageArray(false, nCurCenterIndex_Y < nCenterY);
                }
                nCenterY = nCurCenterIndex_Y;
            }
            if (bRefreshScene)
            {
                SetSceneObj();
            }
        }
        /// <summary>
        /// Shifts the 3x3 window one step. The pieces that leave one edge are moved 720 or 1280
        /// units to the far side and take the next piece index, and only they reload their tile
        /// UVs. The other two columns or rows take the old data of their neighbour from the
        /// snapshot. The snapshot is then updated for the next step.
        /// </summary>
        private void FormatImageArray(bool bFormatXOrY, bool bDir)
        {
            if (bFormatXOrY)
            {
                if (bDir)
                {
                    // Moving left: each row's right piece goes 720 left of the row's left piece,
                    // with a column one lower.
                    for (int i = 0; i < 3; i++)
                    {
                        Vector3 vPos = MapArray[i * 3].MapTrans.localPosition;
                        vPos.x -= 720f;
                        int nTempX = MapArray[i * 3].nX - 1;
                        MapData temp = MapArray[i * 3];
                        MapArray[i*3] = MapArray[i * 3 + 2];
                        MapArray[i * 3 + 2] =temp;
                        MapArray[i * 3].MapTrans.localPosition = vPos;
                        MapArray[i * 3].nX = nTempX;
                        MapArray[i * 3].nMapPos = MapArray[i * 3].nY * nMaxMapX + MapArray[i * 3].nX;
                        SetSigleMapData(MapArray[i * 3].nMapPos, MapArray[i * 3].MapMesh);
                    }
                    // Slots 1 and 2 of each row take the old slot 0 and slot 1, so the row shifts
                    // one place right.
                    for (int j = 1; j < 3; j++)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            MapArray[j+ i * 3].InitData(MapArrayBackUp[j-1 + i * 3]);
                        }
                    }
                }
                else
                {
                    // Moving right: each row's left piece goes 720 right of the row's right piece,
                    // with a column one higher. Slots 0 and 1 then take the old slot 1 and slot 2.
                    for (int i = 0; i < 3; i++)
                    {
                        Vector3 vPos = MapArray[i * 3 + 2].MapTrans.localPosition;
                        vPos.x += 720f;
                        int nTempX = MapArray[i * 3 + 2].nX + 1;
                        MapData temp = MapArray[i * 3 + 2];
                        MapArray[i * 3 + 2] = MapArray[i * 3];
                        MapArray[i * 3]= temp;
                        MapArray[i * 3 + 2].MapTrans.localPosition = vPos;
                        MapArray[i * 3 + 2].nX = nTempX;
                        MapArray[i * 3 + 2].nMapPos = MapArray[i * 3 + 2].nY * nMaxMapX + MapArray[i * 3 + 2].nX;
                        SetSigleMapData(MapArray[i * 3 + 2].nMapPos, MapArray[i * 3 + 2].MapMesh);
                    }
                    for (int j = 0; j < 2; j++)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            MapArray[j + i * 3].InitData(MapArrayBackUp[j + 1 + i * 3]);
                        }
                    }
                }
            }
            else
            {
                // Moving up: each column's bottom piece goes 1280 above the top piece, with a row
                // one lower. Rows 1 and 2 then take the old rows 0 and 1.
                if (bDir)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Vector3 vPos = MapArray[i].MapTrans.localPosition;
                        vPos.y += 1280f;
                        int nTempY = MapArray[i].nY - 1;
                        MapData temp=MapArray[i];
                        MapArray[i] = MapArray[6+i];
                        MapArray[6 + i] = temp;
                        MapArray[i].MapTrans.localPosition = vPos;
                        MapArray[i].nY = nTempY;
                        MapArray[i].nMapPos = MapArray[i].nY * nMaxMapX + MapArray[i].nX;
                        SetSigleMapData(MapArray[i].nMapPos, MapArray[i].MapMesh);
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        for (int n = 1; n < 3; n++)
                        {
                            MapArray[i+ n * 3].InitData(MapArrayBackUp[i+(n-1) * 3]);
                        }
                    }
                }
                else
                {
                    // Moving down: each column's top piece goes 1280 below the bottom piece, with
                    // a row one higher. Rows 0 and 1 then take the old rows 1 and 2.
                    for (int i = 0; i < 3; i++)
                    {
                        Vector3 vPos = MapArray[6 + i].MapTrans.localPosition;
                        vPos.y -= 1280f;
                        int nTempY = MapArray[6 + i].nY + 1;

                        MapData temp = MapArray[6 + i];
                        MapArray[6 + i] = MapArray[i];
                        MapArray[i] = temp;
                        MapArray[6 + i].MapTrans.localPosition = vPos;
                        MapArray[6 + i].nY = nTempY;
                        MapArray[6 + i].nMapPos = MapArray[6 + i].nY * nMaxMapX + MapArray[6 + i].nX;
                        SetSigleMapData(MapArray[6 + i].nMapPos, MapArray[6 + i].MapMesh);
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        for (int n = 0; n < 2; n++)
                        {
                            MapArray[i + n * 3].InitData(MapArrayBackUp[i+(n + 1) * 3]);
                        }
                    }
                }
            }
            // The snapshot and the piece names are brought up to date so the next shift starts
            // from this layout.
            for (int n = 0; n < 9; n++)
            {
                MapArrayBackUp[n].InitData(MapArray[n]);
                MapArrayBackUp[n].MapTrans.name = MapArrayBackUp[n].nX + "_" + MapArrayBackUp[n].nY;
            }
        }
        /// <summary>
        /// True when the piece index is shown by one of the nine window slots.
        /// </summary>
        private bool IsInMap(int nPos)
        {
            for (int i = 0; i < 9; i++)
            {
                if (MapArray[i].nMapPos == nPos)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Takes the oldest pooled decoration picture, or null when the pool is empty.
        /// </summary>
        private SceneObjData GetFreeSceneData()
        {
            SceneObjData data = null;
            if (SceneObjBackUPList.Count > 0)
            {
                data=SceneObjBackUPList[0];
                SceneObjBackUPList.RemoveAt(0);
            }
            return data;
        }
        /// <summary>
        /// When the decoration parent holds more than 60 children, all pooled pictures are
        /// destroyed instead of kept.
        /// </summary>
        private void CheckSceneBack()
        {
            if (SceneObjPre.transform.parent.childCount > 60)
            {
                for (int i = 0; i < SceneObjBackUPList.Count; i++)
                {
                    Destroy(SceneObjBackUPList[i].PicObj);
                    SceneObjBackUPList.RemoveAt(i--);
                }

            }
        }
        /// <summary>
        /// Syncs decorations with the window. Pieces that left the window give their pictures to
        /// the pool. Pieces in the window get pictures for each record not covered by a current
        /// building: pooled pictures at once, new ones through CreateNewSceneObjCall.
        /// </summary>
        private void SetSceneObj(bool bReLoad=false)
        {
            // The first call only starts loading the config, and the loader calls this method
            // again when it is done.
            if (SceneDataList.Count == 0)
            {
                LoadSceneBuildData();
                return;
            }
            templist.Clear();
            string strCurAB = "scene";
            if (gamemager.bUseSmallPic)
            {
                strCurAB = "small_scene";
            }
            foreach (KeyValuePair<int, Dictionary<int, SceneObjData>> Items in SceneObjList)
            {
                if (!IsInMap(Items.Key))
                {
                    foreach (KeyValuePair<int, SceneObjData> PicItems in Items.Value)
                    {
                        // Entries named 19999 are left as they are.
                        if (PicItems.Value.strPicName == "19999")
                        {
                        }
                        else
                        {
                            ExternFunction.SetAct(PicItems.Value.PicObj.transform, -500f, false);
                            SceneObjBackUPList.Add(PicItems.Value);
                        }
                    }
                    Items.Value.Clear();
                    templist.Add(Items.Key);
                }
                else
                {
                    // On a full reload the pictures of kept decorations are loaded again.
                    if (bReLoad)
                    {
                        foreach (KeyValuePair<int, SceneObjData> PicItems in Items.Value)
                        {
                            imagemager.LoadImage2(strCurAB, PicItems.Value.strPicName, PicItems.Value.UiPic);
                        }
                    }
                }
            }
            for (int i = 0; i < templist.Count; i++)
            {
                SceneObjList.Remove((int)templist[i]);
            }
            // Queued creations are for the old window, so they are cancelled and the queue is
            // rebuilt.
            StopCoroutine("CreateNewSceneObjCall");
            NewSceneObjList.Clear();
            templist.Clear();
            for (int i = 0; i < 9; i++)
            {
                if (SceneDataList.ContainsKey(MapArray[i].nMapPos))
                {
                    List<SceneObjData> SceneList = SceneDataList[MapArray[i].nMapPos];
                    Dictionary<int, SceneObjData> curlist = null;
                    if (SceneObjList.ContainsKey(MapArray[i].nMapPos))
                    {
                        curlist = SceneObjList[MapArray[i].nMapPos];
                    }
                    else
                    {
                        curlist = new Dictionary<int, SceneObjData>();
                        SceneObjList.Add(MapArray[i].nMapPos, curlist);
                    }
                    for (int n = 0; n < SceneList.Count; n++)
                    {
                        // Record 19999 uses the fixed GoverObj scene object and is set up only
                        // once.
                        if (SceneList[n].strPicName == "19999")
                        {
                            if (GoverData == null)
                            {
                                GoverData = new SceneObjData();
                                GoverData.CopyData(SceneList[n]);
                                GoverData.PicObj = Util.Get<Transform>(WorldTrans, "SceneObj/GoverObj").gameObject;
                            }
                        }
                        else
                        {
                            // A decoration is skipped when any of the cells it covers holds a
                            // building from the last pass.
                            if (SceneObjSizeList.ContainsKey(SceneList[n].nArrayPos))
                            {
                                bool bExit = false;
                                for (int m = 0; m < BuildList.Count; m++)
                                {
                                    if (SceneObjSizeList[SceneList[n].nArrayPos].Contains(BuildList[m]))
                                    {
                                        bExit = true;
                                        break;
                                    }
                                }
                                if (bExit)
                                    continue;
                            }
                            if (!curlist.ContainsKey(SceneList[n].nArrayPos))
                            {
                                SceneObjData newdata = GetFreeSceneData();
                                if (newdata == null)
                                {
                                    NewSceneObjData data = new NewSceneObjData();
                                    data.data = SceneList[n];
                                    data.dataList = curlist;
                                    NewSceneObjList.Add(data);
                                }
                                else
                                {
                                    newdata.CopyData(SceneList[n]);
                                    // Position and size are applied when the image has loaded, and
                                    // the picture is shown only then.
                                    imagemager.LoadImage2(strCurAB, newdata.strPicName, newdata.UiPic, (object[] objarray) =>
                                    {
                                        newdata.PicObj.transform.localPosition = newdata.vPos;
                                        RectTransform recttrans = newdata.UiPic.transform.GetComponent<RectTransform>();
                                        Vector2 vsizedelta = recttrans.sizeDelta;
                                        vsizedelta.x = newdata.fW;
                                        vsizedelta.y = newdata.fH;
                                        recttrans.sizeDelta = vsizedelta;
                                        ExternFunction.SetAct(newdata.PicObj.transform, -10f, false);
                                    });
                                    if (curlist.ContainsKey(newdata.nArrayPos))
                                    {
                                        Destroy(curlist[newdata.nArrayPos].PicObj);
                                        curlist[newdata.nArrayPos] = newdata;
                                    }
                                    else
                                    {
                                        curlist.Add(newdata.nArrayPos, newdata);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Pictures that the pool could not supply are created one per frame.
            if (NewSceneObjList.Count > 0)
            {
                StartCoroutine("CreateNewSceneObjCall");
            }
            CheckSceneBack();
        }
        /// <summary>
        /// Creates the queued decorations, one per frame. The building check is repeated because
        /// BuildList may have changed since they were queued.
        /// </summary>
        private IEnumerator CreateNewSceneObjCall()
        {
            string strCurAB = "scene";
            if (gamemager.bUseSmallPic)
            {
                strCurAB = "small_scene";
            }
            for (int i = 0; i < NewSceneObjList.Count; i++)
            {
                if (SceneObjSizeList.ContainsKey(NewSceneObjList[i].data.nArrayPos))
                {
                    bool bExitBuild = false;
                    for (int m = 0; m < BuildList.Count; m++)
                    {
                        if (SceneObjSizeList[NewSceneObjList[i].data.nArrayPos].Contains(BuildList[m]))
                        {
                            bExitBuild = true;
                            break;
                        }
                    }
                    if (bExitBuild)
                        continue;
                }
                SceneObjData newdata = new SceneObjData();
                newdata.PicObj=Instantiate(SceneObjPre);
                newdata.UiPic = newdata.PicObj.GetComponent<Image>();
                newdata.PicObj.transform.SetParent(SceneObjPre.transform.parent);
                // First sibling draws it behind the rest. It stays put away at z -1000 until its
                // image loads.
                newdata.PicObj.transform.SetAsFirstSibling();
                newdata.PicObj.transform.localScale =Vector3.one;
                newdata.PicObj.transform.localPosition =new Vector3(0,0,-1000);
                newdata.PicObj.SetActive(true);
                newdata.CopyData(NewSceneObjList[i].data);
                ExternFunction.SetAct(newdata.PicObj.transform, -500f, false);
                imagemager.LoadImage2(strCurAB, newdata.strPicName, newdata.UiPic,(object[] objarray)=>
                {
                    newdata.PicObj.transform.localPosition = newdata.vPos;
                    RectTransform recttrans = newdata.UiPic.transform.GetComponent<RectTransform>();
                    Vector2 vsizedelta = recttrans.sizeDelta;
                    vsizedelta.x = newdata.fW;
                    vsizedelta.y = newdata.fH;
                    recttrans.sizeDelta = vsizedelta;
                    ExternFunction.SetAct(newdata.PicObj.transform, -10f, false);
                });
                if (NewSceneObjList[i].dataList.ContainsKey(newdata.nArrayPos))
                {
                    Destroy(NewSceneObjList[i].dataList[newdata.nArrayPos].PicObj);
                    NewSceneObjList[i].dataList[newdata.nArrayPos] = newdata;
                }
                else
                {
                    NewSceneObjList[i].dataList.Add(newdata.nArrayPos, newdata);
                }
                // Any value other than a Unity yield instruction waits one frame.
                yield return 3;
            }
        }
        /// <summary>
        /// Moves the camera to a position, clamped unless bCheckPos is false, shifts the window,
        /// and reports the camera's cell to the Lua world panel. Per-frame callers pass false for
        /// bRefreshScene so decorations are only updated when the move ends.
        /// </summary>
        public void SetMapPos(Vector3 vLen,bool bCheckPos=true,bool bOffset=false,bool bRefreshScene=true)
        {
            if (bCheckPos)
            {
                MapTrans.localPosition = CheckPos(vLen, bOffset);
            }
            else
            {
                MapTrans.localPosition = vLen;
            }
            CheckMapPos(bRefreshScene);
            int nCurX = 0;
            int nCurY = 0;
            MathScr.CacluateBuildPos(MapTrans.localPosition, vOrignalPos, 144f, 71.111115f, out nCurX, out nCurY);
            Util.CallMethod("panel_world", "setMapPos", nCurX, nCurY);
        }
        public bool bChackPos = false;
        /// <summary>
        /// Applies a drag. The delta is scaled per axis by the screen factors, and the camera moves
        /// that distance along the unscaled direction. The direction is kept in vDir, where a
        /// following fling reads it. Unlike SetMapPos, it reports nothing to Lua.
        /// </summary>
        public void SetMapPosByFinger(Vector3 vLen, bool bCheckPos = true, bool bOffset = false)
        {
            vDir = vLen.normalized;
            vLen.x *= gamemager.fCurW;
            vLen.y *= gamemager.fCurH;
            Vector3 vLuaPos = MapTrans.localPosition+vDir*vLen.magnitude;
            if (bCheckPos)
            {
                MapTrans.localPosition = CheckPos(vLuaPos, bOffset);
            }
            else
            {
                MapTrans.localPosition =vLuaPos;
            }
            CheckMapPos(true);
            int nCurX = 0;
            int nCurY = 0;
            MathScr.CacluateBuildPos(MapTrans.localPosition, vOrignalPos, 144f, 71.111115f, out nCurX, out nCurY);
        }
        /// <summary>
        /// Camera position at the last report or recording. CheckViewPos measures movement from
        /// here.
        /// </summary>
        private Vector3 vLastFramePos = Vector3.zero;
        private float fSendTime = 0f;
        private bool bNeedRecord = true;
        /// <summary>
        /// Camera travel needed before a new centre cell is sent, unless a send is forced.
        /// </summary>
        public float fMinDisForSend = 720f;
        public float fMaxTime = 0.5f;
        /// <summary>
        /// True while a fling runs. CheckPos stops it when both axes reach a limit.
        /// </summary>
        private bool bMovelerp = false;
        private Vector3 vDir = Vector3.zero;
        private float fSpeed = 0f;
        public float fMinspeed = 5f;
        /// <summary>
        /// Records the camera position only after a check that went through. After a short move,
        /// the old point is kept, so several small drags add up until 720 units are reached.
        /// </summary>
        public void RecordMapPos()
        {
            if (MapTrans == null)
                return;
            if (bNeedRecord)
            {
                vLastFramePos = MapTrans.position;
            }
        }
        /// <summary>
        /// Runs the view check at most every 0.3 s.
        /// </summary>
        public void CheckViewPosByTime(bool bSend = false)
        {
            if (Time.time - fSendTime > 0.3f)
            {
                fSendTime = Time.time;
                CheckViewPos(bSend);
            }
        }
        /// <summary>
        /// After the map exists, it checks whether the camera has moved 720 units or a send is
        /// forced, then, only once the finger is up or when forced, works out the camera's cell. If
        /// the cell changed it clamps it to 1..511, fixes its parity, sends it through Lua, and
        /// stops any running building pass.
        /// </summary>
        public void CheckViewPos(bool bSend = false)
        {
            if (MapTrans == null||!bCreateMap)
            {
                return;
            }
            float fdis = Vector3.Distance(MapTrans.position, vLastFramePos);
            if (fdis < fMinDisForSend && !bSend)
            {
                bNeedRecord = false;
                return;
            }
            else
            {
                bNeedRecord = true;
                vLastFramePos = MapTrans.position;
            }
            if (bFingerUp || bSend)
            {
                bFingerUp = false;
                int nCurX = 0;
                int nCurY = 0;
                MathScr.CacluateBuildPos(MapTrans.localPosition, vOrignalPos, 144f, 71.111115f, out nCurX, out nCurY);
                if (bSend || nCurX != nMoveX || nCurY != nMoveY)
                {
                    nCurX = nCurX < 1 ? 1 : nCurX;
                    nCurX = nCurX > 511 ? 511 : nCurX;
                    nCurY = nCurY < 1 ? 1 : nCurY;
                    nCurY = nCurY > 511 ? 511 : nCurY;
                    nMoveX = nCurX;
                    nMoveY = nCurY;
                    // Cells are sent with x and y of the same parity: (10, 7) becomes (10, 8), and
                    // (12, 511) becomes (12, 510) because 512 is out of range.
                    if (nMoveX % 2 != nMoveY % 2)
                    {
                        if (nMoveY + 1 > 511)
                        {
                            nMoveY--;
                        }
                        else
                        {
                            nMoveY++;
                        }
                    }
                    Util.CallMethod("panel_main", "SendMapMove", nMoveX, nMoveY);
                    bBreakCreateBuild = true;
                }
            }
        }
        /// <summary>
        /// Reports the last sent centre cell to the Lua world panel.
        /// </summary>
        public void SetMapPosTitle()
        {
            Util.CallMethod("panel_world", "setMapPos", nMoveX, nMoveY);
        }
        /// <summary>
        /// Fling from a moved distance and time. Speed is distance / (time × 2), kept at least 20
        /// and, outside small-picture mode, at most 1000. The fling lasts 0.5 × speed / 1000 s: 300
        /// units in 0.1 s gives 1500, capped to 1000, which lasts 0.5 s.
        /// </summary>
        public void SetLerpMove(Vector3 vMove,float fTime)
        {
            bAutoMove = false;
            bMovelerp = true;
            vDir = vMove;
            fSpeed = vMove.magnitude/(fTime*fTimeValue);
            fSpeed = fSpeed < 20 ? 20 : fSpeed;
            if (gamemager.bUseSmallPic)
            {
                fSpeed = fSpeed;
            }
            else
            {
                fSpeed = fSpeed > 1000 ? 1000 : fSpeed;
            }
            fAutoMoveTime = fMaxTime * (fSpeed / 1000f);
            fAutoStartTime = Time.time;
        }
        /// <summary>
        /// Fling from a drag vector. Speed is the scaled drag length divided by zoom, capped at
        /// 400, mapped onto 0 to 15, and kept at least 12. A length of 200 at scale 1 gives 7.5,
        /// which becomes 12.
        /// </summary>
        public void SetLerpMove(Vector3 vLen, Vector3 vMoveDir)
        {
            bAutoMove = false;
            bMovelerp = true;
            vMoveDir.x *= gamemager.fCurW;
            vMoveDir.y *= gamemager.fCurH;
            vDir = vLen;
            float value = vMoveDir.magnitude / fScale > 400f ? 400f : vMoveDir.magnitude / fScale;
            value = value / 400f * 15f;
            fSpeed = value;
            fSpeed = fSpeed < 12 ? 12 : fSpeed;
            // The fling runs fMaxTime from now.
            fAutoMoveTime = fMaxTime;
            fAutoStartTime = Time.time;
        }
        /// <summary>
        /// Stops any move. If one was running, it checks the view without forcing a send.
        /// </summary>
        public void StopMove()
        {
            if (bAutoMove || bMovelerp)
            {
                CheckViewPos();
            }
            bAutoMove = false;
            bMovelerp = false;
        }
        /// <summary>
        /// Same as StopMove, but the check is forced, so the current cell is sent even without
        /// enough travel.
        /// </summary>
        public void StopCheckMove()
        {
            if (bAutoMove || bMovelerp)
            {
                CheckViewPos(true);
            }
            bAutoMove = false;
            bMovelerp = false;
        }
        /// <summary>
        /// Fills vCurUV for one tile: the four points of tile nUVIndex from SetOrignalUV are
        /// arranged by the four indexes MathScr decodes from nType.
        /// </summary>
        public void SetCurUV(byte nUVIndex, byte nType = 0)
        {
            Vector2[] vTileUV=GetUVArrayByIndex(nUVIndex);
            nUvIndex = nUVIndex;
            int[] nTypeList = new int[4];
            MathScr.PareseRecordNumToIndex(nType, ref nTypeList);
            MathScr.SetUVByIndex(vTileUV, nTypeList, ref vCurUV);
            nUvType = nType;
        }
        /// <summary>
        /// Returns the four UV points of a tile, or null when the index is past the parsed table.
        /// </summary>
        public Vector2[] GetUVArrayByIndex(int nIndex)
        {
            if (nIndex > OrignalUVList.Count - 1)
            {
                return null;
            }
            return OrignalUVList[nIndex];
        }
        /// <summary>
        /// Sets zoom and recomputes the camera limits so the 720 by 1280 view never leaves the map.
        /// On a 3600-wide map, scale 1 allows x from -1440 to 1440, and scale 0.5 allows -1080 to
        /// 1080. The march view is told the new scale.
        /// </summary>
        public void SetScale(float fValue)
        {
            if (WorldTrans == null)
                return;
            fScale = fValue;
            vLimitW = new Vector2(vMapSize.x*0.5f - 360f / fScale, -vMapSize.x*0.5f + 360f / fScale);
            vLimitH = new Vector2(vMapSize.y*0.5f - 640f / fScale, -vMapSize.y*0.5f + 640f / fScale);
            WorldTrans.parent.localScale = Vector3.one * fScale;
            bRecoveScale = false;
            marchmager.SetCamerRect(fScale);
        }
        private GameObject SelObj;
        /// <summary>
        /// Tap on a building picture. The parent is named
        /// "&lt;type&gt;_&lt;position&gt;_&lt;x&gt;_&lt;y&gt;", so "city_10250_10_20" selects
        /// position 10250. The marker flashes 80 units below the building, and then the building
        /// panel opens.
        /// </summary>
        public void BuildCallBack(GameObject obj, Vector3 pos)
        {
            bAutoMove = false;
            SelObj = obj.transform.parent.gameObject;
            int nBuildPos = int.Parse(SelObj.name.Split('_')[1]);
            SelData = GetBuild(nBuildPos);
            if (SelData == null)
                return;
            selobj.transform.parent.name = obj.name;
            Vector3 vCurPos = obj.transform.localPosition;
            vCurPos.z = -10f;
            vCurPos.y-=80f;
            ClickGround(vCurPos, "ClickBuildToCallUI");
        }
        private BuildData SelData = null;
        /// <summary>
        /// Opens the panel for the selected building 0.2 s after the tap. During the world guide, a
        /// tap on the player's own city opens nothing.
        /// </summary>
        private IEnumerator ClickBuildToCallUI()
        {
            if (SelObj == null || SelData == null)
                yield break;
            int nPos =SelData.nPos;
            if (GuideScr != null && GuideScr.bGuideWorld && nPos == nMePos)
            {
                yield return 0;
            }
            else if (SelData != null)
            {
                yield return new WaitForSeconds(0.2f);
                Util.CallGlobalMethod("openWildOpPanel", SelData.nX, SelData.nY, SelObj);
            }
        }
        private int nClickX = 0;
        private int nClickY = 0;
        public void GovernmentCallback()
        {
            Util.CallGlobalMethod("click_goverment");
            Util.Log("Click govenment");
        }
        /// <summary>
        /// Tap on the land map panel. Lua supplies the mesh of the tapped part, and the diamond
        /// under the point is looked up in it.
        /// </summary>
        public void ClickLandMapCallBack(Vector3 vPt, Vector3 vPos, Transform parent)
        {
            object[] curobj = Util.CallMethod("panel_landmap", "getmapbyname", parent.name);
            if (curobj != null && curobj.Length > 0)
                CaclusteLandMapPos(vPt, vPos, (MeshFilter)curobj[0]);
        }
        /// <summary>
        /// Tap on a piece of ground. It turns the hit point into a cell, ignores blocked cells, and
        /// then selects the building at that cell or else flashes the marker on the empty cell and
        /// opens the wild panel for it.
        /// </summary>
        public void GroundCallBack(Vector3 vPt, Vector3 vPos, Transform parent)
        {
            bAutoMove = false;
            nClickX = 0;
            nClickY = 0;
            Vector3 vPtPos;
            CacluateBuildPos(vPt, vPos, GetDataInMapArray(parent), out nClickX, out nClickY, out vPtPos);
            int nPos = nClickY * 512 + nClickX;
            // Position 0 is also the result when no diamond was hit, so cell (0, 0) counts as no
            // hit.
            if (nPos == 0 || ObstacleList.Contains(nPos))
                return;
            SelData = GetBuild(nPos);
            if (SelData != null)
            {
                SelObj = SelData.BuildObj;
                Vector3 vCurPos = SelData.BuildObj.transform.localPosition;
                vCurPos.z = -10f;
                vCurPos.y -= 80f;
                ClickGround(vCurPos, "ClickBuildToCallUI");
            }
            else
            {
                vPtPos = MathScr.CacluateVectorByBuild(nClickX, nClickY, 144f, 71.111115f, vOrignalPos);
                selobj.transform.parent.name = nClickX + "_" + nClickY;
                vPtPos.z = -10f;
                ClickGround(vPtPos, "ClickGroudToCallUI");
            }
        }
        /// <summary>
        /// Flashes the selection marker. Every 0.1 s starting at fDelay, the alpha fades
        /// alternately to 150/255 and to 0, nLoop times; one more fade to 0 then hides the marker.
        /// With 4 loops and no delay the last fade starts at 0.4 s. iTween.Stop first cancels any
        /// flash still running.
        /// </summary>
        private void ClickGround(Vector3 vPos,string strcompletefun, int nLoop = 4, float fDelay = 0)
        {
            selobj.transform.parent.localPosition = vPos;
            selobj.transform.parent.gameObject.SetActive(true);
            selobj.transform.parent.SetAsFirstSibling();
            Color tempcol = selobj.color;
            tempcol.a = 1f;
            iTween.Stop(selobj.gameObject);
            float fvalue = 150 / 255f;
            for (int i = 0; i < nLoop; i++)
            {
                iTween.FadeTo(selobj.gameObject, iTween.Hash("alpha", i % 2 == 0 ? fvalue : 0f, "time", 0.1f, "delay", 0.1f * i + fDelay));
            }
            // The panel coroutine starts right away and waits 0.2 s by itself, so the panel opens
            // during the flash.
            if (strcompletefun != string.Empty)
                StartCoroutine(strcompletefun);
            iTween.FadeTo(selobj.gameObject, iTween.Hash("alpha", 0, "time", 0.1f, "delay", 0.1f * nLoop + fDelay, "oncomplete", "ShowSelGroundPicComplete", "oncompletetarget", this.gameObject));
        }
        /// <summary>
        /// Opens the wild panel for the tapped empty cell after 0.2 s.
        /// </summary>
        private IEnumerator ClickGroudToCallUI()
        {
            yield return new WaitForSeconds(0.2f);
            Util.CallGlobalMethod("openWildOpPanel", nClickX, nClickY);
        }
        private void ShowSelGroundPicComplete()
        {
            selobj.transform.parent.gameObject.SetActive(false);
        }
        /// <summary>
        /// Tap on a city's captive icon. The object's own name holds the position, which selects
        /// the building whose prisoner list is opened.
        /// </summary>
        public void ClickCaptiveHeroBtn(GameObject obj)
        {
            bAutoMove = false;
            SelObj = obj.transform.gameObject;
            int nBuildPos = int.Parse(SelObj.name.Split('_')[1]);
            SelData = GetBuild(nBuildPos);
            if (SelData == null)
                return;
            Util.CallMethod("panel_wild_prison_list", "InitData", SelData.nX, SelData.nY);
        }
        /// <summary>
        /// Finds the diamond under the point in a land map mesh using the same corner test as
        /// CacluateLand. It reports the diamond's index and a vector from its top vertex's x and y
        /// and its left vertex's z to Lua.
        /// </summary>
        public void CaclusteLandMapPos(Vector3 hitPoint, Vector3 vHitPos, MeshFilter filter)
        {
            Vector3[] vertlist = filter.mesh.vertices;
            Vector3[] vList = new Vector3[4];
            Vector3 vPt = hitPoint;
            vPt.x -= vHitPos.x;
            vPt.y -= vHitPos.y;
            int ngroundX = 0;
            for (int i = 0; i < vertlist.Length;i+=6)
            {
                vList[0] = vertlist[i];
                vList[0].y = vList[0].z;
                vList[1] = vertlist[i+2];
                vList[1].y = vList[1].z;
                vList[2] = vertlist[i + 1];
                vList[2].y = vList[2].z;
                vList[3] = vertlist[i + 4];
                vList[3].y = vList[3].z;
                if (MathScr.IsInRect(vList, vPt, 144f))
                {
                    Util.CallMethod("panel_landmap", "clicklandmapcallback", ngroundX, new Vector3(vertlist[i].x,vertlist[i].y,vertlist[i+2].z));
                    break;
                }
                ngroundX++;
            }
        }
        /// <summary>
        /// Adds a diamond index under a piece key and an alliance id. The colour is stored when the
        /// alliance first appears on that piece and is not changed by later calls.
        /// </summary>
        private void AddLandDataToList(MapData data, int nIndex, int nID,Color Col)
        {
            int nKey = data.nY * nMaxArrayX + data.nX;
            if (LandDataList.ContainsKey(nKey))
            {
                Dictionary<int, AllianceLand> curlist = LandDataList[nKey];
                if (curlist.ContainsKey(nID))
                {
                    curlist[nID].IndexList.Add(nIndex);
                }
                else
                {
                     AllianceLand curdata=new AllianceLand();
                     curdata.nAllianceID = nID;
                     curdata.col = Col;
                     curdata.IndexList.Add(nIndex);
                     curlist.Add(nID, curdata);
                }
            }
            else
            {
                Dictionary<int, AllianceLand> curlist=new Dictionary<int,AllianceLand>();
                AllianceLand curdata = new AllianceLand();
                curdata.nAllianceID = nID;
                curdata.col = Col;
                curdata.IndexList.Add(nIndex);
                curlist.Add(nID, curdata);
                LandDataList.Add(nKey, curlist);
            }
        }
        /// <summary>
        /// Returns the diamond index under the point in window piece (x, y), or -1 when the piece
        /// is outside the window or no diamond contains the point.
        /// </summary>
        private int GetFirstPt(Vector3 vPos, int nMapX,int nMapY, out MapData data)
        {
            data = GetDataInMapArray(nMapX,nMapY);
            if (data == null)
            {
                return -1;
            }
            int nIndex = CacluateLand(vPos, data.MapTrans.localPosition, data);
            return nIndex;
        }
        /// <summary>
        /// Claims four diamonds for one land cell: the diamond under the point, the two in the next
        /// row down that touch it, and the one two rows down in the same column. Together they form
        /// a diamond twice the size. Parts that cross into a piece outside the window are left out.
        /// </summary>
        private void SetLand(Vector3 vPos, int nMapX, int nMapY, int id, Color col)
        {
            MapData data=GetDataInMapArray(nMapX,nMapY);
            if (data == null)
            {
                return;
            }
            Vector3 vCurPos = vPos;
            // The point is moved 10 units up before the lookup.
            vCurPos.y += 10;
            int nCurMapPosX = nMapX;
            int nCurMapPosY = nMapY;
            int nIndex = GetFirstPt(vCurPos, nCurMapPosX, nCurMapPosY, out data);
            // When the point lies in none of this piece's diamonds, the eight pieces around it are
            // tried in turn.
            if (nIndex == -1)
            {
                for (int i = nMapX - 1; i < nMapX + 2; i++)
                {
                    for (int n = nMapY - 1; n < nMapY + 2; n++)
                    {
                        if (i == nMapX && n == nMapY)
                            continue;
                        nCurMapPosX = i;
                        nCurMapPosY = n;
                        nIndex = GetFirstPt(vCurPos, nCurMapPosX, nCurMapPosY, out data);
                        if (nIndex != -1)
                        {
                            break;
                        }
                    }
                    if (nIndex != -1)
                    {
                        break;
                    }
                }
            }
            if (nIndex == -1)
            {
                return;
            }
            nMapX = nCurMapPosX;
            nMapY = nCurMapPosY;
            AddLandDataToList(data, nIndex, id, col);
            // Diamond index k is at row k / 5 and column k % 5, so 37 is row 7, column 2.
            int nY = nIndex / 5;
            int nX = nIndex % 5;
            int nTempXPos = nX;
            int nNextIndex = -1;
            int nTempXOfTop = nX;
            int ntempYPos = nY+1;
            int ntempYPos1 = nY + 1;
            int ntempYpos2 = ntempYPos + 1;
            // A piece has 36 rows, 0 to 35. A row past 35 continues in the piece below, row 36 as
            // row 0 and row 37 as row 1. That piece may be outside the window, and then this cell
            // is skipped.
            if (ntempYpos2 > 35)
            {
                data = GetDataInMapArray(nMapX, nMapY +1);
                ntempYpos2 -= 36;
            }
            if (data != null)
            {
                nIndex = ntempYpos2 * 5 + nTempXOfTop;
                AddLandDataToList(data, nIndex, id, col);
            }
            // Even rows sit 72 right of odd rows, so from an even row the lower-right neighbour is
            // one column up in the next row, and from an odd row the lower-left neighbour is one
            // column down.
            if (nY % 2 == 0)
            {
                nNextIndex = nX+1;
            }
            else
            {
                nNextIndex = nX - 1;
            }
            if (ntempYPos1 > 35)
            {
                data = GetDataInMapArray(nMapX, nMapY+1);
                ntempYPos1 = 0;
            }
            else
            {
                data = GetDataInMapArray(nMapX, nMapY);
            }
            if (data != null)
            {
                nIndex = ntempYPos1 * 5 + nTempXPos;
                AddLandDataToList(data, nIndex, id, col);
            }
            // The neighbour column can fall off either side of the piece. Column 5 becomes column
            // 0 of the piece to the right, and column -1 becomes column 4 of the piece to the
            // left. Its row 36 is row 0 of the piece below.
            int nNextMapY = nMapY;
            if (ntempYPos > 35)
            {
                nNextMapY = nMapY + 1;
                ntempYPos = 0;
            }
            if (nNextIndex > 4)
            {
                data = GetDataInMapArray(nMapX + 1, nNextMapY);
                if (data != null)
                {
                    nNextIndex = 0;
                    nIndex = ntempYPos * 5 + nNextIndex;
                    AddLandDataToList(data, nIndex, id, col);
                }
            }
            else if (nNextIndex < 0)
            {
                data = GetDataInMapArray(nMapX - 1, nNextMapY);
                if (data != null)
                {
                    nNextIndex = 4;
                    nIndex = ntempYPos * 5 + nNextIndex;
                    AddLandDataToList(data, nIndex, id, col);
                }
            }
            else
            {
                 data = GetDataInMapArray(nMapX, nNextMapY);
                 if (data != null)
                 {
                    nIndex = ntempYPos * 5 + nNextIndex;
                    AddLandDataToList(data, nIndex, id, col);
                 }
            }
        }
        /// <summary>
        /// Finds which diamond of a piece contains the point. The point is made relative to the
        /// piece, and each diamond's top, left, bottom and right corners are tested. Returns the
        /// diamond index (row * 5 + column) or -1.
        /// </summary>
        public int CacluateLand(Vector3 vPt, Vector3 vMapPos, MapData data)
        {
            Vector3[] vertlist = data.MapMesh.vertices;
            Vector3[] vList = new Vector3[4];
            Vector3 vPt1 = vPt;
            vPt1.x -= vMapPos.x;
            vPt1.y -= vMapPos.y;
            int ngroundX = 0;
            for (int i = 0; i < data.MapMesh.vertexCount; i += 6)
            {
                // The pieces are rotated 270 degrees about X in CreateMap, so a vertex's z is its
                // height on screen and is moved into y for the test.
                vList[0] = vertlist[i];
                vList[0].y = vList[0].z;
                vList[1] = vertlist[i + 2];
                vList[1].y = vList[1].z;
                vList[2] = vertlist[i + 1];
                vList[2].y = vList[2].z;
                vList[3] = vertlist[i + 4];
                vList[3].y = vList[3].z;
                if (MathScr.IsInRect(vList, vPt1, 144f))
                {
                    return ngroundX;
                }
                ngroundX++;
            }
            return -1;
        }
        /// <summary>
        /// Finds the tapped diamond in a piece and turns it into a cell through
        /// MathScr.GetBuildPos. The outputs stay at zero when no diamond or no cell is found.
        /// </summary>
        public void CacluateBuildPos(Vector3 hitPoint, Vector3 vHitPos, MapData data, out int ngroundX, out int ngroundY,out Vector3 vBuildPos)
        {
            Vector3[] vertlist = data.MapMesh.vertices;
            Vector3[] vList = new Vector3[4];
            Vector3 vPt = hitPoint;
            vPt.x -= vHitPos.x;
            vPt.y -= vHitPos.y;
            int nIndex = 0;
            ngroundX = 0;
            ngroundY = 0;
            vBuildPos = Vector3.zero;
            // The loop index advances only when the point is outside the current diamond. A hit
            // always ends the search; outside the map's cells it leaves 0, 0.
            for (int i = 0; i < data.MapMesh.vertexCount; )
            {
                vList[0] = vertlist[i];
                vList[0].y = vList[0].z;
                vList[1] = vertlist[i + 2];
                vList[1].y = vList[1].z;
                vList[2] = vertlist[i + 1];
                vList[2].y = vList[2].z;
                vList[3] = vertlist[i + 4];
                vList[3].y = vList[3].z;
                if (MathScr.IsInRect(vList, vPt, 144f))
                {
                    int nMapPosX = data.nX;
                    int nMapPosY = data.nY;
                    Debug.Log("Sel MapX :" + nMapPosX + "MapY:" + nMapPosY);
                    int nNodePosX = nIndex % nNodeX;
                    int nNodePosY = nIndex / nNodeX;
                    // Map-wide diamond number, counting 5 × nMaxMapX diamonds per row. On a 5-wide
                    // map, piece (1, 2) with diamond 37 gives 2×36×25 + 7×25 + 2 + 5 = 1982.
                    int nChildCount = nMapPosY * nNodeX * nNodeY * nMaxMapX  + nNodeX * nMaxMapX* nNodePosY + nNodePosX +nNodeX*nMapPosX;
                    Debug.Log("Sel nChildCount :" + nChildCount);
                    int nMaxCount = 0;
                    if (MathScr.GetBuildPos(144f, 71.111115f, nChildCount, nNodeX*nMaxMapX, nNodeY*nMaxMapY, data.MapTrans.localPosition, vList,out vBuildPos,out nMaxCount))
                    {
                        // A returned count of 1982 on a 5-wide map would give y = 1982 / 25 / 2 =
                        // 39 and x = 1982 % 25 = 7.
                        ngroundY = nMaxCount / (nNodeX*nMaxMapX )/2;
                        ngroundX = nMaxCount%(nNodeX*nMaxMapX);
                        break;
                    }
                    break;
                }
                else
                {
                    i += 6;
                    nIndex++;
                }
            }
        }
        private bool bScale = false;
        private float fAutoMoveValue=1;
        private float fNextScale = 2f;
        public int nTestMoveX = 0;
        public int nTestMoveY = 0;
        public bool bGoToPos = false;
        /// <summary>
        /// Drives one motion per frame, in priority order: an auto move (with optional zoom), a
        /// fling, a zoom alone, and then a deferred building refresh. Each motion snaps to its end
        /// state and runs the view check once its time is up.
        /// </summary>
        private void Update()
        {
            // Inspector hook: setting bGoToPos jumps once to nTestMoveX, nTestMoveY.
            if (bGoToPos)
            {
                bGoToPos = false;
                GoToPos(nTestMoveX,nTestMoveY,true);
            }
            if (bAutoMove)
            {
                float fPassTime=(Time.time-fAutoStartTime);
                // Progress from 0 to 1 over fAutoMoveTime. Past 1 the move is finished.
                fAutoMoveValue = fPassTime/ fAutoMoveTime;
                if (fAutoMoveValue > 1f)
                {
                    if (bScale)
                    {
                        bScale = false;
                        SetScale(fNextScale);
                    }
                    // At the end the final position goes through SetMapPos with decorations
                    // updated, and the forced check sends the new cell.
                    if (bMoveChangeMap)
                    {
                        SetMapPos(vAutoDest);
                    }
                    else
                    {
                        MapTrans.localPosition = vAutoDest;
                    }
                    bMoveChangeMap = true;
                    bAutoMove = false;
                    bFingerUp = true;
                    CheckViewPos(bFingerUp);
                    return;
                }
                else if (fAutoMoveValue > 0f)
                {
                    Vector3 vlerp = Vector3.Lerp(vecAutoStart, vAutoDest, fAutoMoveValue);
                    // During the move the decoration update is skipped each frame and done once at
                    // the end.
                    if (bMoveChangeMap)
                    {
                        SetMapPos(vlerp,true,false,false);
                    }
                    else
                    {
                        MapTrans.localPosition = vlerp;
                    }
                    if (bScale)
                    {
                        float fTemp = Mathf.Lerp(fStartScale, fNextScale, fAutoMoveValue);
                        SetScale(fTemp);
                    }
                }
            }
            else if (bMovelerp)
            {
                // Fling: the camera keeps moving along vDir at a speed that decays from fSpeed as
                // the fling ages.
                float fPassTime = (Time.time - fAutoStartTime);
                fAutoMoveValue = fPassTime / fAutoMoveTime;
                if (fAutoMoveValue > 1f)
                {
                    // At the end the window and decorations are settled at the last position, and
                    // the cell is reported.
                    bMovelerp = false;
                    CheckViewPos();
                    SetMapPos(MapTrans.localPosition);
                    return;
                }
                else
                {
                    // Near the end or once slow, the throttled check lets the new cell be sent
                    // before the fling stops.
                    if (fAutoMoveValue > 0.8f)
                    {
                        CheckViewPosByTime();
                    }
                    float fExtern = MathScr.easeOutQuad(fSpeed, 0f, fAutoMoveValue);
                    if (fExtern < fMinspeed)
                    {
                        CheckViewPosByTime();
                    }
                    Vector3 vPos = MapTrans.localPosition;
                    vPos += vDir.normalized * fExtern*Time.deltaTime;
                    vPos.z = MapTrans.localPosition.z;
                     SetMapPos(vPos,true,false,false);
                }
            }
            else if (bScale)
            {
                float fPassTime = (Time.time - fAutoStartTime);
                fAutoMoveValue = fPassTime / fAutoMoveTime;
                if (fAutoMoveValue > 1f)
                {
                    bScale = false;
                    SetScale(fNextScale);
                    return;
                }
                float fTemp = Mathf.Lerp(fStartScale, fNextScale, fAutoMoveValue);
                SetScale(fTemp);
            }
            else if (bDelayRefreshMap)
            {
                bDelayRefreshMap = false;
                RefreshBuildData();
            }
        }
        /// <summary>
        /// True while an auto move runs.
        /// </summary>
        public bool IsAutoMove()
        {
            return bAutoMove;
        }
        private void OnDestroy()
        {

        }
        /// <summary>
        /// One window slot: the piece transform, its column and row, its piece index and its own
        /// mesh. InitData copies these references, so two slots can point at the same transform and
        /// mesh.
        /// </summary>
        public class MapData
        {
            public Transform MapTrans;
            public int nX;
            public int nY;
            public int nMapPos;
            public Mesh MapMesh;
            public MapData()
            {

            }
            /// <summary>
            /// Copies all fields from another slot. FormatImageArray uses it to move data between
            /// slots and the snapshot.
            /// </summary>
            public void InitData(MapData data)
            {
                MapTrans = data.MapTrans;
                nX = data.nX;
                nY = data.nY;
                nMapPos = data.nMapPos;
                MapMesh = data.MapMesh;
            }
        }
        /// <summary>
        /// A decoration record queued for creation, together with the piece dictionary it will be
        /// stored in.
        /// </summary>
        private class NewSceneObjData
        {
            public SceneObjData data;
            public Dictionary<int, SceneObjData> dataList;
        }
        /// <summary>
        /// Loads tile bundle WorldMap&lt;n&gt;, decodes it from Base64, and splits it into two-byte
        /// records, 180 per piece, stored under consecutive piece indexes starting at n × nMaxMapX
        /// × 2. On a 5-wide map, bundle 1 starts at piece 10. If that first piece is already
        /// stored, the bundle is not parsed again.
        /// </summary>
        public void LoadMapConfigByIndex(int nIndex,Action call=null)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Get, "WorldMap" + nIndex, null, null, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    if (call != null)
                    {
                        call();
                    }
                    return;
                }
                int nCurY = nIndex * (nMaxMapX * 2);
                if (MapRecordList.ContainsKey(nCurY))
                {
                    if (call != null)
                    {
                        call();
                    }
                    return;
                }
                TextAsset map = ab.LoadAsset<TextAsset>("WorldMap" + nIndex);
                if (map != null)
                {
                    string strResults = System.Text.Encoding.UTF8.GetString(map.bytes);
                    byte[] bDataByte = System.Convert.FromBase64String(strResults);
                    List<byte[]> nDatalist = new List<byte[]>();
                    int nMaxNode = nNodeX*nNodeY;
                    // A final group of fewer than 180 records is not stored.
                    for (int i = 0; i < bDataByte.Length;)
                    {
                        byte[] nTemp = new byte[2];
                        nTemp[0] = bDataByte[i++];
                        nTemp[1] = bDataByte[i++];
                        nDatalist.Add(nTemp);
                        if (nDatalist.Count == nMaxNode)
                        {
                            AddMapData(nCurY, nDatalist);
                            nCurY++;
                            nDatalist = new List<byte[]>();
                        }
                    }
                    // The bundle's data is released once its records are stored.
                    dbmager.RemoveBundleData("WorldMap" + nIndex);
                    if (call != null)
                    {
                        call();
                    }
                }
            }, true);
        }
        /// <summary>
        /// Picks the bundle for a piece: row = index / nMaxMapX, bundle = row / 2. Piece 17 on a
        /// 5-wide map is row 3, bundle 1.
        /// </summary>
        private void LoadMapConfigData(int nPos, Action call = null)
        {
            int nY = nPos / nMaxMapX;
            int nIndex = nY / 2;
            LoadMapConfigByIndex(nIndex, call);
        }
        /// <summary>
        /// The first records stored for a piece are kept, and later ones for the same index are
        /// ignored.
        /// </summary>
        private void AddMapData(int nPos,List<byte[]> DataList)
        {
            if (!MapRecordList.ContainsKey(nPos))
            {
                MapRecordList.Add(nPos, DataList);
            }
        }
        /// <summary>
        /// Writes the UVs of every diamond of a piece from its tile records: record n fills
        /// vertices 6n to 6n + 5. A short list is padded to 180 with tile 0, type 0, and the
        /// padding is stored in the list itself.
        /// </summary>
        private void SetMapUV(List<byte[]> ByteData,Mesh CurMesh)
        {
            if (CurMesh == null)
                return;
            Vector2[] uvs = CurMesh.uv;
            int nMaxNode = nNodeX * nNodeY;
            int n = 0;
            for (n = 0; n < ByteData.Count; n++)
            {
                byte[] nCurData = ByteData[n];
                SetCurUV(nCurData[0], nCurData[1]);
                int curuvs = n * 6;
                for (int j = 0; j < 6; j++)
                {
                    uvs[curuvs++] = vCurUV[j];
                }
            }
            for (; n < nMaxNode;n++)
            {
                byte[] nCurData = new byte[2];
                nCurData[0]= 0;
                nCurData[1]=0;
                ByteData.Add(nCurData);
                SetCurUV(nCurData[0], nCurData[1]);
                int curuvs = n * 6;
                for (int j = 0; j < 6; j++)
                {
                    uvs[curuvs++] = vCurUV[j];
                }
            }
            CurMesh.uv = uvs;
        }
        /// <summary>
        /// Applies stored tiles to the mesh, or loads the piece's bundle first and applies them
        /// when it arrives.
        /// </summary>
        private void SetSigleMapData(int nPos,Mesh CurMesh)
        {
            if (MapRecordList.ContainsKey(nPos))
            {
                SetMapUV(MapRecordList[nPos], CurMesh);
            }
            else
            {
                LoadMapConfigData(nPos, () => {
                    if (MapRecordList.ContainsKey(nPos))
                    {
                        SetMapUV(MapRecordList[nPos], CurMesh);
                    }
                });
            }
        }
        /// <summary>
        /// Parses the decoration config into SceneDataList. Each 10-byte record is x, y, width,
        /// height and picture number, all ushort. The view position and the piece come from the
        /// cell, and the records are grouped by piece index. Decorations are then placed if any
        /// records were read.
        /// </summary>
        private void LoadSceneBuildData()
        {
            LoadSceneBuildConfig((byte[] bytedata) => {
                if (bytedata == null)
                    return;
                // Each load replaces the records, so a second callback does not add them twice.
                SceneDataList.Clear();
                bytedata = System.Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(bytedata));
                int nCount = bytedata.Length;
                int nIndex = 0;
                while (nIndex < nCount)
                {
                    ushort nPosX = MathScr.ByteToUshort(bytedata, nIndex);
                    nIndex += 2;
                    ushort nPosY = MathScr.ByteToUshort(bytedata, nIndex);
                    nIndex += 2;
                    SceneObjData newdata = new SceneObjData();
                    newdata.vPos = MathScr.CacluateVectorByBuild(nPosX, nPosY, 144f, 71.111115f, vOrignalPos);
                    MathScr.GetMapArrayPos(newdata.vPos, vOrignalPos, out newdata.nMapX, out newdata.nMapY);
                    newdata.nX = nPosX;
                    newdata.nY = nPosY;
                    // Same 512 stride as building cells: x 100 and y 40 give 20580.
                    newdata.nArrayPos = nPosY * 512 + nPosX;
                    newdata.fW = MathScr.ByteToUshort(bytedata, nIndex);
                    nIndex += 2;
                    newdata.fH = MathScr.ByteToUshort(bytedata, nIndex);
                    nIndex += 2;
                    newdata.strPicName = MathScr.ByteToUshort(bytedata, nIndex).ToString();
                    nIndex += 2;
                    // Piece index with the same nMaxMapX stride as MapArray, so SetSceneObj can
                    // look records up by window slot.
                    newdata.nMapPos = newdata.nMapY * nMaxMapX + newdata.nMapX;
                    if (SceneDataList.ContainsKey(newdata.nMapPos))
                    {
                        SceneDataList[newdata.nMapPos].Add(newdata);
                    }
                    else
                    {
                        List<SceneObjData> curlist = new List<SceneObjData>();
                        curlist.Add(newdata);
                        SceneDataList.Add(newdata.nMapPos, curlist);
                    }
                }
                if (SceneDataList.Count > 0)
                {
                    SetSceneObj();
                }
            });
        }
        /// <summary>
        /// Loads the decorations one second after the first window is ready.
        /// </summary>
        private IEnumerator LoadAllMapConfigData(int nPos1,int nPos2)
        {
            yield return new WaitForSeconds(1f);
            LoadSceneBuildData();
            yield return 0;
        }
        /// <summary>
        /// Builds the window on first entry. The camera is placed on the player's city when known,
        /// nine clones of the template piece are laid out around the camera's piece and recorded
        /// with their indexes, and LoadMapByFirst then fills their tiles.
        /// </summary>
        public  void CreateMap()
        {
            MapTrans.localPosition = Vector3.zero;
            if (nMePosY!=-1&&nMePosX != -1)
            {
                nMePos = MathScr.CoverArrayPosToPos(nMaxArrayX, nMaxArrayY, nMePosX, nMePosY);
                vMeWorldPos = MathScr.CacluateVectorByBuild(nMePosX, nMePosY, 144, 71.111115f, vOrignalPos);
                MapTrans.localPosition = vMeWorldPos;
                nMoveX = nMePosX;
                nMoveY = nMePosY;
            }
            MathScr.GetArrayPos(MapTrans.localPosition, vMapSize, 720f, 1280f, out nCenterX, out nCenterY);
            int nCurCenterIndex_X = nCenterX-1;
            int nCurCenterIndex_Y =nCenterY-1;
            float fTempX = vOrignalPos.x + nCurCenterIndex_X * 720f+360f;
            float fTempY = vOrignalPos.y - nCurCenterIndex_Y * 1280f-640f;
            for (int n = 0; n < 3; n++)
            {
                for (int i = 0; i < 3; i++)
                {
                    GameObject obj = Instantiate(MapCode.gameObject);
                    obj.transform.SetParent(MapCode.parent,false);
                    obj.transform.localScale = Vector3.one;
                    // The clones are turned 270 degrees about X, which puts the mesh's x/z plane
                    // on screen with z as the on-screen height.
                    obj.transform.localEulerAngles = new Vector3(270, 0f, 0f);
                    obj.transform.localPosition = new Vector3(fTempX+i*720f, fTempY-n*1280f, 0f);
                    MeshFilter mesbase = Util.Get<MeshFilter>(obj.transform, "Plane");
                    MapArray[n*3+i].MapTrans = obj.transform;
                    MapArray[n * 3 + i].nX = nCurCenterIndex_X + i;
                    MapArray[n * 3 + i].nY = nCurCenterIndex_Y + n;
                    // Reading mesh gives each clone its own mesh instance, so UV and colour writes
                    // for one piece don't change the others.
                    MapArray[n*3+i].MapMesh = mesbase.mesh;
                    MapArray[n * 3 + i].nMapPos = MapArray[n * 3 + i].nY * nMaxMapX + MapArray[n * 3 + i].nX;
                    obj.name = MapArray[n * 3 + i].nX + "_" + MapArray[n * 3 + i].nY;
                    MapArrayBackUp[n * 3 + i].InitData(MapArray[n * 3 + i]);
                    obj.SetActive(true);
                }
            }
            // The tile UVs are filled by the coroutine once the bundles of the window's top and
            // bottom rows have loaded.
            StartCoroutine(LoadMapByFirst());
        }
    }
}
