using System;
using System.Collections;
using UnityEngine;

public class UIChatList : MonoBehaviour
{
    public static void SetTable(Hashtable hash)
    {
        throw new NotImplementedException();
    }
}

public class UIAttrBindParent : MonoBehaviour
{
    public void UpdateData()
    {
        throw new NotImplementedException();
    }
}
