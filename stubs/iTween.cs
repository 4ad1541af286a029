// Stand-in for the iTween tweening library: a tween is a component on its target that runs on the
// engine stand-in's frames and ends where it was told to.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
    enum Kind { Move, Fade, Shake }

    Kind kind;
    float fTime = 1f;
    float fDelay;
    float fElapsed;
    bool bLocal;
    bool bBegun;
    bool bDone;
    Vector3 vFrom;
    Vector3 vTo;
    Vector3 vAmount;
    float fAlpha;
    Color? colorTo;
    Graphic[] graphics;
    Color[] colorsFrom;
    string strComplete;
    GameObject completeTarget;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        // With an odd count, the last argument is silently dropped here. iTween instead logs an
        // error and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    static iTween Add(GameObject target, Kind kind, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        if (args.Contains("time"))
            tween.fTime = Convert.ToSingle(args["time"]);
        if (args.Contains("delay"))
            tween.fDelay = Convert.ToSingle(args["delay"]);
        if (args.Contains("islocal"))
            tween.bLocal = Convert.ToBoolean(args["islocal"]);
        if (args.Contains("oncomplete"))
            tween.strComplete = Convert.ToString(args["oncomplete"]);
        tween.completeTarget = args["oncompletetarget"] as GameObject;
        return tween;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Add(target, Kind.Move, args).vTo = (Vector3)args["position"];
    }

    public static void FadeTo(GameObject target, float alpha, float time)
    {
        FadeTo(target, Hash("alpha", alpha, "time", time));
    }

    public static void FadeTo(GameObject target, Hashtable args)
    {
        iTween tween = Add(target, Kind.Fade, args);
        if (args.Contains("color"))
            tween.colorTo = (Color)args["color"];
        else
            tween.fAlpha = Convert.ToSingle(args["alpha"]);
    }

    public static void ShakePosition(GameObject target, Vector3 amount, float time)
    {
        Add(target, Kind.Shake, Hash("time", time)).vAmount = amount;
    }

    /// <summary>Stops every tween on the target where it stands.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.bDone = true;
            Destroy(tween);
        }
    }

    Vector3 Pos
    {
        get { return bLocal ? transform.localPosition : transform.position; }
        set
        {
            if (bLocal)
                transform.localPosition = value;
            else
                transform.position = value;
        }
    }

    void Begin()
    {
        bBegun = true;
        vFrom = kind == Kind.Shake ? transform.localPosition : Pos;
        if (kind == Kind.Shake)
            bLocal = true;
        graphics = GetComponentsInChildren<Graphic>(true);
        colorsFrom = new Color[graphics.Length];
        for (int i = 0; i < graphics.Length; i++)
            colorsFrom[i] = graphics[i].color;
    }

    void Apply(float t)
    {
        switch (kind)
        {
            case Kind.Move:
                // Moves linearly. The real iTween eases by default (easeOutExpo) and reads an
                // easetype argument, which this stub never looks at.
                Pos = Vector3.Lerp(vFrom, vTo, t);
                break;
            case Kind.Shake:
                Vector3 v = new Vector3(UnityEngine.Random.Range(-1f, 1f) * vAmount.x, UnityEngine.Random.Range(-1f, 1f) * vAmount.y, UnityEngine.Random.Range(-1f, 1f) * vAmount.z);
                Pos = t >= 1 ? vFrom : vFrom + v * (1 - t);
                break;
            case Kind.Fade:
                for (int i = 0; i < graphics.Length; i++)
                {
                    Color to = colorTo ?? new Color(colorsFrom[i].r, colorsFrom[i].g, colorsFrom[i].b, fAlpha);
                    graphics[i].color = Color.Lerp(colorsFrom[i], to, t);
                }
                break;
        }
    }

    void Update()
    {
        if (bDone)
            return;
        fElapsed += Time.deltaTime;
        if (fElapsed < fDelay)
            return;
        if (!bBegun)
            Begin();
        float t = fTime <= 0 ? 1f : Mathf.Clamp01((fElapsed - fDelay) / fTime);
        Apply(t);
        if (t < 1)
            return;
        bDone = true;
        Destroy(this);
        if (!string.IsNullOrEmpty(strComplete))
            (completeTarget != null ? completeTarget : gameObject).SendMessage(strComplete);
    }
}
