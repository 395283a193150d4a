/*
 * Drives a character that moves, talks and uses items in a scene. The per-frame update() feeds the
 * PathMovementController, animator, speech bubble, attribute-gain popups and distance-based
 * volume, while onGameTimeUpdate advances the goods pack and the action controller. moveTo maps
 * start and end points onto the map's walkable lines, asks the Map for a shortest path, and hands
 * it to the movement controller; the controller's callbacks registered in Awake then play run or
 * idle animations, fire a one-shot arrival callback or enter the booked place, and raise
 * subscriber events. Pack changes call back to rebuild the item action list, and every scene or
 * reset path goes through _resetInfo. init and the reset paths call actController, which this
 * class returns as null, so a derived class must supply it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using GameLogic;

/// <summary>
/// Unity adds the PathMovementController when this component is added, and Awake fetches it into
/// m_movement, which update, moveTo and halt use without null checks.
/// </summary>
[RequireComponent(typeof(PathMovementController))]
public class Character : Part, GameLogic.ILogicObject, IGoodsPackOwner
{
	/// <summary>
	/// Sets the Part kind and id at construction, before Unity calls Awake.
	/// </summary>
	public Character()
	{
		m_type = Type.CHARACTER;
		partId = 1;
	}
	
	/// <summary>
	/// Signature of the one-shot arrival callback passed to moveTo; it is called with null on
	/// arrival and then cleared, so it fires at most once per moveTo.
	/// </summary>
	public delegate void moveEvent(object obj=null);
	public delegate void onMoveStartDelegate();
	public delegate void onMoveStopDelegate();
	public delegate void onActionUpdateDelegate(Part p);
	public delegate void onActionClassUpdateDelegate(Part p, bool isAdd);
	public delegate void onActionClassResetDelegate();
	public delegate void onLeaveSceneDelegate(Character character, GameScene targetScene);
	
	/// <summary>
	/// Subscribers attach only through the register/release pairs below; a release must pass the
	/// same delegate instance that was registered to remove it.
	/// </summary>
	private event onMoveStopDelegate _onMoveStopEvent;
    private event onMoveStartDelegate _onMoveStartEvent;
	private event onActionUpdateDelegate _onActionUpdate;
	private event onActionClassUpdateDelegate _onActionClassUpdate;
	private event onActionClassResetDelegate _onActionClassReset;
	private	event onLeaveSceneDelegate _onLeaveSceneEvent;
	
	/// <summary>
	/// Rebuilt from scratch by _buildActions on every pack change: one Action per action id of each
	/// item, so two items sharing an id give two entries.
	/// </summary>
	protected List<Action> m_itemActs = new List<Action>();
	public List<Action> itemActs {get{ return m_itemActs;}}
	
	public Canvas canvas{get{return m_canvas;}}
	public virtual string titleName
	{
		get
		{
			return partName;
		}
	}
	
	
	/// <summary>
	/// Returns null here; derived classes expose their own logic conditions and functions.
	/// </summary>
	public virtual Dictionary<string, GameLogic.ConditionData> conditionDict
	{
		get
		{
			return null;
		}
	}
	
	public virtual Dictionary<string, GameLogic.FunctionData> functionDict
	{
		get
		{
			return null;
		}
	}
	
	/// <summary>
	/// The index node is keyed by partName, the same value the base titleName returns.
	/// </summary>
	public virtual IndexNode<GameLogic.ILogicObject> createIndexNode()
	{
		return new IndexNode<GameLogic.ILogicObject>(this.partName, this);
	}

	protected virtual void onMoveStart(){}
	protected virtual void onMoving(){}
	protected virtual void onMoveEnd(){}
	protected virtual void onVerticalMovement(bool isVer){}
	
	/// <summary>
	/// These forward to m_animator, which is only set in Awake, so reading them earlier throws.
	/// </summary>
	public CharacterAnimator.State state{get{return m_animator.state;}}
	public CharacterAnimator.StateType stateType{get{return m_animator.currentStateType;}}
	public CharacterAnimator animator{get{return m_animator;}}
	public Sprite faceSprite{get{return m_animator.faceSprite;}}
	public virtual bool canChangeScene{get{return true;}}
	public virtual bool canDoAct{get{return true;}}
	/// <summary>
	/// The place this character has booked; arriving after a move without a callback enters it, and
	/// cancelBook removes the booking.
	/// </summary>
	public Goods.UserPlace targetPlace{get{return m_targetPlace;}set{m_targetPlace = value;}}
	/// <summary>
	/// The resting depth captured in Awake; init, resetLayer and _resetInfo put the z position back
	/// to it.
	/// </summary>
	public float layer{get{return m_layer;}}
	public virtual int homeId{get{return -1;}}
	public virtual int schoolId{get{return -1;}}
	public virtual int companyId{get{return -1;}}
	
	
	/// <summary>
	/// The base allows every action; the answer is cached per action id in actEnabledDict_Pack.
	/// </summary>
	public virtual bool canAct(Action act){return true;}
	public virtual ActionController actController
	{
		get
		{
			return null;
		}
	}
	
	//feature 0
	public void registerMoveEvent(onMoveStartDelegate startEvent, onMoveStopDelegate stopEvent)
	{
		// Adding the same delegate twice makes it run twice per event and needs two releases to
		// remove.
		this._onMoveStartEvent += startEvent;
		this._onMoveStopEvent += stopEvent;
	}
	
	public void releaseMoveEvent(onMoveStartDelegate startEvent, onMoveStopDelegate stopEvent)
	{
		this._onMoveStartEvent -= startEvent;
		this._onMoveStopEvent -= stopEvent;
	}
	
	public void registerActionEvent(onActionUpdateDelegate act, onActionClassUpdateDelegate actClass, onActionClassResetDelegate reset)
	{
		this._onActionUpdate += act;
		this._onActionClassUpdate += actClass;
		this._onActionClassReset += reset;
	}
	
	public void releaseActionEvent(onActionUpdateDelegate act, onActionClassUpdateDelegate actClass, onActionClassResetDelegate reset)
	{
		this._onActionUpdate -= act;
		this._onActionClassUpdate -= actClass;
		this._onActionClassReset -= reset;
	}
	
	public void registerLeaveSceneEvent(onLeaveSceneDelegate del)
	{
		this._onLeaveSceneEvent += del;
	}
	
	public void releaseLeaveSceneEvent(onLeaveSceneDelegate del)
	{
		this._onLeaveSceneEvent -= del;
	}
	
	//feature 1
	public Dictionary<string, AttributeObject> attributeDict = new Dictionary<string, AttributeObject>();
		
	/// <summary>
	/// Throws for an unknown name instead of returning null, so callers expecting a missing
	/// attribute should check attributeDict first.
	/// </summary>
	public AttributeObject getAttribute(string name)
	{
		if(!attributeDict.ContainsKey(name))
		{
			throw new Exception("该属性不存在!:" + name);
		}
		return attributeDict[name];
	}

    public GoodsPack goodsPack = new GoodsPack();
	
	/// <summary>
	/// m_movement and m_animator are fetched before idle() because idle plays an animation;
	/// m_audioPlayer is still null at that point, so idle's audio stop is skipped.
	/// </summary>
	private void Awake()
	{
        m_movement = transform.GetComponent<PathMovementController>();
        // The controller calls back on flip, move start, move end and vertical movement; these
        // four private handlers are the only way movement reaches this class.
        m_movement.registerEvent(_onFlip,  _onMoveStart,  _onMoveEnd, _onVerticalMovement);
        m_animator = GetComponentInChildren<CharacterAnimator>();
        idle();
		m_layer = transform.position.z;
		m_audioPlayer = GetComponent<AudioPlayer>();
		
		// Resting positions of the three popups, restored by _updateAttributeUpUI when a popup
		// ends and by _resetInfo.
		m_upUIConPos = uiConUp.localPosition;
		m_upUIWisPos = uiWisUp.localPosition;
		m_upUICharmPos = uiCharmUp.localPosition;
		
		goodsPack.bind(this);
		
		// Expects a child named exactly "Canvas"; without it GetComponent is called on null and
		// Awake fails.
		m_canvas = transform.FindChild("Canvas").GetComponent<Canvas>();
	}
	
	private void Start()
	{
	}
	
	/// <summary>
	/// Keeps sound effects at the system volume, and offsets the think bubble while sleeping by
	/// facing side: scale.x below zero puts it at (130, -35), otherwise at (-80, -35); any other
	/// state centers it.
	/// </summary>
	private void Update()
	{
		if(m_audioPlayer != null)
		{
			m_audioPlayer.volumeSystemRate = GameWorldManager.instance.system.audio_SoundEffectVolume;
		}
		if(thinker.isActiveAndEnabled)
		{
		    if(m_animator.state == CharacterAnimator.State.Sleeping)
		    {
                if (transform.localScale.x < 0)
                {
                   thinker.transform.localPosition = new Vector3(130, -35);
                }
                else
                {
                       thinker.transform.localPosition = new Vector3(-80, -35);
                }
		    }
		    else
			{
				thinker.transform.localPosition = new Vector3(0, 0);
			}
		}
	}
	
	/// <summary>
	/// Hooks the action start/end handlers into the controller and snaps z back to the resting
	/// layer.
	/// </summary>
	public virtual void init()
	{
		actController.registerActionStartEvent(this._onActionStart);
		actController.registerActionEndedEvent(this._onActionEnded);
		var destPos = transform.position;
		destPos.z = m_layer;
		transform.position = destPos;
	}
	
	/// <summary>
	/// Clears the pack before the shared reset so pack callbacks run first, then lets the derived
	/// class reset its own data.
	/// </summary>
	public void resetInfo()
	{
		goodsPack.clear();
		_resetInfo();
		_onResetInfo();
	}
	
	/// <summary>
	/// m_moveEndEvent is cleared and the booking cancelled before halt(); if halting reports a move
	/// end, _onMoveEnd then finds no callback and no booked place, so nothing is entered.
	/// </summary>
	protected void _resetInfo()
	{
	    if(m_audioPlayer != null)
	    {
	        m_audioPlayer.stopAudio();
	    }
		m_moveEndEvent = null;
		cancelBook();
		// Stops the current action with the System interrupt type.
		actController.stopAction(ActionController.InterruptType.System, true);
		Vector3 destPos= transform.position;
		destPos.z = m_layer;
		transform.position = destPos;
		uiConUp.localPosition = m_upUIConPos;
		uiWisUp.localPosition = m_upUIWisPos;
		uiCharmUp.localPosition = m_upUICharmPos;
		// Popups are hidden and their timers zeroed, because _showUpUI refuses to show a popup
		// whose timer is still above zero.
		uiConUp.gameObject.SetActive(false);
		uiWisUp.gameObject.SetActive(false);
		uiCharmUp.gameObject.SetActive(false);
		m_upUIConTimer = 0;
		m_upUIWisTimer = 0;
		m_upUICharmTimer = 0;
		// A zero speak timer makes the next say open the frame fresh instead of competing with a
		// current word.
		m_speakTimer = 0;
		m_waitAnim = null;
		m_wordList.Clear();
		halt ();
		thinkEnd();
		uiSpeakFrame.gameObject.SetActive(false);
	}
	
	protected virtual void _onResetInfo(){}
	
	/// <summary>
	/// Face fields are pushed to the animator only when they differ, so values changed by xml_load
	/// or setters take effect here on the next update.
	/// </summary>
	public override void update(float deltaTime)
	{
		if (faceId != m_animator.faceId)
		{
			m_animator.faceId = faceId;
		}
		if(faceAgeType != m_animator.faceAgeType)
		{
			m_animator.faceAgeType = faceAgeType;
		}
        // Movement steps before onMoving so the hook sees this frame's position.
        m_movement.update(deltaTime);
        if (m_movement.state == PathMovementController.State.Move)
        {
            this.onMoving();
        }
		this._updateUIDirection();
		// Speech counts down with Unity's frame time rather than the deltaTime passed in.
		_updateSpeak(Time.deltaTime);
		
		_onUpdate(deltaTime);
		// Each popup animates only while its object is active, after _showUpUI has activated it.
		if(uiConUp.gameObject.activeSelf)
		{
			_updateAttributeUpUI(uiConUp, m_upUIConPos, ref m_upUIConTimer);
		}
		if(uiWisUp.gameObject.activeSelf)
		{
			_updateAttributeUpUI(uiWisUp, m_upUIWisPos, ref m_upUIWisTimer);
		}
		if(uiCharmUp.gameObject.activeSelf)
		{
			_updateAttributeUpUI(uiCharmUp, m_upUICharmPos, ref m_upUICharmTimer);
		}
		_audioDecay();
	}
	
	/// <summary>
	/// Game time goes to the pack first, then the action controller, then the derived hook.
	/// </summary>
	public void onGameTimeUpdate(float gameDeltaTime)
	{
		goodsPack.onGameTimeUpdate(gameDeltaTime);
		actController.update(gameDeltaTime);
		_onGameTimeUpdate(gameDeltaTime);
	}
	
	//增益属性显示
	public float attributeUpUITime = 1.0f;
	public float attributeUpSpeed = 40;
	protected float m_upUIConTimer = 0;
	protected float m_upUIWisTimer = 0;
	protected float m_upUICharmTimer = 0;
	protected Vector3 m_upUIConPos;
	protected Vector3 m_upUIWisPos;
	protected Vector3 m_upUICharmPos;
	
	/// <summary>
	/// Rises and fades a popup until its timer runs out, and freezes while the game is paused.
	/// Example with time 1.0 and speed 40: a 0.02 s frame leaves timer 0.98, moves up 0.8 units and
	/// sets alpha to 0.98; once the timer drops to zero or below, the popup goes back to defaultPos
	/// and is hidden.
	/// </summary>
	private void _updateAttributeUpUI(RectTransform rt, Vector3 defaultPos, ref float timer)
	{
		if(GameWorldManager.instance.system.pause)
		{
			return;
		}
		var deltaTime = Time.deltaTime;
		if(timer > 0)
		{
			timer -= deltaTime;
			if(timer <= 0)
			{
				timer = 0;
				if(rt.gameObject.activeSelf)
				{
					rt.localPosition = defaultPos;
					rt.gameObject.SetActive(false);
				}
			}
			else
            {
				Vector3 speed = new Vector3(0, attributeUpSpeed * deltaTime, 0); 
				var rate = timer / attributeUpUITime;
				if(rt.gameObject.activeSelf)
				{
					rt.localPosition += speed;
					var images = rt.GetComponentsInChildren<Image>();
					foreach(var v in images)
					{
						var color = v.color;
						color.a = rate;
						v.color = color;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A gain during a running popup is ignored rather than restarting it; timer is passed by ref
	/// so the caller's field is set.
	/// </summary>
	protected void _showUpUI(RectTransform rt, ref float timer)
	{
		if(timer > 0)
		{
			return;
		}
		rt.gameObject.SetActive(true);
		timer = attributeUpUITime;
	}
	
	//area function
	protected virtual void _onUpdate(float deltaTime){}
	protected virtual void _onGameTimeUpdate(float gameDeltaTime){}
	//场景可行性
	public virtual bool scenePermission(GameScene gs)
	{
		return true;
	}
	
	//时间
	public void onYearChanged(int addYear)
	{
		_onYearChanged(addYear);
	}
	
	public void onSeasonChanged(int addSeason)
	{
		_onSeasonChanged(addSeason);
	}
	
	public void onDayChanged(int addDay)
	{
		_onDayChanged(addDay);
	}
	
	public void onHourChanged(int addHour)
	{
		_onHourChanged(addHour);
	}
	
	public void onMinuteChanged(int addMinute)
	{
		_onMinuteChanged(addMinute);
	}
	
	protected virtual void _onYearChanged(int addYear){}
	protected virtual void _onSeasonChanged(int addSeason){}
	protected virtual void _onDayChanged(int addDay){}
	protected virtual void _onHourChanged(int addHour){}
	protected virtual void _onMinuteChanged(int addMinute){}
	
	protected virtual void	_onLeaveScene(GameScene targetScene){}
	protected virtual void 	_onEnterScene(GameScene currentScene){}
	protected virtual void _onSceneChanged(GameScene scene){}
	
	// action function
	public void setFace(int faceId)
	{
		m_animator.faceId = faceId;
	}
	
	public void setFaceAgeType(int faceAgeType)
	{
		m_animator.faceAgeType = faceAgeType;
	}
	
	/// <summary>
	/// front places the character 0.02 below targetZ, otherwise 0.02 above; for example targetZ 5
	/// gives 4.98 in front and 5.02 behind.
	/// </summary>
	public void setLayer(float targetZ, bool front)
	{
		Vector3 destPos= transform.position;
		destPos.z = targetZ + (front ? -0.02f : 0.02f);
		transform.position = destPos;
	}
	
	public void resetLayer()
	{
		Vector3 destPos= transform.position;
		destPos.z = m_layer;
		transform.position = destPos;
	}
	
	
	/// <summary>
	/// Shows text in the bubble with a priority. While a word is showing, an equal or higher weight
	/// replaces it at once and drops the queue; a lower weight waits in a single slot that only a
	/// strictly higher weight can overwrite. Example: "A" at weight 1 shows; "B" at 0 waits; "C" at
	/// 2 replaces "A" and drops "B". Duration is length times characterTalkSpeed, raised to
	/// characterTalkMinTime; audio clip 1 plays even for a queued word.
	/// </summary>
	public void say(string text, int weight = 0)
	{
		if(text == null || text == string.Empty)
		{
			return;
		}
		GameWorldManager.SystemConfig sys = GameWorldManager.instance.system;
		if(m_speakTimer > 0)
		{
			if(weight >= m_currentWord.weight)
			{
				m_currentWord = new Word(text, weight);
				m_speakTimer =	text.Length * sys.characterTalkSpeed;
				if(m_speakTimer < sys.characterTalkMinTime)
				{
					m_speakTimer = sys.characterTalkMinTime;
				}
				_say(text);
				m_wordList.Clear();
			}
			else
			{
				// The queue never grows past one entry: the first waiting word is added, later
				// ones only overwrite it.
				if(m_wordList.Count == 0)
				{
					m_wordList.Add(new Word(text, weight));
				}
				else if(weight > m_wordList[0].weight)
				{
					m_wordList[0].text = text;
					m_wordList[0].weight = weight;
				}
			}
		}
		else
		{
			// Nothing is showing, so the frame is opened before the text is set.
			uiSpeakFrame.gameObject.SetActive(true);
			m_speakTimer =	text.Length * sys.characterTalkSpeed;
			if(m_speakTimer < sys.characterTalkMinTime)
			{
				m_speakTimer = sys.characterTalkMinTime;
			}
			m_currentWord = new Word(text, weight);
			_say(text);
		}
		if(m_audioPlayer != null)
		{
			m_audioPlayer.playAudio(1, true, 0f);
		}
	}
	
	private void _say(string text)
	{
		uiSpeakText.text = text;
	}
	
	/// <summary>
	/// Speaks through a newly created SystemSpeaker prefab and leaves this character's bubble and
	/// queue untouched.
	/// </summary>
	public void say_system(string text)
	{
		SystemSpeaker sp = PrefabFactory.instance.create<SystemSpeaker>(DataPathManager.resPrefabLoadPath + "Modules/GameSystemSpeaker");
		sp.say(text);
		if(m_audioPlayer != null)
		{
			m_audioPlayer.playAudio(1, true, 0f);
		}
	}
	
	public void think(string imageName, float time = 0)
	{
		thinker.openThinkBox(imageName, time);
	}
	
	public void thinkEnd()
	{
		thinker.closeThinkBox();
	}
	
	//异步
    public void playAnim(CharacterAnimator.State anim, Vector2 pos, bool isRight, bool noAnim = false)
    {
		m_animator.transform.localPosition = pos;
		if(!noAnim)
		{
			if(anim == CharacterAnimator.State.None)
			{
				anim = CharacterAnimator.State.Idle_Back;
			}
			m_animator.play(anim);
		}
		int dirRight = (isRight == true) ? 1 : -1;
		Vector3 scale = this.transform.localScale;
		if ((dirRight * scale.x) < 0.0f)
        {
            scale.x = scale.x * -1;
            transform.localScale = scale;
        }
		switch(anim)
    	{
    	case CharacterAnimator.State.Sit_Front:
    	case CharacterAnimator.State.Sit_Back:
        	m_audioPlayer.playAudio(2, false, 0f);
        	break;
		case CharacterAnimator.State.Sleep:
        	m_audioPlayer.playAudio(3, false, 0f);
        	break;
    	}
	}
	
	//同步
	public AnimState sitDown(bool isFront, bool isRight, bool skip = false)
	{
	    if (isFront)
	    {
	        m_animator.play(skip ? "Sitting_Front" : "Sit_Front");   
	    }
	    else
	    {
	        m_animator.play(skip ? "Sitting_Back" : "Sit_Back");    
	    }
		int dirRight = (isRight == true) ? 1 : -1;
		Vector3 scale = this.transform.localScale;
		if ((dirRight * scale.x) < 0.0f)
        {
            scale.x = scale.x * -1;
            transform.localScale = scale;
        }
		m_audioPlayer.playAudio(2, false, 0f);
		return m_animator.currentAnim;
	}

    //同步
    public AnimState sleep(bool isRight, bool skip = false)
    {
        m_animator.play(skip ? "Sleeping" : "Sleep");
        int dirRight = (isRight == true) ? 1 : -1;
        Vector3 scale = this.transform.localScale;
        if ((dirRight * scale.x) < 0.0f)
        {
            scale.x = scale.x * -1;
            transform.localScale = scale;
        }
        m_audioPlayer.playAudio(3, false, 0f);
        return m_animator.currentAnim;
    }	
	
	/// <summary>
	/// Clears any pending arrival callback as well as resetting the animator offset and sound.
	/// </summary>
	public void idle()
	{
		m_moveEndEvent = null;
		m_animator.transform.localPosition = Vector3.zero;
		m_animator.play("Idle_Front");
		if(m_audioPlayer != null)
		{
			m_audioPlayer.stopAudio();
		}
	}
	
    //right和left
    public void act(bool isRight)
    {
        m_animator.play("Idle_Back");
        int dirRight = (isRight == true) ? 1 : -1;
        Vector3 scale = this.transform.localScale;
        if ((dirRight * scale.x) < 0.0f)
        {
            scale.x = scale.x * -1;
            transform.localScale = scale;
        }
    }
	
	//背包
	public void onPackFull()
	{
		say("东西太多,拿不下了...");
	}
	
	/// <summary>
	/// Returns the first match in pack order, or null when none matches.
	/// </summary>
	public ItemGoods findItem(int itemId)
	{
		foreach(ItemGoods itemGoods in goodsPack.itemList)
		{
			if(itemGoods.itemId == itemId)
			{
				return itemGoods;
			}
		}
		return null;
	}
	
	public List<ItemGoods> findItemList(int itemId)
	{
		List<ItemGoods> ret = new List<ItemGoods>();
		foreach(ItemGoods itemGoods in goodsPack.itemList)
		{
			if(itemGoods.itemId == itemId)
			{
				ret.Add(itemGoods);
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Matches on the table data's ClassId rather than the item id, returning the first hit or
	/// null.
	/// </summary>
	public ItemGoods findItemByClass(int classId)
	{
		foreach(ItemGoods itemGoods in goodsPack.itemList)
		{
			TBL_Item itemData = itemGoods.itemData;
			if(itemData.ClassId == classId)
			{
				return itemGoods;
			}
		}
		return null;
	}
	
	public List<ItemGoods> findItemListByClass(int classId)
	{
		List<ItemGoods> ret = new List<ItemGoods>();
		foreach(ItemGoods itemGoods in goodsPack.itemList)
		{
			if(itemGoods.itemData.ClassId == classId)
			{
				ret.Add(itemGoods);
			}
		}
		return ret;
	}
	
	
	/// <summary>
	/// The item that does not fit is created in the pack of the scene the character is in, placed
	/// at the character's x and y while keeping the item's own z, and made visible.
	/// </summary>
	public void onPackFull(TBL_Item item)
	{
		onPackFull();
		ItemGoods ig = locatedScene.goodsPack.create(item, false);
		Vector3 destPos = transform.localPosition;
		destPos.z = ig.transform.localPosition.z;
		ig.transform.localPosition = destPos;
		ig.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Returns null without touching the pack when the id is not in the item table.
	/// </summary>
	public ItemGoods createItem(int itemId)
	{
		TBL_Item itemData;
		if(! TableDataManager<TBL_Item>.instance.getTbls().TryGetValue(itemId, out itemData))
		{
			return null;
		}
		
		return goodsPack.create(itemData, false);
	}
	
	/// <summary>
	/// For stackable items (StackNum above zero) the target switches to the result of
	/// findMinNumStackItemGoods before destroy is called with 1.
	/// </summary>
	public void destroyItem(int itemId)
	{
		ItemGoods itemGoods = goodsPack.findItemGoods(itemId);
		
		if(itemGoods == null)
		{
			return;
		}
		
		if(itemGoods.itemData.StackNum > 0)
		{
			itemGoods = goodsPack.findMinNumStackItemGoods(itemId);
		}
		goodsPack.destroy(itemGoods, 1);
	}
	
	/// <summary>
	/// Returns false for goods not in this pack instead of passing them to the pack.
	/// </summary>
	public bool discardItem(ItemGoods ig, IGoodsPackOwner target = null)
	{
		if(!goodsPack.itemList.Contains(ig))
		{
			return false;
		}
		return goodsPack.discard(ig, target);
	}
	
	/// <summary>
	/// Checks only this pack's capacity, then lets the source pack swap the goods over.
	/// </summary>
	public bool getItem(ItemGoods ig, GoodsPack from)
	{
	    if (!goodsPack.canAddItem(ig.itemData, ig.count))
        {
            return false;
        }
        return from.swap(ig, this.goodsPack);      
	}
	
	/// <summary>
	/// The receiving pack must accept the item class and have room before the swap is attempted.
	/// </summary>
	public bool giveItem(ItemGoods ig, GoodsPack to)
	{
		if(!to.checkGoodsClass(ig.itemData.ClassId))
		{
			return false;
		}
        if (!to.canAddItem(ig.itemData, ig.count))
        {
            return false;
        }
        return this.goodsPack.swap(ig, to);      
	}
	
	/// <summary>
	/// Actions are rebuilt before the derived hook so it sees the updated lists.
	/// </summary>
	public void onAddItem(ItemGoods ig, bool isLoadData)
    {
       	_buildActions();
        _onAddItem(ig, isLoadData);
    }

    public void onRemoveItem(ItemGoods ig)
    {
      	_buildActions();
        _onRemoveItem(ig);
    }
	
    /// <summary>
    /// Destroys the game object of each item still listed, then lets the derived class react.
    /// </summary>
    public void onClearPack()
    {
        foreach(ItemGoods itemGoods in goodsPack.itemList)
		{
			Destroy(itemGoods.gameObject);
		}
        _onClearPack();
    }
	
    protected virtual void _onAddItem(ItemGoods ig, bool isLoadData){}
    protected virtual void _onRemoveItem(ItemGoods ig){}
    protected virtual void _onClearPack(){}
    
    
    /// <summary>
    /// Unknown action ids are logged and skipped; the enabled map keeps one canAct answer per
    /// action id, taken from its first Action.
    /// </summary>
    private void _buildActions()
    {
        m_itemActs.Clear();
        Dictionary<int, TBL_Action> tb_actions = TableDataManager<TBL_Action>.instance.getTbls();
        foreach (var ig in goodsPack.itemList)
        {
            foreach (int actId in ig.actionIDList)
            {
                if(!tb_actions.ContainsKey(actId))
                {
                    Debug.LogWarning("Not found actId :" + actId);
                    continue;
                }
                m_itemActs.Add(new Action(tb_actions[actId], ig, ig));
            }
        }
		
		actEnabledDict_Pack.Clear();
		foreach(var act in m_itemActs)
		{
			if(!actEnabledDict_Pack.ContainsKey(act.data.ActionId))
			{
				actEnabledDict_Pack[act.data.ActionId] = canAct(act);
			}
		}
    }
	/// <summary>
	/// Read by onGoodsUseUp to decide whether to switch to the goods' own action; nothing in this
	/// class adds to it.
	/// </summary>
	[HideInInspector]
	public Dictionary<int, bool> actEnabledDict_Goods = new Dictionary<int, bool>();
	[HideInInspector]
	public Dictionary<int, bool> actEnabledDict_Pack = new Dictionary<int, bool>();
	
	/// <summary>
	/// Clears the cache first, so canAct is asked again on every call; each enabled Action is
	/// returned, including several sharing an id.
	/// </summary>
	public List<Action> getPackEnabledActList()
	{
		List<Action> ret = new List<Action>();
		actEnabledDict_Pack.Clear();
		foreach(var act in m_itemActs)
		{
			if(!actEnabledDict_Pack.ContainsKey(act.data.ActionId))
			{
				actEnabledDict_Pack[act.data.ActionId] = canAct(act);
			}
			if(actEnabledDict_Pack[act.data.ActionId])
			{
				ret.Add(act);
			}
		}
		return ret;
	}
	
	//anim and move
	public void leaveGoods()
	{
		if(currentEnterGoods != null)
		{
			currentEnterGoods.leave(this);
		}
	}

    /// <summary>
    /// Removes this character from the place's book list and forgets the place; nothing happens
    /// when no place is booked.
    /// </summary>
    public void cancelBook()
    {
		if(m_targetPlace != null)
		{
			m_targetPlace.bookList.Remove(this);
			m_targetPlace = null;
		}
    }
	
	public virtual void onBookPlaceEmpty(Goods g){}
	public virtual void onBookPlaceEngaged(Goods g){}
	
	public virtual bool reaction(int reactId, float SayChance = 100)
	{
		return true;
	}
	
	public virtual void onEnterGoods(Goods goods){}
	public virtual void onLeaveGoods(Goods goods){}
	public virtual void onGoodsEngaged(Goods goods){}
	public virtual void onGoodsEmpty(Goods goods){}
	public virtual void onUsedGoodsActUpdate(Goods goods){}
	
	//物品用完
	public void onGoodsUseUp(Goods goods)
	{
		if(actController.currentAct != null)
		{
			int actId = actController.currentAct.data.ActionId;
			if(goods.actionIDList.Contains(actId))
			{
				if(goods.actionDict.ContainsKey(actId) && actEnabledDict_Goods[actId])
				{
					actController.stopAction(ActionController.InterruptType.System, false);
					actController.doAction(goods.actionDict[actId], false);
				}
				else
				{
					reaction(actController.currentAct.data.CostReAction);
					actController.stopAction(ActionController.InterruptType.GoodsUseUp, true);
				}
			}
		}
	}
	
	/// <summary>
	/// A pack item running out ends the action it drives, after the cost reaction.
	/// </summary>
	public void onPackItemGoodsUseUp(ItemGoods ig)
	{
		if(actController.currentAct != null)
		{
			int actId = actController.currentAct.data.ActionId;
			if(ig.actionIDList.Contains(actId))
			{
				reaction(actController.currentAct.data.CostReAction);
				actController.stopAction(ActionController.InterruptType.GoodsUseUp, true);
			}
		}
	}
	
	/// <summary>
	/// Damage to a pack item is handled exactly like its use-up.
	/// </summary>
	public void onPackItemGoodsDamaged(ItemGoods ig)
	{
		if(actController.currentAct != null)
		{
			int actId = actController.currentAct.data.ActionId;
			if(ig.actionIDList.Contains(actId))
			{
				reaction(actController.currentAct.data.CostReAction);
				actController.stopAction(ActionController.InterruptType.GoodsUseUp, true);
			}
		}
	}
	
	/// <summary>
	/// Only a Player speaks, using the damaged description at the language index when the list is
	/// long enough. With an action running, a managed goods whose actions include the current one
	/// gives the cost reaction instead of the description, and any character's action is stopped as
	/// GoodsUseUp.
	/// </summary>
	public void onGoodsDamaged(Goods goods)
	{
        int language = (int)MainGame.instance.language;
		if(actController.currentAct != null)
		{
			if(this is Player)
			{
				if(goods.manager != null)
				{
					if(goods.actionIDList.Contains(actController.currentAct.data.ActionId))
					{
						reaction(actController.currentAct.data.CostReAction);
					}
					else
					{
					 	if(goods.damagedDesc.Count > language)
						{
							say(goods.damagedDesc[language]);
						}
					}
				}
				else
				{
					if(goods.damagedDesc.Count > language)
					{
						say(goods.damagedDesc[language]);
					}
				}
			}
			actController.stopAction(ActionController.InterruptType.GoodsUseUp, true);
		}
		else if(this is Player)
		{
			if(goods.damagedDesc.Count > language)
			{
				say(goods.damagedDesc[language]);
			}
		}
	}
	
	public virtual bool readyEnterScene(GameScene scene){return true;}
	/// <summary>
	/// The derived hook runs before external subscribers are told the target scene.
	/// </summary>
	public void leaveScene(GameScene targetScene)
	{	
		_onLeaveScene(targetScene);
		if(_onLeaveSceneEvent != null)
		{
			_onLeaveSceneEvent(this, targetScene);
		}
	}
	
	/// <summary>
	/// Resets shared state but keeps the pack, then runs the derived hook.
	/// </summary>
	public void enterScene(GameScene currentScene)
	{
		this._resetInfo();
		_onEnterScene(currentScene);
	}

	/// <summary>
	/// Action-class subscribers are told to reset after the shared reset and before the derived
	/// hook.
	/// </summary>
	public void onSceneChanged(GameScene scene)
	{
		this._resetInfo();
		if(_onActionClassReset != null)
		{
			_onActionClassReset();
		}
		_onSceneChanged(scene);
	}
	
	/// <summary>
	/// Same as resetInfo except that the pack is kept.
	/// </summary>
	public void onLeaveGameSceneStage()
	{
		_resetInfo();
		_onResetInfo();
	}
	
	/// <summary>
	/// Snaps to the map line point under destination when one exists, else to destination itself,
	/// adds posOffset and keeps z. The halt notifies only when needNotifyHaltEvent is set and a
	/// place is booked. m_lastDest is overwritten as a side effect.
	/// </summary>
	public void immediatelyMoveTo(Vector2 destination, bool isRight, bool needNotifyHaltEvent = true)
    {
		var tarTransform = transform;
		var pos = tarTransform.position;
		if(Map.instance.getVerticalLineIntersection(destination, ref m_lastDest))
		{
			pos.x = m_lastDest.x;
			pos.y = m_lastDest.y;
        }
        else
        {
             pos.x = destination.x;
			 pos.y = destination.y;
        }
		tarTransform.position = pos + (Vector3)posOffset;
		if((tarTransform.localScale.x > 0 && !isRight) || (tarTransform.localScale.x < 0 && isRight))
        {
            Vector3 scale = tarTransform.localScale;
            scale.x *= -1;
            tarTransform.localScale = scale;
        }
        m_movement.setFacingRight(isRight);
        m_movement.halt(needNotifyHaltEvent && targetPlace != null ? true : false);	
    }
	
	public void immediatelyMoveTo(GameScene gs)
	{
		immediatelyMoveTo(gs.gateway.transform.position, gs.gateway.isRight, true);
	}
	
	public void immediatelyMoveTo(Part part, bool isRight)
	{
		immediatelyMoveTo(part.transform.position, isRight, true);
	}
	
	
    /// <summary>
    /// Identifies a target by goods class, index within that class, and action class, for the
    /// jump-and-act overload below.
    /// </summary>
    public class ImmediatelyActData
	{
		public int goodsClass;
		public int goodsIndex;
		public int actionClassId;
		public ImmediatelyActData(int goodsClassId, int goodsIdx, int actClassId)
		{
			this.goodsClass = goodsClassId;
			this.goodsIndex = goodsIdx;
			this.actionClassId = actClassId;
		}
	}
	
	public bool immediatelyMoveTo(ImmediatelyActData data)
	{
		return immediatelyMoveTo(data.goodsClass, data.goodsIndex, data.actionClassId);
	}
	
	/// <summary>
	/// Books an empty place on the goods and teleports there, then enters it. The current booking
	/// and action are dropped even when false is returned, which happens when the goods are
	/// missing, full, or the action class is not enabled for this character.
	/// </summary>
	public bool immediatelyMoveTo(int goodsClassId, int goodsIndex, int actClassId)
	{
		cancelBook();
		actController.stopAction(ActionController.InterruptType.System, true);
		Goods g = GameWorldManager.instance.sceneManager.currentScene.findGoods(goodsClassId, goodsIndex);
		if(g == null || !g .haveEmptyPlace)
		{
			return false;
		}
		Action act;
		if(!g.getEnabledActDictWithClass(this).TryGetValue(actClassId, out act))
		{
			return false;
		}
		// Faces right and halts without a notification, since entering follows directly.
		immediatelyMoveTo(g.bookPlace(this, false), true, false);
		_onImmediatelyMoveAndAct(act);
		targetPlace.goods.enter(this, true);
		return true;
	}
	
	protected virtual void _onImmediatelyMoveAndAct(Action act){}
	
	public void halt()
    {
		m_movement.halt();
	}
	
	/// <summary>
	/// Returns true only when a path move has started. When origin and destination land on the same
	/// line point within 0.001, the character counts as arrived: the callback runs or the booked
	/// place is entered, and false is returned. When either point is off the lines or no path
	/// exists, the callback and booking are dropped and false is returned.
	/// </summary>
	public bool moveTo(Vector2 destination, moveEvent moveEventDel = null)
	{
		m_moveEndEvent = moveEventDel;
		// The controller starts with the facing given by the current scale sign.
		m_movement.setFacingRight(transform.localScale.x >= 0);
        Map map = Map.instance;

        bool lineIntersection = map.getVerticalLineIntersection(destination, ref m_lastDest);
        if (lineIntersection)
        {
            // The origin is the foot point, position minus posOffset, nudged up 0.01: position y 2
            // with posOffset y 0.5 gives 1.51.
            lineIntersection = map.getVerticalLineIntersection(transform.position - new Vector3(posOffset.x, posOffset.y - 0.01f), ref m_lastOrigin);
        }

        if (lineIntersection && (m_lastDest - m_lastOrigin).magnitude <= 0.001f)
        {
			if(m_moveEndEvent != null)
			{
				m_moveEndEvent(null);
				m_moveEndEvent = null;
			}
			else
			{
				_tryEnterPlace();
			}
            return false;
        }

        if (lineIntersection)
        {
            // Temporary nodes link both points into the map graph for the path search and are
            // removed right after.
            Map.Node node1 = map.addSingleNode(m_lastOrigin);
            Map.Node node2 = map.addSingleNode(m_lastDest);
                
            Vector3[] pathPoints;
            if (node1 != null && node2 != null && Map.instance.getShortestPathPoints(node1, node2, out pathPoints, posOffset))
            {
                m_movement.move(pathPoints);
            }
            else
            {
                lineIntersection = false;
            }
            map.removeSingleNode(node1);
            map.removeSingleNode(node2);
        }
		if(!lineIntersection)
		{
			// 走不到：不移动，到达时的回调与预订的位置作废
			m_moveEndEvent = null;
			cancelBook();
		}
		return lineIntersection;
	}	
	
	/// <summary>
	/// Stored until the next move start or reset clears it.
	/// </summary>
	public void waitAnim(AnimState anim)
	{
		m_waitAnim = anim;
	}
	
	/// <summary>
	/// Enters only when not already inside that place, so arriving again does not enter twice.
	/// </summary>
	protected void _tryEnterPlace()
	{
		if(targetPlace != null)
		{
			if(currentEnterGoods == null || currentEnterGoods.findPlace(this) != targetPlace)
			{
				targetPlace.goods.enter(this, false);
			}
		}
	}
	
	//action 函数
	void _onActionStart(Action act)
    {
        if (act.data.Icon != null)
        {
            if (act.data.Icon != string.Empty)
            {
                think(act.data.Icon);
            }
        }
		_onActStart(act);
	}
	
	void _onActionEnded(Action act, ActionController.InterruptType type)
	{
		thinkEnd();
		_onActEnded(act, type);
	}
	
	protected virtual void _onActStart(Action act){}
	protected virtual void _onActEnded(Action act, ActionController.InterruptType type){}
	
	/// <summary>
	/// When the timer runs out, the queued word takes over with its own duration under the same
	/// minimum rule; with nothing queued, the frame is hidden.
	/// </summary>
	private void _updateSpeak(float deltaTime)
	{
        if (m_speakTimer > 0.0f)
        {
            if ((m_speakTimer -= deltaTime) <= 0.0f)
            {
                if(m_wordList.Count > 0)
				{
					m_currentWord = m_wordList[0];
					_say(m_currentWord.text);
					m_wordList.Remove(m_currentWord);
					GameWorldManager.SystemConfig sys = GameWorldManager.instance.system;
					m_speakTimer = m_currentWord.text.Length * sys.characterTalkSpeed;
					if(m_speakTimer < sys.characterTalkMinTime)
					{
						m_speakTimer = sys.characterTalkMinTime;
					}
				}
				else
				{
                	m_speakTimer = 0.0f;
					uiSpeakFrame.gameObject.SetActive(false);
				}
            }
        }
	}
	
	/// <summary>
	/// The run animation and sound start before the derived hook, and external subscribers are
	/// notified last.
	/// </summary>
	private void _onMoveStart()
	{
        m_animator.play("Run");
        m_waitAnim = null;
		if(m_audioPlayer != null)
		{
			m_audioPlayer.playAudio(0, false, 0f);
		}
		onMoveStart();
		if(_onMoveStartEvent != null)
		{
			_onMoveStartEvent();
		}
    }
	
	/// <summary>
	/// Either the arrival callback runs or the booked place is entered, never both.
	/// </summary>
	private void _onMoveEnd()
	{
		m_animator.play("Idle_Front");
		if(m_audioPlayer != null)
		{
			m_audioPlayer.stopAudio();
		}
		if(m_moveEndEvent != null)
		{
			m_moveEndEvent(null);
			m_moveEndEvent = null;
		}
		else
		{
			_tryEnterPlace();
		}
		onMoveEnd();
		if(_onMoveStopEvent != null)
		{
			_onMoveStopEvent();
		}
	}
	
	/// <summary>
	/// Negates the scale whatever isRight holds.
	/// </summary>
	private void _onFlip(bool isRight)
    {		
        Vector3 scale = transform.localScale;
        scale.x *= -1;
        transform.localScale = scale;
    }
	
	/// <summary>
	/// Keeps the UI canvas scale sign equal to the character's, flipping it only when the product
	/// is negative.
	/// </summary>
	private void _updateUIDirection()
	{
		if(transform.localScale.x * uiCanvas.transform.localScale.x < 0)
		{
			var scale = uiCanvas.transform.localScale;
			scale.x *= -1;
			uiCanvas.transform.localScale = scale;
			_onUIDirectionUpdate();
		}
	}
	
	protected virtual void _onUIDirectionUpdate(){}
	
	/// <summary>
	/// Searches for a Stair each call; vertical movement puts the character 0.02 behind the stair's
	/// z and ending it restores the resting layer. With no stair, the layer is left as it is.
	/// </summary>
	private void _onVerticalMovement(bool isVer)
	{
		Stair stair = FindObjectOfType<Stair>();
		if(stair != null)
		{
			if(isVer)
			{
				setLayer(stair.transform.position.z, false);
			}
			else
			{
				resetLayer();
			}
		}
		onVerticalMovement(isVer);
	}
	
    protected override void _onLoad(BinaryReader reader)
    {
       
    }

    protected override void _onSave(BinaryWriter writer)
    {
       
    }
	
	//audio 
	private void _audioDecay()
	{
		if(m_audioPlayer == null)
		{
			return;
		}
		var ins = GameWorldManager.instance;
		float distance = getDistance(ins.player);
		
		if(distance < ins.system.audio_rangeMin)
		{
			m_audioPlayer.volumeRate = 1;
		}
		else if(distance >= ins.system.audio_rangeMax)
		{
			m_audioPlayer.volumeRate = 0;
		}
		else
		{
			m_audioPlayer.volumeRate = 1 - (distance - ins.system.audio_rangeMin) / (ins.system.audio_rangeMax - ins.system.audio_rangeMin);
		}
	}
	//save and load
	public void xml_save(XmlTextWriter xWrite)
	{
		xWrite.WriteStartElement(this.GetType().Name);
		//attribute
		xWrite.WriteAttributeString("name", name);
		xWrite.WriteAttributeString("id", cId.ToString());
		xWrite.WriteAttributeString("faceId", faceId.ToString());
		xWrite.WriteAttributeString("faceAgeType", faceAgeType.ToString());
		var transform = this.transform;
		xWrite.WriteAttributeString("direction", transform.localScale.x > 0 ? "right" : "left");
		xWrite.WriteAttributeString("x", transform.position.x.ToString());
		xWrite.WriteAttributeString("y", transform.position.y.ToString());
		xWrite.WriteAttributeString("z", m_layer.ToString());

        //ai
        xml_onSave(xWrite);

		//end
		xWrite.WriteEndElement();
		
		//背包物品
		goodsPack.xml_save(xWrite);
	}
	
	/// <summary>
	/// Reads back what xml_save wrote, then the pack after the derived data. "right" keeps the
	/// current scale sign and anything else negates it, so the loaded facing depends on the scale
	/// before loading.
	/// </summary>
	public void xml_load(XmlReader xReader)
	{
		//attribute
		name = xReader.GetAttribute("name");
		cId = Convert.ToInt32(xReader.GetAttribute("id"));
		faceId = Convert.ToInt32(xReader.GetAttribute("faceId"));
		faceAgeType = Convert.ToInt32(xReader.GetAttribute("faceAgeType"));
		var transform = this.transform;
		var scale = transform.localScale;
		scale.x *= xReader.GetAttribute("direction") == "right" ? 1 : -1;
		transform.localScale = scale;
		var pos = new Vector3();
		pos.x = Convert.ToSingle(xReader.GetAttribute("x"));
		pos.y = Convert.ToSingle(xReader.GetAttribute("y"));
		pos.z = Convert.ToSingle(xReader.GetAttribute("z"));
		transform.position = pos;
        //ai
        xml_onLoad(xReader);
		
		//背包物品
		goodsPack.xml_load(xReader);
	}

    protected virtual void xml_onSave(XmlTextWriter xWrite)
    {
        
    }

    protected virtual void xml_onLoad(XmlReader xReader)
    {
        
    }
	
	public ImmediatelyActData chageSceneTargetAct;
	/// <summary>
	/// Compared with targetPlace in _tryEnterPlace and left by leaveGoods; nothing in this class
	/// assigns it.
	/// </summary>
	public Goods currentEnterGoods;
	protected CharacterAnimator m_animator;
	protected AudioPlayer m_audioPlayer;
    private PathMovementController m_movement;
    private Vector2 m_lastOrigin = new Vector2();
    private Vector2 m_lastDest = new Vector2();

    /// <summary>
    /// Seconds left on the word showing; above zero means a word is showing.
    /// </summary>
    private float m_speakTimer = 0;
    private Word m_currentWord = null;
    private List<Word> m_wordList = new List<Word>();
    public RectTransform uiSpeakFrame;
	public RectTransform uiCanvas;
    public Text uiSpeakText;
	public RectTransform uiConUp;
	public RectTransform uiWisUp;
	public RectTransform uiCharmUp;

	public Thinker thinker;
    private float m_layer;
    private AnimState m_waitAnim;
	
	/// <summary>
	/// Offset from the map foot point to the transform: added on teleport and subtracted when
	/// moveTo finds the origin.
	/// </summary>
	public Vector2 posOffset = new Vector2();
	public int cId = 0;
	public int faceId = 0;
	public int faceAgeType = 0;
	protected Goods.UserPlace m_targetPlace;
	protected Canvas m_canvas;
	/// <summary>
	/// The one-shot arrival callback from moveTo, cleared once run, on reset and on idle.
	/// </summary>
	private moveEvent m_moveEndEvent;

    UnityEngine.Transform IGoodsPackOwner.transform
    {
        get { return transform; }
    }
}
