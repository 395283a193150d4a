/*
 * Runs the popup for one game event. open loads the event picture in a coroutine, then fills the
 * main panel and builds option buttons for the event's results, based on its show mode and on each
 * result's conditions. Clicking an enabled option removes the buttons and shows that result. The
 * result panel's close button calls close, which raises onEndedEvent with the event and the chosen
 * result and then hides the panels. clear hides everything without raising the event and flags a
 * pending load so it shows nothing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
public class GameEventUI_Frame : MonoBehaviour {
	private AudioPlayer m_audio;
	public delegate void onEnded (EventData ed,EventResult result);
	public event onEnded onEndedEvent;

	public GameEventUI_Option objOption;
	public GameEventUI_Main uiMain;
	public GameEventUI_Result uiResult;
	public GridLayoutGroup uiOptionsGrid;
	public RectTransform uiDamBoard;


	/// <summary>
	/// Hooks the result panel's close button once, at startup. An AudioPlayer must sit on the same
	/// object, because every panel change plays sound through it.
	/// </summary>
	void Awake (){
		m_audio = GetComponent<AudioPlayer> ();
		EventTriggerListener.Get (uiResult.uiBtnClose.gameObject).onClick += () => {
			close();
		};
	}


	// Update is called once per frame
	void Update () {
		
	}
	/// <summary>
	/// State for the open event. m_result is set only by an option click, and m_overTime is raised
	/// by clear so a pending LoadImage stops before it shows anything.
	/// </summary>
	EventData m_ed;
	EventResult m_result;
	bool m_overTime;
	/// <summary>
	/// Hides the result panel and starts the image load. The panels appear only when LoadImage
	/// finishes.
	/// </summary>
	public void open(EventData ed){
		m_ed = ed;
		m_overTime = false;
		uiResult.gameObject.SetActive (false);

		StartCoroutine (LoadImage (ed));
	}

	IEnumerator LoadImage(EventData ed){
		WWW www=new WWW  (DataPathManager.eventData+"res/"+ed.id+".jpg");

		yield return www;
		// Skips all UI work if clear ran while the download was pending. A failed download still
		// shows the event, only without a picture.
		if (www.isDone&&!m_overTime) {

			if (www.error == null) {

				Texture2D tex = www.texture;
				uiMain.set(  Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f)) , ed.name,ed.author,ed.story);
			
			} else 
				uiMain.set (null, ed.name,ed.author,ed.story);



			_buildOptions (ed);


			uiDamBoard.gameObject.SetActive (true);
			uiMain.gameObject.SetActive (true);
			uiOptionsGrid.gameObject.SetActive (true);
			m_audio.playAudio (1, false, 0);
		}
		www.Dispose();


	}
	/// <summary>
	/// Raises onEndedEvent before m_ed and m_result are cleared, so listeners receive the event and
	/// its chosen result.
	/// </summary>
	public void  close(){

		m_audio.playAudio (1, false, 0);
		if (onEndedEvent != null)
			onEndedEvent (m_ed, m_result);
		m_ed = null;
		m_result = null; 
		uiMain.clear();
		uiMain.gameObject.SetActive (false);
		uiResult.gameObject.SetActive (false);
		uiDamBoard.gameObject.SetActive (false);
	}

	public void clear(){	
		m_overTime = true;
		m_ed = null;
		m_result = null; 
		uiMain.clear();
		uiMain.gameObject.SetActive (false);
		uiResult.gameObject.SetActive (false);
		uiDamBoard.gameObject.SetActive (false);
	}


	private void _onOptionClicked(EventResult er){
		// Unity defers Destroy to the end of the frame, so each GetComponentsInChildren call
		// returns the same children during this loop and every option is removed.
		for(int i=0;i<uiOptionsGrid.GetComponentsInChildren<GameEventUI_Option>().Length;i++){
			Destroy (uiOptionsGrid.GetComponentsInChildren<GameEventUI_Option>()[i].gameObject);

		}
		m_audio.playAudio (1, false, 0);
		uiOptionsGrid.gameObject.SetActive (false);
		uiResult.gameObject.SetActive (true);
		uiResult.set (er.name, er.author, er.text);
		m_result = er;
	}

	/// <summary>
	/// Checks every result's conditions first, recording an enabled flag and a joined condition
	/// description for each result. It then creates buttons according to ed.resultType.
	/// </summary>
	private void _buildOptions(EventData ed){
		foreach (GameEventUI_Option eo in uiOptionsGrid.GetComponentsInChildren<GameEventUI_Option> ()) {
			Destroy (eo.gameObject);
		}
		// 优先选项判断
		int firstIdx = 0; //优先选项要强制跳过取第一个,因其是可选范围之外的
		int enabelCnt = 0; //满足选项计数
		List<bool> resultEnabeldList = new List<bool>(); //对应结果满足标志
		List<string> resultDescList = new List<string> (); //对应结果描述
		foreach(EventResult result in ed.resultList){
			List<string> condsDescList=new List<string>();
			if (result.checkConditions (ref condsDescList)) {
				resultEnabeldList.Add (true);
				enabelCnt++;
			} else {
				resultEnabeldList.Add (false);		
			}
			string cStr = string.Empty;
			foreach(string str in condsDescList){
				cStr += ("    "+str);
			}
			resultDescList.Add (cStr);

		}
		// When the default result is hidden, or in OrderEnabledOne mode, with more than one result
		// enabled, index 0 is skipped and taken off the enabled count. Example: three enabled
		// results give a count of 2 and a start index of 1.
		if (ed.hideDefultResult || ed.resultType == EventResultShowType.OrderEnabledOne) {
			if (enabelCnt > 1) {
				enabelCnt--;
				firstIdx = 1;
			}

		} 

		// 遍历创建
		switch (ed.resultType) {
		// Shows every result from the start index onward. Disabled results get a button with no
		// click handler.
		case EventResultShowType.All:
			for( int i=firstIdx;i<ed.resultList.Count;i++){
				EventResult result = ed.resultList [i];
				string condition = resultDescList [i];
				bool enabeld = resultEnabeldList [i];
					GameEventUI_Option o = _createOption (result, condition, enabeld);
					o.transform.SetParent (uiOptionsGrid.transform, false);
					if(enabeld)
						EventTriggerListener.Get (o.uiBtn.gameObject).onClick += () => {
						this._onOptionClicked(result);
					};
			}
			break;
		case EventResultShowType.Enabled:
			for( int i=firstIdx;i<ed.resultList.Count;i++){
				EventResult result = ed.resultList [i];
				string condition = resultDescList [i];
				bool enabeld = resultEnabeldList [i];
				if (enabeld) {
					GameEventUI_Option o = _createOption (result, condition, enabeld);
					o.transform.SetParent (uiOptionsGrid.transform, false);
					EventTriggerListener.Get (o.uiBtn.gameObject).onClick += () => {
						this._onOptionClicked(result);
					};
				}
			}			break;
		// Picks the rndIdx-th enabled result, counting from firstIdx. Random.Range with int bounds
		// excludes the upper bound, so with enabelCnt 2, rndIdx is 0 or 1.
		case EventResultShowType.RandomEnabledOne:
			int rndIdx=UnityEngine.Random.Range(0,enabelCnt);
			int idx = 0;
			for( int i=firstIdx;i<ed.resultList.Count;i++){
				EventResult result = ed.resultList [i];
				string condition = resultDescList [i];
				bool enabeld = resultEnabeldList [i];
				if (enabeld) {
					if( idx++ ==rndIdx){
					
						GameEventUI_Option o = _createOption (result, condition, enabeld);
						o.transform.SetParent (uiOptionsGrid.transform, false);
						EventTriggerListener.Get (o.uiBtn.gameObject).onClick += () => {
							this._onOptionClicked(result);
						};
						break;
					}
				}
			}
			break;
		// Shows only the first enabled result from the start index onward.
		case EventResultShowType.OrderEnabledOne:
			for( int i=firstIdx;i<ed.resultList.Count;i++){
				EventResult result = ed.resultList [i];
				string condition = resultDescList [i];
				bool enabeld = resultEnabeldList [i];
				if (enabeld) {
					GameEventUI_Option o = _createOption (result, condition, enabeld);
					o.transform.SetParent (uiOptionsGrid.transform, false);
					EventTriggerListener.Get (o.uiBtn.gameObject).onClick += () => {
						this._onOptionClicked(result);
					};
					break;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Instantiates a copy of the objOption template, which the caller then parents into the grid.
	/// </summary>
	private GameEventUI_Option _createOption(EventResult er,string desc,bool enabeld=true){
		GameEventUI_Option o = Instantiate (objOption);
		o.set (er.idx, er.name, desc,enabeld);
		return o;
	}
}
