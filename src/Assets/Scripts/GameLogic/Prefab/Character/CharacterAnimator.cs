/*
 * Times the character animation that is playing. play starts a fresh AnimState, and Update adds
 * frame time until animTime is reached. It then marks the state ended and raises the registered
 * callbacks with the parent Character, which Awake found. Setting faceId or faceAgeType reloads
 * the face sprite from both values.
 */
using UnityEngine;

/// 一次动画播放
public class AnimState
{
	public CharacterAnimator.State state;
	public float time;
	public bool ended;
	
	public AnimState(CharacterAnimator.State state)
	{
		this.state = state;
	}
}

/// 角色动画，挂在角色的子物体上
public class CharacterAnimator : MonoBehaviour
{
	public enum State
	{
		Null = 0,
		/// <summary>
		/// None equals Null, so both names give the same value, and Enum.Parse accepts either.
		/// </summary>
		None = Null,
		Idle_Front,
		Idle_Back,
		Run,
		Sit_Front,
		Sit_Back,
		Sitting_Front,
		Sitting_Back,
		Sleep,
		Sleeping,
	}
	
	public enum StateType
	{
		Idle,
		Run,
		Sit,
		Sleep,
	}
	
	public delegate void onAnimEnded(AnimState anim, Character user);
	
	public float animTime = 1.0f; //一个动画播完的时间(秒)
	
	private event onAnimEnded _onAnimEndedEvent;
	private AnimState m_currentAnim = new AnimState(State.Null);
	private Character m_character;
	private Sprite m_faceSprite;
	private int m_faceId;
	private int m_faceAgeType;
	
	public State state{get{return m_currentAnim.state;}}
	public AnimState currentAnim{get{return m_currentAnim;}}
	public Sprite faceSprite{get{return m_faceSprite;}}
	
	public StateType currentStateType
	{
		get
		{
			switch(state)
			{
			case State.Run:
				return StateType.Run;
			case State.Sit_Front:
			case State.Sit_Back:
			case State.Sitting_Front:
			case State.Sitting_Back:
				return StateType.Sit;
			case State.Sleep:
			case State.Sleeping:
				return StateType.Sleep;
			default:
				// Null and both Idle states all map to Idle.
				return StateType.Idle;
			}
		}
	}
	
	public int faceId
	{
		get{return m_faceId;}
		set{m_faceId = value; _loadFace();}
	}
	
	public int faceAgeType
	{
		get{return m_faceAgeType;}
		set{m_faceAgeType = value; _loadFace();}
	}
	
	public void registerOnAnimEnded(onAnimEnded del)
	{
		_onAnimEndedEvent += del;
	}
	
	public void releaseOnAnimEnded(onAnimEnded del)
	{
		_onAnimEndedEvent -= del;
	}
	
	public void play(State st)
	{
		// A new AnimState starts with time 0 and not ended, so replaying the same state restarts
		// its timing.
		m_currentAnim = new AnimState(st);
	}
	
	public void play(string name)
	{
		// Enum.Parse here is case-sensitive and throws on a name that is not in State.
		play((State)System.Enum.Parse(typeof(State), name));
	}
	
	private void Awake()
	{
		m_character = GetComponentInParent<Character>();
	}
	
	//动画播完一遍时通知
	private void Update()
	{
		AnimState anim = m_currentAnim;
		if(anim.ended)
		{
			return;
		}
		anim.time += Time.deltaTime;
		if(anim.time >= animTime)
		{
			// The state is marked ended before notifying, so the event fires once per play. If a
			// handler calls play, the new state begins timing on the next Update.
			anim.ended = true;
			if(_onAnimEndedEvent != null)
			{
				_onAnimEndedEvent(anim, m_character);
			}
		}
	}
	
	private void _loadFace()
	{
		// Age type 1 and face 3 load ".../Sprites/Face/1_3". If the load fails, the old sprite
		// stays. Otherwise the sprite is kept and the temporary object is destroyed at once.
		var render = PrefabFactory.instance.create<SpriteRenderer>(DataPathManager.resPrefabLoadPath + "Sprites/Face/" + m_faceAgeType + "_" + m_faceId);
		if(render == null)
		{
			return;
		}
		m_faceSprite = render.sprite;
		DestroyImmediate(render.gameObject);
	}
}
