using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 打字效果：types a text into the Text on this object a character at a time, then waits and calls
/// back. The talker's name, where asked for, goes to the sibling "name/Text".
/// </summary>
public class TypeWriteText : MonoBehaviour
{
    private string strFull = string.Empty;
    private bool bComplete = false;

    public void SetText(string strText, string strTalker, float fStartDelay, float fInterval, Action startcall, Action call, float fDelay, bool bShowTalker = false, Action endcall = null)
    {
        StopAllCoroutines();
        Text talker = Util.Get<Text>(transform.parent, "name/Text");
        if (bShowTalker && talker != null)
        {
            talker.text = strTalker;
            talker.transform.parent.gameObject.SetActive(strTalker != string.Empty);
        }
        strFull = strText;
        bComplete = false;
        GetComponent<Text>().text = string.Empty;
        StartCoroutine(TypeText(fStartDelay, fInterval, startcall, call, fDelay, endcall));
    }

    private IEnumerator TypeText(float fStartDelay, float fInterval, Action startcall, Action call, float fDelay, Action endcall)
    {
        Text text = GetComponent<Text>();
        yield return new WaitForSeconds(fStartDelay);
        if (startcall != null)
        {
            startcall();
        }
        for (int i = 1; i <= strFull.Length && !bComplete; i++)
        {
            text.text = strFull.Substring(0, i);
            yield return new WaitForSeconds(fInterval);
        }
        text.text = strFull;
        if (endcall != null)
        {
            endcall();
        }
        yield return new WaitForSeconds(fDelay);
        if (call != null)
        {
            call();
        }
    }

    /// <summary>
    /// 显示全部文字：the typing ends at once; the completion still follows after its delay.
    /// </summary>
    public void CompleteText()
    {
        bComplete = true;
        GetComponent<Text>().text = strFull;
    }
}

/// <summary>
/// 引导按钮：makes a building clickable for the guide.
/// </summary>
public class UIButton : Button
{
}

/// <summary>
/// 攻城动画点击：while bCityAnima is set, a tap bombs the soldiers around its point in the scene.
/// </summary>
public class FingerTouch : MonoBehaviour
{
    public bool bCityAnima = false;
    public CityAtkCtr animascr = null;

    void Update()
    {
        if (!bCityAnima || animascr == null || !Input.GetMouseButtonDown(0))
        {
            return;
        }
        Camera camera = GameObject.FindWithTag("GuiCamera").GetComponent<Camera>();
        Vector3 vPos = camera.ScreenToWorldPoint(Input.mousePosition);
        vPos.z = 0f;
        animascr.BombClick(vPos);
    }
}

/// <summary>
/// 士兵行走：walks WalkPath at fSpeed. nLoopType 3 hides the soldier at the end of its path
/// (into the city gate); any other type stays there.
/// </summary>
public class MoveAnima : MonoBehaviour
{
    public Transform[] WalkPath;
    public float fSpeed = 100f;
    public int nLoopType;
    private int nAnimaType;
    private int nNext;
    private bool bWalk = false;
    private bool bDie = false;
    private bool bBack = false;

    private void Play(string strClip)
    {
        Animator anima = GetComponentInChildren<Animator>();
        if (anima != null)
        {
            anima.Play(strClip);
        }
    }

    public void SetAnimaType(int nType)
    {
        nAnimaType = nType;
    }

    public void StartAnima()
    {
        transform.position = WalkPath[0].position;
        nNext = 1;
        bWalk = true;
        bBack = false;
        Play("walk" + nAnimaType);
    }

    public void PlayDieAnimaByBomb()
    {
        if (bDie)
        {
            return;
        }
        bDie = true;
        bWalk = false;
        Play("die");
        Invoke("HideMe", 1f);
    }

    /// <summary>
    /// 撤退：walks the path back to its start.
    /// </summary>
    public void PlayBackAnima()
    {
        if (bDie)
        {
            return;
        }
        gameObject.SetActive(true);
        nNext = Mathf.Min(nNext, WalkPath.Length) - 1;
        bBack = true;
        bWalk = true;
        Play("walk" + nAnimaType);
    }

    private void HideMe()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!bWalk)
        {
            return;
        }
        Vector3 vTarget = WalkPath[nNext].position;
        transform.position = Vector3.MoveTowards(transform.position, vTarget, fSpeed * Time.deltaTime);
        if (transform.position != vTarget)
        {
            return;
        }
        nNext += bBack ? -1 : 1;
        if (nNext >= 0 && nNext < WalkPath.Length)
        {
            return;
        }
        bWalk = false;
        Play("idle" + nAnimaType);
        if (!bBack && nLoopType == 3)
        {
            HideMe();
        }
    }
}

/// <summary>
/// 守城士兵：plays its attack where it stands.
/// </summary>
public class Atkstandanima : MonoBehaviour
{
    public void StartOtherAnima()
    {
        Animator anima = GetComponentInChildren<Animator>();
        if (anima != null)
        {
            anima.Play("attack");
        }
    }
}
