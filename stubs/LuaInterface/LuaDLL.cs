// Stand-in for tolua's C# API (LuaInterface): the raw stack calls and checks, on the Lua state
// behind the IntPtr they are given. A failed check throws; the function's wrapper turns that
// into a Lua error, which a Lua pcall catches.
using System;
using System.Text;

namespace LuaInterface
{
    public enum LuaTypes
    {
        LUA_TNONE = -1,
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        LUA_TFUNCTION = 6,
        LUA_TUSERDATA = 7,
        LUA_TTHREAD = 8,
    }

    public static class LuaDLL
    {
        static KeraLua.Lua L(IntPtr ptr)
        {
            return LuaState.L(ptr);
        }

        // Whole numbers go in as Lua integers, so they print as LuaJIT's numbers do.
        public static void lua_pushnumber(IntPtr luaState, double number)
        {
            if (Math.Floor(number) == number && Math.Abs(number) < 9.0e15)
                L(luaState).PushInteger((long)number);
            else
                L(luaState).PushNumber(number);
        }

        public static void lua_pushstring(IntPtr luaState, string str)
        {
            L(luaState).PushString(str);
        }

        /// <summary>Keeps zero bytes: the Lua string is exactly these bytes.</summary>
        public static void lua_pushlstring(IntPtr luaState, byte[] str, int size)
        {
            byte[] data = new byte[size];
            Array.Copy(str, data, size);
            L(luaState).PushBuffer(data);
        }

        public static void lua_pushnil(IntPtr luaState)
        {
            L(luaState).PushNil();
        }

        public static int lua_next(IntPtr luaState, int index)
        {
            return L(luaState).Next(index) ? 1 : 0;
        }

        /// <summary>The text of a string or number, without turning a number key into a string.</summary>
        public static string lua_tostring(IntPtr luaState, int index)
        {
            KeraLua.Lua l = L(luaState);
            if (!l.IsStringOrNumber(index))
                return null;
            return Encoding.UTF8.GetString(RawBytes(l, index));
        }

        /// <summary>A string's or number's bytes, read from a copy so the value itself stays.</summary>
        internal static byte[] RawBytes(KeraLua.Lua l, int index)
        {
            l.PushCopy(index);
            byte[] data = l.ToBuffer(-1, false);
            l.Pop(1);
            return data;
        }

        internal static LuaException ArgError(KeraLua.Lua l, int stackPos, string strType)
        {
            return new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", stackPos, strType, l.TypeName(stackPos)));
        }

        public static LuaTypes lua_type(IntPtr luaState, int index)
        {
            return (LuaTypes)(int)L(luaState).Type(index);
        }

        public static int lua_gettop(IntPtr luaState)
        {
            return L(luaState).GetTop();
        }

        public static bool lua_toboolean(IntPtr luaState, int index)
        {
            return L(luaState).ToBoolean(index);
        }

        public static void lua_pop(IntPtr luaState, int amount)
        {
            L(luaState).Pop(amount);
        }

        public static double luaL_checknumber(IntPtr luaState, int stackPos)
        {
            KeraLua.Lua l = L(luaState);
            if (!l.IsNumber(stackPos))
                throw ArgError(l, stackPos, "number");
            return l.ToNumber(stackPos);
        }

        /// <summary>Raises the exception as a Lua error with its message.</summary>
        public static int toluaL_exception(IntPtr luaState, Exception e, string msg = null)
        {
            throw new LuaException(msg ?? e.Message, e);
        }
    }

    public static class ToLua
    {
        public static void CheckArgsCount(IntPtr L, int count)
        {
            int n = LuaDLL.lua_gettop(L);
            if (n != count)
                throw new LuaException(string.Format("no overload for method takes '{0}' arguments", n));
        }

        public static string CheckString(IntPtr L, int stackPos)
        {
            byte[] data = CheckByteBuffer(L, stackPos);
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        /// <summary>A Lua string's raw bytes.</summary>
        public static byte[] CheckByteBuffer(IntPtr L, int stackPos)
        {
            KeraLua.Lua l = LuaState.L(L);
            if (l.IsNil(stackPos))
                return null;
            if (!l.IsStringOrNumber(stackPos))
                throw LuaDLL.ArgError(l, stackPos, "string");
            return LuaDLL.RawBytes(l, stackPos);
        }

        public static LuaTable CheckLuaTable(IntPtr L, int stackPos)
        {
            KeraLua.Lua l = LuaState.L(L);
            if (l.IsNil(stackPos))
                return null;
            if (!l.IsTable(stackPos))
                throw LuaDLL.ArgError(l, stackPos, "table");
            return (LuaTable)LuaState.Get(L).ToObject(l, stackPos);
        }

        public static long CheckLuaInteger64(IntPtr L, int stackPos)
        {
            KeraLua.Lua l = LuaState.L(L);
            if (!l.IsNumber(stackPos))
                throw LuaDLL.ArgError(l, stackPos, "long");
            return l.IsInteger(stackPos) ? l.ToInteger(stackPos) : (long)l.ToNumber(stackPos);
        }

        /// <summary>Pushes a C# value; objects are usable from Lua (methods, fields, properties).</summary>
        public static void Push(IntPtr L, object obj)
        {
            LuaState.Get(L).Push(obj);
        }
    }
}
