/*
 * Records text entries per category, keeping each category's entries in the order they arrive, and
 * writes every entry to the log. Boot times and TalkingData events both go through AddDataToList,
 * and TalkingData events are also sent on to TalkingDataGA with an empty parameter table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// Keeps the entries of each category in order for the log report, and writes each to the log.
    /// </summary>
    public class LogManager : Base
    {
        private Dictionary<string, List<string>> LogList = new Dictionary<string, List<string>>();

        public void AddDataToList(string strType, string strValue, string strTag)
        {
            if (!LogList.ContainsKey(strType))
            {
                LogList.Add(strType, new List<string>());
            }
            LogList[strType].Add(strValue);
            // An empty tag leaves off the brackets: type "Boot" and value "1.2" log "Boot: 1.2",
            // while tag "x" gives "Boot: 1.2 (x)".
            Util.Log(strTag == string.Empty ? strType + ": " + strValue : strType + ": " + strValue + " (" + strTag + ")");
        }

        public void AddBootTime(string strValue, string strType)
        {
            AddDataToList(strType, strValue, string.Empty);
        }

        public void AddTalkingDataGAEvent(string strEvent)
        {
            AddDataToList("TalkingData", strEvent, string.Empty);
            TalkingDataGA.OnEvent(strEvent, new Dictionary<string, object>());
        }
    }
}
