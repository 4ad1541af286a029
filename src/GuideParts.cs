using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 打字效果：types a text out a character at a time.
/// </summary>
public class TypeWriteText : MonoBehaviour
{
    public void SetText(string strText, string strTalker, float fStartDelay, float fInterval, Action startcall, Action call, float fDelay, bool bShowTalker = false, Action endcall = null)
    {
        throw new NotImplementedException();
    }

    public void CompleteText()
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// 引导按钮：makes a building clickable for the guide.
/// </summary>
public class UIButton : Button
{
}

public class FingerTouch : MonoBehaviour
{
    public bool bCityAnima = false;
    public CityAtkCtr animascr = null;
}

/// <summary>
/// 士兵行走
/// </summary>
public class MoveAnima : MonoBehaviour
{
    public Transform[] WalkPath;
    public float fSpeed;
    public int nLoopType;

    public void SetAnimaType(int nType)
    {
        throw new NotImplementedException();
    }

    public void StartAnima()
    {
        throw new NotImplementedException();
    }

    public void PlayDieAnimaByBomb()
    {
        throw new NotImplementedException();
    }

    public void PlayBackAnima()
    {
        throw new NotImplementedException();
    }
}

public class Atkstandanima : MonoBehaviour
{
    public void StartOtherAnima()
    {
        throw new NotImplementedException();
    }
}
