/*
 * Holds static switches and versions for the framework, and per-channel key arrays indexed by the
 * SDK_Type value.
 */
namespace LuaFramework
{
    public class AppConst
    {
        public static bool bUseVelroZoSDK = true;                    //使用渠道SDK与统计
        /// <summary>
        /// The cast stores 2, the Quick channel, so the third entry of each KeyConst array is the
        /// one that applies.
        /// </summary>
        public static int nLoginType = (int)SDK_Type.BINDTYPE_Quick;  //登录渠道
        public static bool UpdateMode = false;                       //更新模式
        public static bool LuaServerMode = false;                    //从服务器读取Lua
        public static bool LuaBundleMode = false;                    //Lua打包模式
        public static string strGameVersion = "1.0.0";
        public static string strDBVersion = "1";
    }

    /// <summary>
    /// Keys of the outside services, one entry for each channel index (SDK_Type).
    /// </summary>
    public class KeyConst
    {
        /// <summary>
        /// Each array holds three entries, for channel values 0 to 2, so a new SDK_Type member
        /// needs an entry added to every array.
        /// </summary>
        public static readonly string[] strBuglyID = { "bugly-jalsavia", "bugly-yijie", "bugly-quick" };
        public static readonly string[] strTalkingDataID = { "talkingdata-jalsavia", "talkingdata-yijie", "talkingdata-quick" };
        public static readonly string[] strTalkingDataChanel = { "jalsavia", "yijie", "quick" };
        public static readonly string[] strMainClass = { "com.game.jalsavia.MainActivity", "com.game.yijie.MainActivity", "com.game.quick.MainActivity" };
    }
}
