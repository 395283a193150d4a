/*
 * Runs a guide book over a paused game: play pauses, moves the frame and plays a sound; page
 * turning unlocks through the frame's callback, and the book's end unpauses, notifies listeners
 * and destroys this object.
 */
using UnityEngine;

public class GameGuideUI : MonoBehaviour {
	public UI_Mover uiGuideFrame;
	public UI_Book uiBook;
	public AudioPlayer audioPlayer;
	public delegate void onEnded();
	public event onEnded onEndedEvent;
	void Start () {
		uiBook.onEndedEvent += new UI_Book.onEnded (_onEnded);
		uiBook.onTurnPageEvent += new UI_Book.onTurnPage (_onTurnPage);
		// Pages stay locked until _onPlayEnd runs.
		uiBook.pageLock = true;
		uiGuideFrame.register (new UI_Mover.onDistCallBackDel (_onPlayEnd), 1.0f, false);
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	public void play(){
		GameWorldManager.instance.system.pause=true;
		uiGuideFrame.goTo ();
		audioPlayer.playAudio (0, false, 0.0f);
	}

	private void _onEnded(){
		GameWorldManager.instance.system.pause=false;
		// Listeners run before Destroy, while this object still exists.
		if (onEndedEvent != null)
			onEndedEvent ();
		Destroy (this.gameObject);
	}

	private void _onTurnPage(int idx){
		audioPlayer.playAudio (0, false, 0.0f);
	}

	private void _onPlayEnd(){
		uiBook.pageLock = false;
	}

}
