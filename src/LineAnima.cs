using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LuaFramework;

/// <summary>
/// 行军线动画：the component of the WarLine prefab. It draws one route in its line type and moves
/// the march objects on it by the server time.
/// </summary>
public class LineAnima : MonoBehaviour
{
    private Vector3 vSrcPos;
    private Vector3 vDestPos;
    private MarchManager Marchmager;
    private List<WarMarchData> MarchList = new List<WarMarchData>();
    public int nLineType;

    /// <summary>
    /// 线的颜色：mine, own alliance, enemy (LineType order).
    /// </summary>
    private static readonly Color[] LineColor = { Color.green, new Color(0f, 0.5f, 1f, 1f), Color.red };

    public void SetLineData(Vector3 vSrc, Vector3 vDest, Transform camera, MarchManager mager, int nType)
    {
        vSrcPos = vSrc;
        vDestPos = vDest;
        Marchmager = mager;
        nLineType = nType;
        Vector3 vDir = vDest - vSrc;
        transform.localPosition = (vSrc + vDest) * 0.5f;
        transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg);
        Image line = GetComponent<Image>();
        if (line != null)
        {
            line.color = LineColor[nType];
            line.rectTransform.sizeDelta = new Vector2(vDir.magnitude, line.rectTransform.sizeDelta.y);
        }
        RepeatLineAnima();
    }

    /// <summary>
    /// 添加行军：the march is kept on this line and placed by its times.
    /// </summary>
    public void AddMarch(WarMarchData data, long nCurTime)
    {
        if (!MarchList.Contains(data))
        {
            MarchList.Add(data);
        }
        data.bFlag = true;
        SetMarchPos(data, nCurTime);
    }

    public WarMarchData GetMarchDataByBindid(int nBindID)
    {
        for (int i = 0; i < MarchList.Count; i++)
        {
            if (MarchList[i].nBindID == nBindID)
            {
                return MarchList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// 刷新前清除标记：a march that the next refresh does not claim again is dropped by CheckMarch.
    /// </summary>
    public void ResetFlag()
    {
        for (int i = 0; i < MarchList.Count; i++)
        {
            MarchList[i].bFlag = false;
        }
    }

    /// <summary>
    /// Drops the marches that are over or that the last refresh did not claim.
    /// </summary>
    public void CheckMarch()
    {
        long nCurTime = Marchmager.GetCurServerTime();
        for (int i = 0; i < MarchList.Count; i++)
        {
            if (!MarchList[i].bFlag || MarchList[i].EndTime < nCurTime)
            {
                RemoveMarch(i--);
            }
        }
    }

    private void RemoveMarch(int nIndex)
    {
        if (MarchList[nIndex].MarchObj != null)
        {
            Destroy(MarchList[nIndex].MarchObj);
        }
        MarchList.RemoveAt(nIndex);
    }

    public bool CheckIsNull()
    {
        return MarchList.Count == 0;
    }

    /// <summary>
    /// 行军结束：drops the marches that have arrived; true when one did.
    /// </summary>
    public bool IsMoveEnd()
    {
        bool bEnd = false;
        long nCurTime = Marchmager.GetCurServerTime();
        for (int i = 0; i < MarchList.Count; i++)
        {
            if (MarchList[i].EndTime <= nCurTime)
            {
                RemoveMarch(i--);
                bEnd = true;
            }
        }
        return bEnd;
    }

    public bool IsLineAct()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// 计算位置：each march object along the line by the server time.
    /// </summary>
    public void CaclutPos()
    {
        long nCurTime = Marchmager.GetCurServerTime();
        for (int i = 0; i < MarchList.Count; i++)
        {
            SetMarchPos(MarchList[i], nCurTime);
        }
    }

    private void SetMarchPos(WarMarchData data, long nCurTime)
    {
        if (data.MarchObj == null)
        {
            return;
        }
        float fRate = data.EndTime > data.StartTime ? (float)(nCurTime - data.StartTime) / (data.EndTime - data.StartTime) : 1f;
        data.MarchObj.transform.localPosition = Vector3.Lerp(data.vSrcPos, data.vDestPos, fRate);
    }

    /// <summary>
    /// 重新播放线动画：the line shows while its route crosses or lies in the camera's view.
    /// </summary>
    public void RepeatLineAnima()
    {
        Vector3[] vRect = Marchmager.GetCameraRect(1.5f);
        Vector3[] vCross;
        bool bInView = MathScr.GetCrossPt(vRect, vSrcPos, vDestPos, out vCross) > 0 || MathScr.IsInRect(vRect, vSrcPos, 1280) || MathScr.IsInRect(vRect, vDestPos, 1280);
        gameObject.SetActive(bInView);
    }

    public void HideMe()
    {
        gameObject.SetActive(false);
        for (int i = 0; i < MarchList.Count; i++)
        {
            if (MarchList[i].MarchObj != null)
            {
                MarchList[i].MarchObj.SetActive(false);
            }
        }
    }

    public void DestroyME()
    {
        while (MarchList.Count > 0)
        {
            RemoveMarch(0);
        }
        Destroy(gameObject);
    }
}
