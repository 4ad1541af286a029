/*
 * Unity calls Start on this component once, and that starts the whole app.
 */
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// 启动入口
    /// </summary>
    public class Main : MonoBehaviour
    {
        void Start()
        {
            AppFacade.Instance.StartUp();
        }
    }
}
