/*
 * Owns one LuaState. InitLuaBundle creates it, adds the Lua folder as a search path and hands over
 * to the update check. InitStart later starts the state, registers the bindings, runs Main.lua and
 * calls its Main function. CallFunction, LuaGC and Close each do nothing, or return null, when
 * there is no state.
 */
using UnityEngine;
using LuaInterface;

namespace LuaFramework
{
    /// <summary>
    /// Runs the game's Lua: files from Application.dataPath + "/Lua" (AppConst.LuaBundleMode off).
    /// </summary>
    public class LuaManager : Base
    {
        private LuaState lua;

        /// <summary>
        /// 初始化Lua加载器，然后开始检查更新
        /// </summary>
        public void InitLuaBundle()
        {
            lua = new LuaState();
            lua.AddSearchPath(Application.dataPath + "/Lua");
            // The state is not started yet, so InitStart must run after the update check.
            gamemager.StartCheckUpdate();
        }

        public void InitStart()
        {
            lua.Start();
            DataConver.Register(lua, AppFacade.Instance);
            DataConver.Init();
            lua.DoFile("Main.lua");
            // Main is a global function defined by Main.lua, which the line above runs.
            CallFunction("Main");
        }

        public void RunGameLua()
        {
            lua.DoFile("Game.lua");
        }

        /// <summary>
        /// The function's results, or null when it does not exist.
        /// </summary>
        public object[] CallFunction(string funcName, params object[] args)
        {
            if (lua == null)
            {
                return null;
            }
            LuaFunction func = lua.GetFunction(funcName);
            if (func == null)
            {
                return null;
            }
            return func.Call(args);
        }

        public void LuaGC()
        {
            if (lua != null)
            {
                lua.Collect();
            }
        }

        public void Close()
        {
            if (lua != null)
            {
                lua.Dispose();
                // Cleared so that later calls see no state instead of using a disposed one.
                lua = null;
            }
        }
    }
}
