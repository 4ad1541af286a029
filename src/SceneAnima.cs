/*
 * SceneAnima caches every Animator under its object, and it can hide and stop them or fade them
 * back in. CommonAnima checks nDir each frame and, when it changes, replays an idle clip from
 * MathScr.IdleAnimaArray.
 */
using UnityEngine;
using UnityEngine.UI;
using LuaFramework;

public class SceneAnima : MonoBehaviour
{
	protected Animator[]	AnimaArray = null;
	protected bool bPause = false;
	public string strAnimaName = string.Empty;
	
	/// <summary>
	/// Fills the cache once, so children added later are not picked up.
	/// </summary>
	protected void Init()
    {
        if (AnimaArray != null)
            return;
		
		AnimaArray = transform.GetComponentsInChildren<Animator>();
    }
	
	public bool IsPause()
	{
		return bPause;
	}
	
	public virtual void PauseAnima()
	{
		if(AnimaArray == null)
			return;
		for(int i=0; i<AnimaArray.Length; i++)
		{
			AnimaArray[i].enabled = false;
			AnimaArray[i].gameObject.SetActive(false);
		}
		bPause = true;
		StopAllCoroutines();
	}
	
	//动画进入时触发
	public void ActAnima()
	{
		if(AnimaArray == null)
			return;
		
		gameObject.SetActive(true);
		for(int i=0; i<AnimaArray.Length; i++)
		{
			// Each Animator's object must carry an Image; its alpha is zeroed and then faded to 1
			// over 0.2 s.
			Image im = AnimaArray[i].transform.GetComponent<Image>();
			Color cc = im.color;
			cc.a = 0;
			im.color = cc;
			
			AnimaArray[i].enabled = true;
			AnimaArray[i].gameObject.SetActive(true);
			iTween.FadeTo(AnimaArray[i].gameObject, 1f, 0.2f);
		}
		bPause = false;
	}
	
	public virtual void StartAnima()
	{
	}
	
	public virtual void ResumeAnima()
	{
	}
	
}

public class CommonAnima : SceneAnima
{
	public int nDir = 0;
	int nCur = 0;
	int nCurAnima = 0;
	
	void Awake()
	{
		Init();
	}
	
	public override void StartAnima()
	{
		Vector3 v3 = Vector3.zero;
		// Directions 5 and above reuse clip nDir-5 mirrored by a 180° y rotation, so nDir 7 plays
		// clip 2 flipped.
		if(nCur >= 5)
		{
			nCurAnima = nCur - 5;
			v3.y = 180;
		}
		
		ActAnima();
		for(int i=0; i<AnimaArray.Length; i++)
		{
			AnimaArray[i].transform.localEulerAngles = v3;
			AnimaArray[i].Play(MathScr.IdleAnimaArray[nCurAnima]);
		}
	}
	
	public override void ResumeAnima()
	{
		StartAnima();
	}
	
	void Update()
	{
		if(nDir != nCur)
		{
			nCur = nDir;
			nCurAnima = nCur;
			
			StartAnima();
		}
	}
}
