using System;
using System.Collections;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// The component of each panel. Its Lua module is the panel's name; each call also reaches the
    /// module's function of the same name where one exists.
    /// </summary>
    public class LuaBehaviour : MonoBehaviour
    {
        public void Enable()
        {
            gameObject.SetActive(true);
            Util.CallMethod(name, "Enable");
        }

        public void Disable()
        {
            gameObject.SetActive(false);
            Util.CallMethod(name, "Disable");
        }

        public void CloseUI()
        {
            gameObject.SetActive(false);
            Util.CallMethod(name, "CloseUI");
        }

        public void Free()
        {
            Util.CallMethod(name, "Free");
            Destroy(gameObject);
        }

        /// <summary>
        /// 界面类型：what the module's GetUIType gives; 1 stays shown when another panel opens.
        /// </summary>
        public int GetUIType()
        {
            object[] res = Util.CallMethod(name, "GetUIType");
            if (res == null || res.Length == 0)
            {
                return 0;
            }
            return Convert.ToInt32(res[0]);
        }
    }

    /// <summary>
    /// 定时器：each call runs once, after its delay in game time, on the frames.
    /// </summary>
    public static class TimerManager
    {
        private static TimerRunner runner;

        public static void Add(float fDelay, Action<object> call, object param)
        {
            if (runner == null)
            {
                runner = new GameObject("TimerManager").AddComponent<TimerRunner>();
            }
            runner.StartCoroutine(runner.WaitToCall(fDelay, call, param));
        }

        public class TimerRunner : MonoBehaviour
        {
            public IEnumerator WaitToCall(float fDelay, Action<object> call, object param)
            {
                yield return new WaitForSeconds(fDelay);
                call(param);
            }
        }
    }
}
