/*
 * Adds a Transform extension that sets world or local z and activates the object only when that z
 * exceeds -300.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ExternFunction
{
    static Vector3 vtemp;

    public static void SetAct(this Transform trans, float fValue = -500, bool bWorld = false)
    {
        if (bWorld)
        {
            vtemp = trans.position;
            vtemp.z = fValue;
            trans.position = vtemp;
        }
        else
        {
            vtemp = trans.localPosition;
            vtemp.z = fValue;
            trans.localPosition = vtemp;
        }

        // So the default -500 hides it.
        bool bActive = fValue > -300;
        trans.gameObject.SetActive(bActive);
    }
}
