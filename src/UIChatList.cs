using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 聊天列表：the sizes of its children come from Lua's chat_uilist.ChildSizeList.
/// </summary>
public class UIChatList : MonoBehaviour
{
    public static Hashtable ChildSizeList;

    public static void SetTable(Hashtable hash)
    {
        ChildSizeList = hash;
    }
}

/// <summary>
/// 界面数据绑定：each Text under the panel named as a key of the panel's Lua data shows its value.
/// </summary>
public class UIAttrBindParent : MonoBehaviour
{
    public void UpdateData()
    {
        Hashtable data = DataConver.GetPanelData(gameObject.name);
        if (data == null)
        {
            return;
        }
        foreach (Text text in GetComponentsInChildren<Text>(true))
        {
            if (data.ContainsKey(text.name))
            {
                text.text = Convert.ToString(data[text.name]);
            }
        }
    }
}
