/*
 * Gives every subclass one property for each manager, backed by a private cached field. Each
 * getter goes to GetMager with its field and its registered name.
 */
using UnityEngine;
using LuaFramework;

/// <summary>
/// Base of the managers and game components: each manager is looked up once by its registered
/// name and kept; a destroyed one is looked up again.
/// </summary>
public class Base : MonoBehaviour
{
    private GameManager m_GameMgr;
    private CityManager m_CityMgr;
    private MapManager m_MapMgr;
    private MarchManager m_MarchMgr;
    private WarManager m_WarMgr;
    private CacheManager m_CacheMgr;
    private PanelManager m_PanelMgr;
    private DBManager m_DBMgr;
    private LogManager m_LogMgr;
    private UpdateManager m_UpdateMgr;
    private SDKManager m_SDKMgr;
    private MusicManager m_MusicMgr;
    private ImageManger m_ImageMgr;
    private LuaManager m_LuaMgr;

    /// <summary>
    /// Here Object is UnityEngine.Object, whose == reports a destroyed object as null, so a
    /// destroyed manager triggers a fresh lookup. A name that is not registered stays null and is
    /// looked up again on every read.
    /// </summary>
    private static T GetMager<T>(ref T mager, string strName) where T : Object
    {
        if (mager == null)
        {
            mager = AppFacade.Instance.GetManager<T>(strName);
        }
        return mager;
    }

    /// <summary>
    /// The name strings must match the keys in AppFacade.StartUp; the SDK and image managers use
    /// "SDK" and "ImageManager".
    /// </summary>
    protected GameManager gamemager { get { return GetMager(ref m_GameMgr, "GameManager"); } }
    protected CityManager citymager { get { return GetMager(ref m_CityMgr, "CityManager"); } }
    protected MapManager mapManager { get { return GetMager(ref m_MapMgr, "MapManager"); } }
    protected MarchManager marchmager { get { return GetMager(ref m_MarchMgr, "MarchManager"); } }
    protected WarManager Warmager { get { return GetMager(ref m_WarMgr, "WarManager"); } }
    protected CacheManager Cachemager { get { return GetMager(ref m_CacheMgr, "CacheManager"); } }
    protected PanelManager Panelmager { get { return GetMager(ref m_PanelMgr, "PanelManager"); } }
    protected DBManager dbmager { get { return GetMager(ref m_DBMgr, "DBManager"); } }
    protected LogManager Logmager { get { return GetMager(ref m_LogMgr, "LogManager"); } }
    protected UpdateManager UpdateMager { get { return GetMager(ref m_UpdateMgr, "UpdateManager"); } }
    protected SDKManager SDKMager { get { return GetMager(ref m_SDKMgr, "SDK"); } }
    protected MusicManager musicMager { get { return GetMager(ref m_MusicMgr, "MusicManager"); } }
    protected ImageManger imagemager { get { return GetMager(ref m_ImageMgr, "ImageManager"); } }
    protected LuaManager LuaManager { get { return GetMager(ref m_LuaMgr, "LuaManager"); } }
}
