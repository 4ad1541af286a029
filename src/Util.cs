/*
 * Static helpers shared across the client. Component lookups walk a child path from whatever
 * object is passed. Log lines go to Unity's console and, on request, to the LogManager for the
 * server report. Lua calls and memory clearing reach the LuaManager, which is fetched by name from
 * AppFacade on every call. Each helper that needs a manager does nothing, or returns null, when
 * that manager is not registered.
 */
using System;
using UnityEngine;
using LuaFramework;

public static class Util
{
    public static GameManager gamemager;

    /// <summary>
    /// 搜索子物体组件：the component on the child at that path, or null.
    /// </summary>
    public static T Get<T>(GameObject go, string subnode) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        // Both the GameObject and the Component forms hand over to the Transform form, so the null
        // and missing-child checks live in one place.
        return Get<T>(go.transform, subnode);
    }

    public static T Get<T>(Transform go, string subnode) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        // subnode is a path relative to go with slashes between levels, e.g. "Bg/Title" finds
        // Title under Bg under go.
        Transform sub = go.Find(subnode);
        if (sub == null)
        {
            return null;
        }
        // A null result means either no child at that path or no T on it; the caller cannot tell
        // which.
        return sub.GetComponent<T>();
    }

    public static T Get<T>(Component go, string subnode) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        return Get<T>(go.transform, subnode);
    }

    public static void Log(string str)
    {
        Debug.Log(str);
    }

    public static void Log(string str, string strTag)
    {
        Debug.Log(strTag + ": " + str);
    }

    /// <summary>
    /// bServer also keeps the line for the server log report; strColor is a rich-text colour tag.
    /// </summary>
    public static void Log(string str, bool bLog, bool bServer = false, string strColor = "")
    {
        if (bLog)
        {
            // With strColor "<color=red>" and str "done" the console shows
            // "<color=red>done</color>"; an empty colour leaves the text as it is.
            Debug.Log(strColor == string.Empty ? str : strColor + str + "</color>");
        }
        if (bServer)
        {
            // The server copy does not depend on bLog and never carries the colour tags.
            LogServer(str);
        }
    }

    public static void LogError(string str)
    {
        Debug.LogError(str);
    }

    public static void LogServer(string str)
    {
        LogManager logmager = AppFacade.Instance.GetManager<LogManager>("LogManager");
        if (logmager != null)
        {
            logmager.AddDataToList("server", str, string.Empty);
        }
    }

    /// <summary>
    /// 执行Lua方法 module.func; null when there is no such function.
    /// </summary>
    public static object[] CallMethod(string module, string func, params object[] args)
    {
        // module "login" and func "Init" become the global path "login.Init".
        return CallGlobalMethod(module + "." + func, args);
    }

    public static object[] CallGlobalMethod(string func, params object[] args)
    {
        LuaManager luamager = AppFacade.Instance.GetManager<LuaManager>("LuaManager");
        if (luamager == null)
        {
            return null;
        }
        return luamager.CallFunction(func, args);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void RemoveData(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// 清理内存：C# and Lua garbage.
    /// </summary>
    public static void ClearMemory()
    {
        // Managed garbage is collected first, so objects it frees no longer hold assets when
        // UnloadUnusedAssets looks for unused ones; Lua's collector runs last.
        GC.Collect();
        Resources.UnloadUnusedAssets();
        LuaManager luamager = AppFacade.Instance.GetManager<LuaManager>("LuaManager");
        if (luamager != null)
        {
            luamager.LuaGC();
        }
    }
}
