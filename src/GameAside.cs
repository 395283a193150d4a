/*
 * Plays a chain of AsideCurtain panels on the child Canvas, one at a time. The curtains are
 * children found at Awake, or ones rebuilt from asideCurtainDataList by start(), which first
 * destroys the existing ones. Each curtain gets its list index and two callbacks: leaving shows
 * the next curtain, and destruction hides it and clicks the next. The last curtain's destruction
 * calls end(), which unhooks the callbacks, raises the ended event and destroys this object.
 * start() increments gameAsideCount, and the last curtain's leave decrements it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GameAside : MonoBehaviour
{
	[Serializable]               
	public struct AsideCurtainData
	{
		public Color color;
		public int spacing;
		public List<AsideTextData> asideTextList;
	}
	
	[Serializable]               
	public struct AsideTextData
	{
		public string text;
		public int fontSize;
		public Color color;
	}
	
	public delegate void onAsideEndedDelegate();
	private event onAsideEndedDelegate _onAsideEndedEvent;
	public void registerAsideEvent(onAsideEndedDelegate del) { _onAsideEndedEvent += del; }
	public void releaseAsideEvent(onAsideEndedDelegate del) { _onAsideEndedEvent -= del; }

	public AsideCurtain prefabAsideCurtain;
	public Text prefabUIText;

	public float autoPlayWaitTime = 1.0f;
	public float textFadeInTime = 1.5f;
	public float curtainFadeOutTime = 1.5f;
	public List<AsideCurtainData> asideCurtainDataList = new List<AsideCurtainData>();
	
	private List<AsideCurtain> m_asideCurtainList = new List<AsideCurtain>();
	private Canvas m_canvas;
	
	// Use this for initialization
	protected virtual void _onStart() {}
	private void Awake()
	{
		m_canvas = this.GetComponentInChildren<Canvas>(); 
		AsideCurtain[] asideCurtains = this.GetComponentsInChildren<AsideCurtain>();
		foreach (AsideCurtain asideCurtain in asideCurtains) {
			m_asideCurtainList.Add(asideCurtain);
			// Moving each curtain to the first sibling in turn leaves the first curtain found
			// drawn on top.
			asideCurtain.transform.SetAsFirstSibling();
			asideCurtain.setGameAside(this, m_asideCurtainList.Count - 1);
			asideCurtain.registerEvent(_onCurtainLeave, _onCurtainDestroy);
			asideCurtain.buildAsideItems();
		}
	}
	
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void clear()
	{
		foreach (AsideCurtain curtain in m_asideCurtainList) {
			curtain.clear();
			UnityEngine.Object.Destroy(curtain.gameObject);
		}
		m_asideCurtainList.Clear();
	}
	
	public void start()
	{
		_onStart();
		
		GameWorldManager.instance.gameAsideCount++;
		
		if (asideCurtainDataList.Count > 0) {
			clear();
			// Indices come from the list count, not from idx, so skipped entries leave no gaps.
			for (int idx = 0; idx < asideCurtainDataList.Count; ++idx) {           		
				AsideCurtainData asideCurtainData = asideCurtainDataList[idx];
				if (asideCurtainData.asideTextList.Count == 0)
					continue;
				
				AsideCurtain asideCurtain = UnityEngine.Object.Instantiate(prefabAsideCurtain);
				asideCurtain.setGameAside(this, m_asideCurtainList.Count);  
				asideCurtain.registerEvent(_onCurtainLeave, _onCurtainDestroy);
				asideCurtain.color = asideCurtainData.color;
				(asideCurtain.GetComponent<VerticalLayoutGroup>()).spacing = asideCurtainData.spacing;
				asideCurtain.addAsideText(asideCurtainData.asideTextList.ToArray());
				// A curtain stays hidden until the one before it leaves.
				asideCurtain.gameObject.SetActive(false);
				m_asideCurtainList.Add(asideCurtain);
			}
			
			// SetParent appends each curtain as the last sibling, so going in reverse puts curtain
			// 0 on top.
			for (int idx = m_asideCurtainList.Count - 1; idx >= 0; --idx)
				m_asideCurtainList[idx].GetComponent<RectTransform>().SetParent(m_canvas.transform, false);
		}
		
		if (m_asideCurtainList.Count > 0) {
			m_asideCurtainList[0].gameObject.SetActive(true);
			m_asideCurtainList[0].onClicked();
		}
	}
	
	public void destroy()
	{
		clear();
		UnityEngine.Object.Destroy(this.gameObject);
	}
	
	public void end()
	{
		foreach (AsideCurtain curtain in m_asideCurtainList) {
			if (curtain != null)
				curtain.releaseEvent(_onCurtainLeave, _onCurtainDestroy);
		}
		
		if (_onAsideEndedEvent != null)
			_onAsideEndedEvent();
		
		UnityEngine.Object.Destroy(this.gameObject);
	}
	
	public void setText(int curtainNum, int textIdx, string text)
	{
		if (curtainNum >= m_asideCurtainList.Count)
			return;
		
		m_asideCurtainList[curtainNum].setText(textIdx, text);
	}
	
	
	private void _onCurtainLeave(int idx)
	{
		// idx is advanced in place. Past the last curtain, the world's aside count is released
		// instead.
		if ((idx = idx + 1) < m_asideCurtainList.Count) {
			m_asideCurtainList[idx].gameObject.SetActive(true);
		}
		else {
			GameWorldManager.instance.gameAsideCount--;
		}
	}
	
	private void _onCurtainDestroy(int idx)
	{
		// When the last curtain is destroyed, the whole aside ends.
		if (m_asideCurtainList.Count - 1 == idx) {
			end();
			return;
		}       							   
		
		m_asideCurtainList[idx].gameObject.SetActive(false);    	
		if ((idx = idx + 1) < m_asideCurtainList.Count) {
			m_asideCurtainList[idx].onClicked();
		}
	}
	
}
