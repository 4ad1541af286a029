// Stand-in for XLua's LuaCallCSharp attribute: an attribute and nothing more.
using System;

namespace XLua
{
    public class LuaCallCSharpAttribute : Attribute { }
}
