using System;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// The component of each panel; its Lua module is the panel's name.
    /// </summary>
    public class LuaBehaviour : MonoBehaviour
    {
        public void Enable()
        {
            throw new NotImplementedException();
        }

        public void Disable()
        {
            throw new NotImplementedException();
        }

        public void CloseUI()
        {
            throw new NotImplementedException();
        }

        public void Free()
        {
            throw new NotImplementedException();
        }

        public int GetUIType()
        {
            throw new NotImplementedException();
        }
    }

    public static class TimerManager
    {
        public static void Add(float fDelay, Action<object> call, object param)
        {
            throw new NotImplementedException();
        }
    }
}
