// Stand-in for tolua's C# API (LuaInterface). It hands on to NLua (KeraLua's Lua 5.4), which runs
// the Lua. Numbers come back as double, as tolua gives them; C# objects reach Lua through NLua.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LuaCSFunction(IntPtr luaState);

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public class LuaException : Exception
    {
        public LuaException(string msg) : base(msg) { }
        public LuaException(string msg, Exception inner) : base(msg, inner) { }
    }

    public class LuaState : IDisposable
    {
        // The marker a registered function returns first when it failed; the Lua wrapper raises it.
        internal const string ErrorMark = "__tolua_error";
        static Dictionary<IntPtr, LuaState> states = new Dictionary<IntPtr, LuaState>();
        internal NLua.Lua lua;
        List<string> searchPaths = new List<string>();
        List<KeraLua.LuaFunction> keep = new List<KeraLua.LuaFunction>();
        string strModule;

        public LuaState()
        {
            lua = new NLua.Lua();
            lua.DoString("package.path = ''");
            states[lua.State.Handle] = this;
        }

        internal static LuaState Get(IntPtr L)
        {
            LuaState state;
            if (states.TryGetValue(L, out state))
                return state;
            // A coroutine's thread: the state that owns it is the one running.
            foreach (LuaState s in states.Values)
                return s;
            throw new LuaException("no LuaState for this lua_State");
        }

        internal static KeraLua.Lua L(IntPtr L)
        {
            return KeraLua.Lua.FromIntPtr(L);
        }

        /// <summary>Lua's print writes to the engine's log, as tolua's does.</summary>
        public void Start()
        {
            KeraLua.LuaFunction print = (IntPtr ptr) =>
            {
                KeraLua.Lua l = L(ptr);
                StringBuilder str = new StringBuilder();
                for (int i = 1; i <= l.GetTop(); i++)
                    str.Append(i > 1 ? "\t" : string.Empty).Append(l.ToString(i, true));
                UnityEngine.Debug.Log(str.ToString());
                return 0;
            };
            keep.Add(print);
            lua.State.PushCFunction(print);
            lua.State.SetGlobal("print");
        }

        public void AddSearchPath(string fullPath)
        {
            string path = fullPath.Replace('\\', '/').TrimEnd('/');
            if (searchPaths.Contains(path))
                return;
            searchPaths.Add(path);
            string pattern = string.Empty;
            foreach (string p in searchPaths)
                pattern += p + "/?.lua;";
            lua["package.path"] = pattern;
        }

        string FindFile(string fileName)
        {
            string name = fileName.EndsWith(".lua") ? fileName : fileName + ".lua";
            if (File.Exists(name))
                return name;
            foreach (string p in searchPaths)
            {
                string full = Path.Combine(p, name);
                if (File.Exists(full))
                    return full;
            }
            throw new LuaException("cannot open " + fileName + ": no such file in the search path");
        }

        public object[] DoFile(string fileName)
        {
            string path = FindFile(fileName);
            return Convert(Run(() => lua.DoString(File.ReadAllBytes(path), "@" + Path.GetFileName(path))));
        }

        public object[] DoString(string chunk, string chunkName = "LuaState.DoString")
        {
            return Convert(Run(() => lua.DoString(chunk, chunkName)));
        }

        internal static object[] Run(Func<object[]> call)
        {
            try
            {
                return call();
            }
            catch (NLua.Exceptions.LuaException e)
            {
                throw new LuaException(e.Message, e);
            }
        }

        /// <summary>The value at a dotted name, or null when a part of it is missing.</summary>
        object GetPath(string name)
        {
            KeraLua.Lua l = lua.State;
            int top = l.GetTop();
            string[] parts = name.Split('.');
            l.GetGlobal(parts[0]);
            for (int i = 1; i < parts.Length; i++)
            {
                if (!l.IsTable(-1))
                {
                    l.SetTop(top);
                    return null;
                }
                l.GetField(-1, parts[i]);
                l.Remove(-2);
            }
            object obj = lua.Pop();
            l.SetTop(top);
            return obj;
        }

        public LuaFunction GetFunction(string name)
        {
            NLua.LuaFunction f = GetPath(name) as NLua.LuaFunction;
            return f == null ? null : new LuaFunction(this, f);
        }

        /// <summary>Null when the global does not exist or is no table.</summary>
        public LuaTable GetTable(string name)
        {
            NLua.LuaTable t = GetPath(name) as NLua.LuaTable;
            return t == null ? null : new LuaTable(this, t);
        }

        /// <summary>A null name registers the functions that follow as globals.</summary>
        public void BeginModule(string name)
        {
            strModule = name;
            if (name != null)
                lua.DoString(name + " = " + name + " or {}");
        }

        public void EndModule()
        {
            strModule = null;
        }

        public void RegFunction(string name, LuaCSFunction func)
        {
            // Unlike tolua, which registers the C function itself and raises its errors from C,
            // this stub wraps each function in a Lua function; for example, a thrown
            // LuaException("x") clears the stack and returns the marker and "x", and the wrapper
            // turns that into error("x", 2).
            KeraLua.LuaFunction raw = (IntPtr ptr) =>
            {
                KeraLua.Lua l = L(ptr);
                try
                {
                    return func(ptr);
                }
                catch (Exception e)
                {
                    l.SetTop(0);
                    l.PushString(ErrorMark);
                    l.PushString(e is LuaException ? e.Message : e.ToString());
                    return 2;
                }
            };
            keep.Add(raw);
            KeraLua.Lua state = lua.State;
            state.GetGlobal("__tolua_wrap");
            if (state.IsNil(-1))
            {
                state.Pop(1);
                lua.DoString("function __tolua_wrap(f) return function(...) local r = table.pack(f(...)) " +
                    "if r[1] == '" + ErrorMark + "' then error(r[2], 2) end return table.unpack(r, 1, r.n) end end");
                state.GetGlobal("__tolua_wrap");
            }
            state.PushCFunction(raw);
            state.Call(1, 1);
            if (strModule == null)
            {
                state.SetGlobal(name);
                return;
            }
            state.GetGlobal(strModule);
            state.Insert(-2);
            state.SetField(-2, name);
            state.Pop(1);
        }

        /// <summary>The C# object at that stack position, or null with an error text.</summary>
        public object CheckObject(int stackPos, Type type, out string error)
        {
            error = string.Empty;
            object obj = ToObject(lua.State, stackPos);
            if (obj != null && type.IsInstanceOfType(obj))
                return obj;
            error = string.Format("bad argument #{0} (expected {1}, got {2})", stackPos, type.Name, obj == null ? "nil" : obj.GetType().Name);
            return null;
        }

        public string CheckString(int stackPos, out string error)
        {
            error = string.Empty;
            KeraLua.Lua l = lua.State;
            if (l.IsString(stackPos) || l.IsNil(stackPos))
                return LuaDLL.lua_tostring(l.Handle, stackPos);
            error = LuaDLL.ArgError(l, stackPos, "string").Message;
            return null;
        }

        internal object ToObject(KeraLua.Lua l, int stackPos)
        {
            l.PushCopy(stackPos);
            return ToTolua(lua.Pop());
        }

        internal void Push(object obj)
        {
            lua.Push(FromTolua(obj));
        }

        /// <summary>NLua's values as tolua gives them: numbers as double, its tables and functions wrapped.</summary>
        internal object ToTolua(object obj)
        {
            if (obj is long)
                return (double)(long)obj;
            if (obj is NLua.LuaTable)
                return new LuaTable(this, (NLua.LuaTable)obj);
            if (obj is NLua.LuaFunction)
                return new LuaFunction(this, (NLua.LuaFunction)obj);
            return obj;
        }

        /// <summary>Whole doubles go in as Lua integers, so they print as LuaJIT's numbers do.</summary>
        internal object FromTolua(object obj)
        {
            if (obj is double && Math.Floor((double)obj) == (double)obj && Math.Abs((double)obj) < 9.0e15)
                return (long)(double)obj;
            if (obj is LuaTable)
                return ((LuaTable)obj).table;
            if (obj is LuaFunction)
                return ((LuaFunction)obj).func;
            return obj;
        }

        internal object[] Convert(object[] results)
        {
            if (results == null)
                return null;
            for (int i = 0; i < results.Length; i++)
                results[i] = ToTolua(results[i]);
            return results;
        }

        /// <summary>A full garbage collection of the Lua heap.</summary>
        public void Collect()
        {
            lua.State.GarbageCollector(KeraLua.LuaGC.Collect, 0);
        }

        public void Dispose()
        {
            if (lua == null)
                return;
            states.Remove(lua.State.Handle);
            lua.Dispose();
            lua = null;
            keep.Clear();
        }
    }

    public class LuaFunction : IDisposable
    {
        internal LuaState state;
        internal NLua.LuaFunction func;

        internal LuaFunction(LuaState state, NLua.LuaFunction func)
        {
            this.state = state;
            this.func = func;
        }

        /// <summary>Calls the function and gives its results.</summary>
        public object[] Call(params object[] args)
        {
            object[] arr = args == null ? new object[] { null } : (object[])args.Clone();
            for (int i = 0; i < arr.Length; i++)
                arr[i] = state.FromTolua(arr[i]);
            return state.Convert(LuaState.Run(() => func.Call(arr)));
        }

        public void Dispose()
        {
            func.Dispose();
        }
    }

    public class LuaTable : IDisposable
    {
        internal LuaState state;
        internal NLua.LuaTable table;

        internal LuaTable(LuaState state, NLua.LuaTable table)
        {
            this.state = state;
            this.table = table;
        }

        public LuaDictTable ToDictTable()
        {
            List<DictionaryEntry> list = new List<DictionaryEntry>();
            IDictionaryEnumerator it = table.GetEnumerator();
            while (it.MoveNext())
                list.Add(new DictionaryEntry(state.ToTolua(it.Key), state.ToTolua(it.Value)));
            return new LuaDictTable(list);
        }

        public void Dispose()
        {
            table.Dispose();
        }
    }

    public class LuaDictTable : IEnumerable<DictionaryEntry>, IDisposable
    {
        List<DictionaryEntry> entries;

        internal LuaDictTable(List<DictionaryEntry> entries)
        {
            this.entries = entries;
        }

        public IEnumerator<DictionaryEntry> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            entries.Clear();
        }
    }
}
