/*
 * Shows a curtain of text lines that fade in one at a time and leave on a click, run by m_state:
 * Null until the first click, Play while the current line's alpha rises over textFadeInTime, Wait
 * once all lines show, FadeOut while the whole object's alpha falls over curtainFadeOutTime, then
 * End. Timings and the text prefab come from the GameAside given to setGameAside, so it must be
 * set before addAsideText or any playing. The leave event fires on the click that starts the
 * fade-out and the destroy event when the fade-out ends, both with the index from setGameAside.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// 剧幕：文字逐条淡入，全部显示后点击离开并淡出
/// </summary>
public class AsideCurtain : MonoBehaviour
{
	public enum State
	{
		Null,
		Play,
		Wait,
		FadeOut,
		End,
	}
	
	public delegate void onCurtainDelegate(int idx);
	private event onCurtainDelegate _onLeaveEvent;
	private event onCurtainDelegate _onDestroyEvent;
	
	private GameAside m_gameAside;
	private int m_idx;
	private List<Text> m_textList = new List<Text>();
	private State m_state = State.Null;
	private int m_textIdx;
	private float m_timer;
	
	public Color color
	{
		get { return GetComponent<Image>().color; }
		set { GetComponent<Image>().color = value; }
	}
	
	private void Awake()
	{
		EventTriggerListener.Get(gameObject).onClick += onClicked;
	}
	
	// Update is called once per frame
	void Update ()
	{
		float t = Time.deltaTime;
		switch (m_state) {
		case State.Play:
			m_timer += t;
			if (m_timer < m_gameAside.textFadeInTime) {
				_setTextAlpha(m_textList[m_textIdx], m_timer / m_gameAside.textFadeInTime);
			}
			else {
				_setTextAlpha(m_textList[m_textIdx], 1f);
				// With a fade-in of 1 and a wait of 2, the next line starts once the timer reaches
				// 3; _playText resets the timer, so any overshoot in that frame is lost.
				if (m_timer >= m_gameAside.textFadeInTime + m_gameAside.autoPlayWaitTime)
					_playText(m_textIdx + 1);
			}
			break;
		case State.FadeOut:
			m_timer += t;
			if (m_timer < m_gameAside.curtainFadeOutTime) {
				Func.setAlpha(1f - m_timer / m_gameAside.curtainFadeOutTime, gameObject);
			}
			else {
				Func.setAlpha(0f, gameObject);
				// Neither Update nor onClicked acts in End, so only clear brings the curtain back
				// to Null.
				m_state = State.End;
				if (_onDestroyEvent != null)
					_onDestroyEvent(m_idx);
			}
			break;
		}
	}
	
	public void setGameAside(GameAside gameAside, int idx)
	{
		m_gameAside = gameAside;
		m_idx = idx;
	}
	
	public void registerEvent(onCurtainDelegate onLeave, onCurtainDelegate onDestroy)
	{
		_onLeaveEvent += onLeave;
		_onDestroyEvent += onDestroy;
	}
	
	public void releaseEvent(onCurtainDelegate onLeave, onCurtainDelegate onDestroy)
	{
		_onLeaveEvent -= onLeave;
		_onDestroyEvent -= onDestroy;
	}
	
	// 预制的剧幕：子对象中的文字
	public void buildAsideItems()
	{
		m_textList.AddRange(GetComponentsInChildren<Text>());
		foreach (Text text in m_textList)
			_setTextAlpha(text, 0f);
	}
	
	public void addAsideText(GameAside.AsideTextData[] asideTexts)
	{
		foreach (GameAside.AsideTextData asideText in asideTexts) {
			Text text = UnityEngine.Object.Instantiate(m_gameAside.prefabUIText);
			text.text = asideText.text;
			text.fontSize = asideText.fontSize;
			text.color = asideText.color;
			text.rectTransform.SetParent(transform, false);
			_setTextAlpha(text, 0f);
			m_textList.Add(text);
		}
	}
	
	public void clear()
	{
		foreach (Text text in m_textList)
			UnityEngine.Object.Destroy(text.gameObject);
		m_textList.Clear();
		m_state = State.Null;
	}
	
	public void setText(int idx, string text)
	{
		m_textList[idx].text = text;
	}
	
	// 开始播放；播放中点击则全部显示；全部显示后点击则离开并淡出
	public void onClicked()
	{
		switch (m_state) {
		case State.Null:
			_playText(0);
			break;
		case State.Play:
			foreach (Text text in m_textList)
				_setTextAlpha(text, 1f);
			// A click during play shows every line at full alpha at once and skips the rest of the
			// timing.
			m_state = State.Wait;
			break;
		case State.Wait:
			m_timer = 0f;
			m_state = State.FadeOut;
			if (_onLeaveEvent != null)
				_onLeaveEvent(m_idx);
			break;
		}
	}
	
	// 跳过空文字
	private void _playText(int idx)
	{
		while (idx < m_textList.Count && string.IsNullOrEmpty(m_textList[idx].text))
			++idx;
		m_timer = 0f;
		m_textIdx = idx;
		// When only empty lines remain, including when the list is empty, the curtain goes
		// straight to Wait and the next click leaves.
		m_state = idx < m_textList.Count ? State.Play : State.Wait;
	}
	
	private void _setTextAlpha(Text text, float a)
	{
		Color clr = text.color;
		clr.a = a;
		text.color = clr;
	}
}
