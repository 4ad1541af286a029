/*
 * Runs a scripted siege scene for the newbie guide. Begnin sets up the scene and shows the first
 * dialog line. Each line is shown with a callback in msgcall, handed to MsgText.SetText. That
 * callback starts the next coroutine, which moves the city camera through CityManager.SetAutoMove,
 * toggles or spawns effect objects, logs a step and queues the next line. The chain runs from
 * TalkOfZero through TalkofFive to TalkOfEnd, which restores the hidden map objects and destroys
 * this object along with the dialog and cover objects Init moved away. Background soldiers spawned
 * by CreateAnima are kept in AnimaList, which BombClick and BackAnima act on.
 */
using UnityEngine;
using System.Collections;
using LuaFramework;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class CityAtkCtr : MonoBehaviour
{


    /// <summary>
    /// These inspector objects are toggled at fixed points of the sequence; CavalryNode,
    /// MangoneNode, Catapult and MangoneDieNode are overwritten at runtime with freshly
    /// instantiated prefabs.
    /// </summary>
    public GameObject CavalryNode;
    public GameObject MangoneNode;

    public GameObject MangoneDieNode;

    public GameObject Catapult;

    public GameObject Wall;

    public GameObject Wall1;

    public GameObject Wall2;

    public GameObject Corpse_one;
    public GameObject Corpse_two;

    public GameObject Attack;
    public GameObject Fire;
    public GameObject Bow;


    public GameObject Break;
    public GameObject Break1;

    public GameObject blood1;

    public GameObject Catapult_3;

    public GameObject Boom1;
    public GameObject Boom2;

    public GameObject MY_Catapult1;
    public GameObject MY_Catapult2;

	/// <summary>
	/// Typewriter text inside msgObj; the callback passed to its SetText is what advances the
	/// sequence to the next step.
	/// </summary>
	private TypeWriteText MsgText;
	private Vector3 vOrignalPos;

	private GameObject msgObj;
	private GameObject msgtextobj;
	
	private GameObject playerobj;
	private Vector3 vPlayerPos;
	private GameObject AnimaCover;
	/// <summary>
	/// Animapre is cloned for moving soldiers and Animaown for standing own-side troops;
	/// AnimaParent receives every clone.
	/// </summary>
	private GameObject Animapre, Animaown;
	private Transform AnimaParent;
	/// <summary>
	/// Holds only soldiers made by CreateAnima; the gate walkers from GoToCityDoor and the standing
	/// troops are not added, so BombClick and BackAnima never reach them.
	/// </summary>
	private List<GameObject> AnimaList = new List<GameObject>();
	/// <summary>
	/// Filled in Init from children named by index; BeginList[k] and EndList[k] form one walking
	/// lane in CreateAnima.
	/// </summary>
	private List<Transform> MyownList = new List<Transform>();
	private List<Transform> BeginList = new List<Transform>();
	private List<Transform> EndList = new List<Transform>();

    /// <summary>
    /// RandomCreate stops adding batches once AnimaList reaches this count, but it checks only per
    /// batch, so the last batch can overshoot it.
    /// </summary>
    public int nMax = 25;
    /// <summary>
    /// Radius, in the same world units as transform.position, within which BombClick kills
    /// soldiers.
    /// </summary>
    public int nBombRange = 100;
	
	/// <summary>
	/// Camera target at the city gate; MoveCamera and several steps pan back to it.
	/// </summary>
	private Vector3 endpos;
	
	private CityManager citymager;
	private GameManager gamemager;
	private MusicManager musicmager;
	private LogManager logmager;
	
	private Vector3 startpos;

	public FingerTouch Touchscr;
	
	private NoviceGuideCtr guidescr;
	
	/// <summary>
	/// Passed to GameManager.ShowBeAtkAnima; it is true during the siege and set false in
	/// TalkOfEnd.
	/// </summary>
	private bool show = true;
	
	private GameObject OtherPicObj;
	private GameObject AnimaObj;
	private Vector3 vTownPos;
	
	private GameObject Cameramove;
	private ImageManger imagemager;
    private Transform tanke_group;
	/// <summary>
	/// Runs its body once: msgObj is assigned below and never cleared, so later calls return at the
	/// first check.
	/// </summary>
	void Init()
	{
		if(msgObj != null)
			return;

        tanke_group = Util.Get<Transform>(this.gameObject, "tanke_effect");
        vTownPos = new Vector3(-1221.603f, 379.3036f, 0f);
        
		Cameramove = GameObject.FindGameObjectWithTag("GuiCamera");
		Touchscr = GameObject.FindGameObjectWithTag("PopupsWindow").GetComponent<FingerTouch>();
		
		AnimaCover = Util.Get<Transform>(this.transform, "AnimaCover").gameObject;
		msgObj = Util.Get<Transform>(this.transform, "Msg").gameObject;
		msgtextobj = Util.Get<Transform>(msgObj, "bg").gameObject;
		
		playerobj = Util.Get<Transform>(msgObj, "player1").gameObject;
		imagemager = AppFacade.Instance.GetManager<ImageManger>("ImageManager");
		imagemager.LoadImage2("person", "ren1", playerobj.GetComponent<Image>());
		vPlayerPos = playerobj.transform.localPosition;
		
		// AnimaCover and msgObj are reparented under GuideRoot and leave this object's hierarchy,
		// so TalkOfEnd must destroy them separately; SetAsFirstSibling draws the cover behind the
		// other guide children.
		AnimaCover.transform.SetParent(GameObject.FindGameObjectWithTag("GuideRoot").transform);
		AnimaCover.transform.localPosition = new Vector3(0,0,-100);
		AnimaCover.transform.SetAsFirstSibling();
		
		MsgText = Util.Get<TypeWriteText>(msgObj, "bg/ChatText");
		msgObj.transform.SetParent(GameObject.FindGameObjectWithTag("GuideRoot").transform);
		msgObj.transform.localPosition = Vector3.zero;
		
		// Tapping anywhere on the dialog panel calls BackBtnCallBack to complete the current
		// line's typing.
		msgObj.GetComponent<Button>().onClick.AddListener(BackBtnCallBack);
		msgObj.SetActive(false);
		
		endpos = new Vector3(428f, -484, 0f);
		startpos = new Vector3(1063f, -484f, 0);
		
		citymager = AppFacade.Instance.GetManager<CityManager>("CityManager");
		gamemager = AppFacade.Instance.GetManager<GameManager>("GameManager");
		musicmager = AppFacade.Instance.GetManager<MusicManager>("MusicManager");
		logmager = AppFacade.Instance.GetManager<LogManager>("LogManager");
		
		OtherPicObj = Util.Get<Transform>(gamemager.GUIRoot, "Canvas/CityMap/Map/Anima/other").gameObject;
        AnimaObj = Util.Get<Transform>(gamemager.GUIRoot, "Canvas/CityMap/Map/Anima/solider_an").gameObject;

		// Ensures the soldier templates and point lists are set up once, so the lists below never
		// receive duplicate entries.
		if(Animapre != null)
            return;
		Animapre = Util.Get<Transform>(this.transform, "anima/Move").gameObject;
		Animaown = Util.Get<Transform>(this.transform, "anima/Stand_own").gameObject;
		AnimaParent = Util.Get<Transform>(this.transform, "anima");
		
		Transform tran = Util.Get<Transform>(this.transform, "end");
		
		// Children are fetched by name, not index, so they must be named "0" up to childCount-1; a
		// missing name puts null in the list.
		for(int i=0; i<tran.childCount; i++)
		{
			Transform child = tran.FindChild(i.ToString());
			EndList.Add(child);
		}
		
		tran = Util.Get<Transform>(this.transform, "begin");
		
		for(int i=0; i<tran.childCount; i++)
		{
			Transform child = tran.FindChild(i.ToString());
			BeginList.Add(child);
		}
		
		tran = Util.Get<Transform>(this.transform, "Myown");
		
		for(int i=0; i<tran.childCount; i++)
		{
			Transform child = tran.FindChild(i.ToString());
			MyownList.Add(child);
		}
	}
	
	/// <summary>
	/// Acts only while the text object is active in the hierarchy, so taps on a hidden dialog do
	/// nothing.
	/// </summary>
	void BackBtnCallBack()
	{
		if(MsgText.gameObject.activeInHierarchy)
		{
			MsgText.CompleteText();
		}
	}
	
	/// <summary>
	/// Callback for the line currently showing; each TalkOfX handler clears it after hiding the
	/// panel, and the next coroutine assigns a new one.
	/// </summary>
	System.Action msgcall;
	/// <summary>
	/// StartCoroutine runs the coroutine up to its first yield before returning, so that opening
	/// part runs while the panel is still visible; the panel is hidden right afterwards.
	/// </summary>
	void TalkOfZero()
	{
		StartCoroutine(TalkOf0());
		msgObj.SetActive(false);
		msgcall  = null;
	}
	
	void TalkOfOne()
	{
		StartCoroutine(Talkof1());
		msgObj.SetActive(false);
		msgcall  = null;
	}
	
	void TalkOfTwo()
	{
		StartCoroutine(Talkof2());
		msgObj.SetActive(false);
		msgcall  = null;
	}
	
	void TalkOfThree()
	{
		StartCoroutine(Talkof3());
		msgObj.SetActive(false);
		msgcall  = null;
	}
	
	void TalkOfFour()
	{
		StartCoroutine(Talkof4());
		msgObj.SetActive(false);
		msgcall  = null;
	}
	
	void TalkofFive()
	{
		StartCoroutine(Talkof5());
		msgObj.SetActive(false);
		msgcall  = null;
	}
	
	/// <summary>
	/// Last step, called directly by Talkof5 rather than through a dialog callback.
	/// </summary>
	void TalkOfEnd()
	{
		show = false;
		gamemager.ShowBeAtkAnima(show);
		msgObj.SetActive(false);
		msgcall  = null;
		
		Touchscr.bCityAnima = false;
		guidescr.EndCityAnima();
		
		// Unity defers Destroy until the end of the frame, so the lines below still run after this
		// object is destroyed.
		Destroy(this.gameObject);
		Destroy(msgObj);
		Destroy(AnimaCover);
		OtherPicObj.SetActive(true);
		AnimaObj.SetActive(true);
		
		Util.CallGlobalMethod("tallk_effects");
		Util.CallMethod("audio", "clearsound", "war");
		logmager.AddDataToList("NewbieCityAtk6", "end", "Newbie");
		
	}
	
	IEnumerator TalkOf0()
	{
		// The loaded prefab is replaced by its instance, which becomes CavalryNode; Talkof1
		// destroys it.
		GameObject Soildier = Resources.Load("Soldier_square") as GameObject;
		Soildier = GameObject.Instantiate(Soildier);
		Soildier.transform.SetParent(this.gameObject.transform);
		Soildier.transform.localPosition = new Vector3(1556f,-606f,0f);
		Soildier.transform.localScale = Vector3.one;
		CavalryNode = Soildier;
		CavalryNode.SetActive(true);
		yield return new WaitForSeconds(1f);
		logmager.AddDataToList("NewbieCityAtk0", "movetoCavalry", "Newbie");
		citymager.SetAutoMove(CavalryNode.transform.localPosition, 1f);
		
		//骑兵行军
		Util.CallMethod("audio", "playsound", "yx_march_begin");
        MY_Catapult1.SetActive(true); 
		yield return new WaitForSeconds(1f);
		
		GameObject Bow1 = Resources.Load("Bow") as GameObject;
		Bow1 = GameObject.Instantiate(Bow1);
		Bow1.transform.SetParent(this.gameObject.transform);
		Bow1.transform.localPosition = Vector3.zero;
		Bow1.transform.localScale = Vector3.one;
		// The first element returned by the global GetStringbyID call is used as the dialog text.
		object[] obj = Util.CallGlobalMethod("GetStringbyID", "T_6738");
		msgcall = TalkOfOne;
		string talkstr = (string)obj[0];
		msgObj.SetActive(true);
		MsgText.SetText(talkstr, "", 0.2f, 0.01f, null, msgcall, 0.3f);
		// Slide-in: the text box starts at y -1000 and the portrait at x 500. iTween then moves
		// the portrait back to its saved position in 0.2 s and lifts the text box to y -488 after
		// a 0.25 s delay. Every step ends with this same pattern.
		msgtextobj.transform.localPosition = new Vector3(0f,-1000f,0f);
		playerobj.transform.localPosition = new Vector3(500, vPlayerPos.y, vPlayerPos.z);
		iTween.MoveTo(playerobj, iTween.Hash("position",vPlayerPos, "time",0.2f, "islocal",true));
		iTween.MoveTo(msgtextobj, iTween.Hash("position",new Vector3(0f,-488f,0f), "time",0.2f, "delay", 0.25f, "islocal",true));
		
	}
	
	IEnumerator Talkof1()
	{
		//骑兵走到城门
		logmager.AddDataToList("NewbieCityAtk1", "movetodoor", "Newbie");
		citymager.SetAutoMove(endpos, 1f);
		Util.CallMethod("audio", "playsound", "yx_march_begin");
		yield return new WaitForSeconds(1f);
		// The cavalry is removed once the camera has followed it to the gate for 1 s, before the
		// wider battle starts.
		GameObject.Destroy(CavalryNode);
		
		
		StartAnima();
		yield return new WaitForSeconds(2f);
		
		// The gate walkers run in their own coroutine so this sequence keeps its own timing.
		StartCoroutine(GoToCityDoor());
		Util.CallMethod("audio", "playsound", "war");
		yield return new WaitForSeconds(0.5f);
		
		GameObject Attack1 = Resources.Load("attack a city") as GameObject;
		Attack1 = GameObject.Instantiate(Attack1);
		Attack1.transform.SetParent(this.gameObject.transform);
		Attack1.transform.localPosition = new Vector3(486.5f,-513.3f,0f);
		Attack1.transform.localScale = Vector3.one;
		yield return new WaitForSeconds(1f);
		Util.CallMethod("audio", "playsound", "xinshou_king_die");
		gamemager.ShowBeAtkAnima(show);
		
		yield return new WaitForSeconds(2f);
		object[] obj = Util.CallGlobalMethod("GetStringbyID", "T_6739");
		msgcall = TalkOfTwo;
		string talkstr = (string)obj[0];
		msgObj.SetActive(true);
		MsgText.SetText(talkstr, "", 0.2f, 0.01f, null, msgcall, 0.3f);
		msgtextobj.transform.localPosition = new Vector3(0f,-1000f,0f);
		playerobj.transform.localPosition = new Vector3(500, vPlayerPos.y, vPlayerPos.z);
		
		// The catapult phalanx is created now; Talkof2 activates it and pans the camera to it.
		GameObject Mangone = Resources.Load("Catapult_phalanx") as GameObject;
		Mangone = GameObject.Instantiate(Mangone);
		Mangone.transform.SetParent(this.gameObject.transform);
		Mangone.transform.localPosition = new Vector3(1927f,-521f,0f);
		Mangone.transform.localScale = Vector3.one;
		MangoneNode = Mangone;
		iTween.MoveTo(playerobj, iTween.Hash("position",vPlayerPos, "time",0.2f, "islocal",true));
		iTween.MoveTo(msgtextobj, iTween.Hash("position",new Vector3(0f,-488f,0f), "time",0.2f, "delay", 0.25f, "islocal",true));
		
	}
	
	IEnumerator Talkof2()
	{
		//推出床弩退出护卫车，出现投石车
		logmager.AddDataToList("NewbieCityAtk2", "movetoMangone", "Newbie");
        MangoneNode.SetActive(true);
        MY_Catapult1.SetActive(false);
        MY_Catapult2.SetActive(true);
        
		citymager.SetAutoMove(MangoneNode.transform.position, 1f);
		Util.CallMethod("audio", "playsound", "yx_march_begin");
		
		yield return new WaitForSeconds(2f);

		object[] obj = Util.CallGlobalMethod("GetStringbyID", "T_6740");
		msgcall = TalkOfThree;
		string talkstr = (string)obj[0];
		msgObj.SetActive(true);
		MsgText.SetText(talkstr, "", 0.2f, 0.01f, null, msgcall, 0.3f);
		msgtextobj.transform.localPosition = new Vector3(0f,-1000f,0f);
		playerobj.transform.localPosition = new Vector3(500, vPlayerPos.y, vPlayerPos.z);
		iTween.MoveTo(playerobj, iTween.Hash("position",vPlayerPos, "time",0.2f, "islocal",true));
		iTween.MoveTo(msgtextobj, iTween.Hash("position",new Vector3(0f,-488f,0f), "time",0.2f, "delay", 0.25f, "islocal",true));
	}
	
	IEnumerator Talkof3()
	{
		//发出石弹
		GameObject stone = Resources.Load("Catapult") as GameObject;
		// The Catapult field is overwritten with this instance, and Talkof3 destroys it after the
		// wall hits.
		stone = GameObject.Instantiate(stone);
		stone.transform.SetParent(this.gameObject.transform);
		stone.transform.localPosition = Vector3.zero;
		stone.transform.localScale = Vector3.one;
		Catapult = stone;
		
		//投石车移动至城门
		logmager.AddDataToList("NewbieCityAtk3", "movetodoor", "Newbie");
		citymager.SetAutoMove(endpos, 1f);
		Util.CallMethod("audio", "playsound", "yx_march_begin");
		yield return new WaitForSeconds(1f);
		Catapult.SetActive(true);
		yield return new WaitForSeconds(3f);
		Util.CallMethod("audio", "playsound", "SiegeBom");
		
		// There are three wall hits, each with a 1 s shake of the GUI camera. Each wall state is
		// hidden before the next one appears, so only one is visible at a time, while the break
		// effects appear from the second hit on.
		Wall.SetActive(true);
		iTween.ShakePosition(Cameramove.gameObject,new Vector3(0,20,0),1);
		yield return new WaitForSeconds(1f);
		Wall.SetActive(false);
		yield return new WaitForSeconds(1f);
		Wall1.SetActive(true);
		Break1.SetActive(true);
		iTween.ShakePosition(Cameramove.gameObject,new Vector3(0,20,0),1);
		yield return new WaitForSeconds(1f);
		Util.CallMethod("audio", "playsound", "SiegeBom");
		Wall1.SetActive(false);
		Break1.SetActive(false);
		yield return new WaitForSeconds(1f);
		Wall2.SetActive(true);
		Break.SetActive(true);
		iTween.ShakePosition(Cameramove.gameObject,new Vector3(0,20,0),1);
		yield return new WaitForSeconds(2f);
		Wall2.SetActive(false);
		GameObject.Destroy(Catapult);
		
		yield return new WaitForSeconds(2f);
		
		object[] obj = Util.CallGlobalMethod("GetStringbyID", "T_6741");
		msgcall = TalkOfFour;
		string talkstr = (string)obj[0];
		msgObj.SetActive(true);
		MsgText.SetText(talkstr, "", 0.2f, 0.01f, null, msgcall, 0.3f);
		msgtextobj.transform.localPosition = new Vector3(0f,-1000f,0f);
		playerobj.transform.localPosition = new Vector3(500, vPlayerPos.y, vPlayerPos.z);
		iTween.MoveTo(playerobj, iTween.Hash("position",vPlayerPos, "time",0.2f, "islocal",true));
		iTween.MoveTo(msgtextobj, iTween.Hash("position",new Vector3(0f,-488f,0f), "time",0.2f, "delay", 0.25f, "islocal",true));
	}
	
	IEnumerator Talkof4()
	{
		//回退至大石弩位置
		logmager.AddDataToList("NewbieCityAtk4", "counterattack", "Newbie");
		Util.CallMethod("audio", "playsound", "yx_train_complated");
		blood1.SetActive(true);
		Catapult_3.SetActive(true);
		yield return new WaitForSeconds(5f);
		// The camera travels to the phalanx over 2 s, which the following 2 s wait matches.
		citymager.SetAutoMove(MangoneNode.transform.position, 2f);
		yield return new WaitForSeconds(2f);
		Fire.SetActive(true);
		Boom2.SetActive(true);
		iTween.ShakePosition(Cameramove.gameObject,new Vector3(0,20,0),1);
		yield return new WaitForSeconds(2f);
		Boom2.SetActive(false);
		Boom1.SetActive(true);
		iTween.ShakePosition(Cameramove.gameObject,new Vector3(0,20,0),1);
		yield return new WaitForSeconds(1.5f);
		
		//返回
		citymager.SetAutoMove(endpos, 1f);
		Catapult_3.SetActive(false);
		yield return new WaitForSeconds(3f);
		// The phalanx is destroyed, and a Broken_catapult instance at (1556, -663) takes its place
		// as MangoneDieNode, which Talkof5 destroys.
		GameObject.Destroy(MangoneNode);
		BackAnima();	//其它路的军兵都回去
		GameObject die = Resources.Load("Broken_catapult") as GameObject;
		die = GameObject.Instantiate(die);
		die.transform.SetParent(this.gameObject.transform);
		die.transform.localPosition = new Vector3(1556f,-663f,0f);
		die.transform.localScale = Vector3.one;
		MangoneDieNode = die;
		yield return new WaitForSeconds(3f);
		
		//撤退
		citymager.SetAutoMove(MangoneDieNode.transform.position, 1f);
		Util.CallMethod("audio", "playsound", "yx_march_begin");
		MangoneDieNode.SetActive(true);
		Corpse_two.SetActive(true);
		
		yield return new WaitForSeconds(1f);
		object[] obj = Util.CallGlobalMethod("GetStringbyID", "T_6742");
		msgcall = TalkofFive;
		string talkstr = (string)obj[0];
		msgObj.SetActive(true);
		MsgText.SetText(talkstr, "", 0.2f, 0.01f, null, msgcall, 0.3f);
		msgtextobj.transform.localPosition = new Vector3(0f,-1000f,0f);
		playerobj.transform.localPosition = new Vector3(500, vPlayerPos.y, vPlayerPos.z);
		iTween.MoveTo(playerobj, iTween.Hash("position",vPlayerPos, "time",0.2f, "islocal",true));
		iTween.MoveTo(msgtextobj, iTween.Hash("position",new Vector3(0f,-488f,0f), "time",0.2f, "delay", 0.25f, "islocal",true));

	}
	
	IEnumerator Talkof5()
	{
		//回城
		logmager.AddDataToList("NewbieCityAtk5", "movetotown", "Newbie");
		// vTownPos is set in Init; the camera heads there, and after 1 s TalkOfEnd tears the
		// sequence down.
		citymager.SetAutoMove(vTownPos, 1f);
		GameObject.Destroy(MangoneDieNode);
		Util.CallMethod("audio", "playsound", "yx_march_begin");
		yield return new WaitForSeconds(1f);
		TalkOfEnd();
	}
	
	/// <summary>
	/// Entry point, run as a coroutine. scr is kept so TalkOfEnd can call EndCityAnima. Setting
	/// bCityAnima and animascr hands this object to the touch handler until TalkOfEnd clears the
	/// flag.
	/// </summary>
	public IEnumerator Begnin(Vector3 vPos, NoviceGuideCtr scr)
	{
		Init();
		vOrignalPos = vPos;
		// These map objects stay hidden for the whole sequence and are re-enabled in TalkOfEnd.
		OtherPicObj.SetActive(false);
		AnimaObj.SetActive(false);
        Util.CallGlobalMethod("tallk_effectend");
		guidescr = scr;
		Touchscr.bCityAnima = true;
		Touchscr.animascr = this;
		Util.CallMethod("audio", "playsound", "yx_march_begin");
		vOrignalPos = vPos;
		yield return new WaitForSeconds(0.1f);
		
		Util.CallMethod("audio", "playsound", "xinshou_neicheng_action1");
		
		//播放文字
		object[] obj = Util.CallGlobalMethod("GetStringbyID", "T_6743");
		msgcall = TalkOfZero;
		string talkstr = (string)obj[0];
		msgObj.SetActive(true);
		MsgText.SetText(talkstr, "", 0.2f, 0.01f, null, msgcall, 0.3f);
		msgtextobj.transform.localPosition = new Vector3(0f,-1000f,0f);
		playerobj.transform.localPosition = new Vector3(500, vPlayerPos.y, vPlayerPos.z);
		iTween.MoveTo(playerobj, iTween.Hash("position",vPlayerPos, "time",0.2f, "islocal",true));
		iTween.MoveTo(msgtextobj, iTween.Hash("position",new Vector3(0f,-488f,0f), "time",0.2f, "delay", 0.25f, "islocal",true));
		
	}
	
	/// <summary>
	/// Spawns the standing own-side troops once, then starts the soldier batches; RandomCreate is
	/// started by its name.
	/// </summary>
	public void StartAnima()
	{
		CreatOtherAnima();
		StartCoroutine("RandomCreate");
	}
	
	/// <summary>
	/// Pans the camera to startpos at speed 0.4, then after 1 s back to endpos.
	/// </summary>
	IEnumerator MoveCamera()
	{
		citymager.SetAutoMove(startpos, 0.4f);
		yield return new WaitForSeconds(1f);
		citymager.SetAutoMove(endpos, 1f);
	}
	
	/// <summary>
	/// Adds 3 to 5 soldiers every 0.2 s (Range's int maximum is exclusive) while AnimaList.Count is
	/// below nMax. With nMax 25 and 24 soldiers, one more batch of 5 brings the total to 29.
	/// </summary>
	IEnumerator RandomCreate()
	{
		while(AnimaList.Count < nMax)
		{
			int nCount = UnityEngine.Random.Range(3, 6);
			
			for(int i=0; i<nCount; i++)
			{
				CreateAnima();
			}
			
			yield return new WaitForSeconds(0.2f);
		}
	}

    /// <summary>
    /// Kills each tracked soldier within nBombRange of vPos; vPos must be a world position because
    /// it is compared with transform.position. Soldiers without MoveAnima are skipped.
    /// </summary>
    public void BombClick(Vector3 vPos)
    {
        Debug.Log(vPos);

        for (int i=0; i<AnimaList.Count; i++)
        {
            if (Vector3.Distance(vPos, AnimaList[i].transform.position) < nBombRange)
            {
                MoveAnima MA = AnimaList[i].GetComponent<MoveAnima>();

                if(MA != null)
                    MA.PlayDieAnimaByBomb();
            }
        }
    }

    /// <summary>
    /// Sends every tracked soldier that has a MoveAnima back; Talkof4 calls this when the fighting
    /// ends.
    /// </summary>
    void BackAnima()
    {
        for (int i = 0; i < AnimaList.Count; i++)
        {
            MoveAnima MA = AnimaList[i].GetComponent<MoveAnima>();

            if (MA != null)
                MA.PlayBackAnima();
        }

    }
	
	/// <summary>
	/// One soldier per soilderendpath child, spawned 0.5 s apart, walks all of soilderpath and then
	/// that end point. The spare last slot of AnimaPath1 is rewritten for each soldier, so WalkPath
	/// receives a copy. For example, 3 path points and 2 end points give two soldiers with 4-point
	/// paths.
	/// </summary>
	IEnumerator GoToCityDoor()
	{
		//进城门动画
		Transform t1 = Util.Get<Transform>(this.transform, "soilderpath");
		Transform[] AnimaPath1 = new Transform[t1.childCount + 1];
		
		for(int i=0; i<t1.childCount; i++)
		{
			AnimaPath1[i] = t1.FindChild(i.ToString());
		}
		
		Transform t2 = Util.Get<Transform>(this.transform, "soilderendpath");
		Transform[] AnimaPath2 = new Transform[t2.childCount];
		
		for(int i=0; i<t2.childCount; i++)
		{
			AnimaPath2[i] = t2.FindChild(i.ToString());
		}

		for(int i=0; i<t2.childCount; i++)
		{
			AnimaPath1[AnimaPath1.Length-1] = AnimaPath2[i];
			GameObject go = GameObject.Instantiate(Animapre);
			go.SetActive(true);
			go.transform.SetParent(AnimaParent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			MoveAnima scr = go.GetComponent<MoveAnima>();
			scr.nLoopType = 3;
			scr.fSpeed = 120f;
			
			scr.WalkPath = new Transform[AnimaPath1.Length];
			for(int j=0; j<AnimaPath1.Length; j++)
			{
				scr.WalkPath[j] = AnimaPath1[j];
			}
			
			scr.SetAnimaType(0);
			scr.StartAnima();
			
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	/// <summary>
	/// Type 0 uses lanes 0 to 9 and type 1 uses lanes 10 and up. The clamp keeps the index inside
	/// BeginList, so with 8 lanes a type-0 roll of 9 becomes 7. EndList needs at least as many
	/// entries, since the same index picks the end point.
	/// </summary>
	void CreateAnima()
	{
		GameObject go = GameObject.Instantiate(Animapre);
		go.SetActive(true);
		go.transform.SetParent(AnimaParent);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		
		MoveAnima scr = go.GetComponent<MoveAnima>();
		
		// Range(0, 2) yields 0 or 1, so both types are equally likely.
		int nType = UnityEngine.Random.Range(0, 2);
		nType = nType > 1 ? 1 : nType;
		
		int num = UnityEngine.Random.Range(0, BeginList.Count);
		if(nType == 0)
		{
			num = UnityEngine.Random.Range(0, 10);
		}
		else
		{
			num = UnityEngine.Random.Range(10, BeginList.Count);
		}
		
		num = num > BeginList.Count-1 ? BeginList.Count-1 : num;
		scr.WalkPath = new Transform[2];
		scr.WalkPath[0] = BeginList[num];
		scr.WalkPath[1] = EndList[num];
		scr.SetAnimaType(nType);
		scr.StartAnima();
		
		
		AnimaList.Add(go);
	}
	
	/// <summary>
	/// One standing troop is placed at each Myown child's local position; none of them are added to
	/// AnimaList.
	/// </summary>
	void CreatOtherAnima()
	{
		for(int i=0; i<MyownList.Count; i++)
		{
			GameObject go = GameObject.Instantiate(Animaown);
			go.SetActive(true);
			go.transform.SetParent(AnimaParent);
			go.transform.localPosition = MyownList[i].localPosition;
			go.transform.localScale = Vector3.one;
			go.GetComponent<Atkstandanima>().StartOtherAnima();
		}
	}
}
