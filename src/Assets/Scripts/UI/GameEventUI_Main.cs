/*
 * Shows an event's picture and three text fields; clearing drops the sprite and unloads assets
 * nothing still references.
 */
using UnityEngine;
using UnityEngine.UI;
public class GameEventUI_Main : MonoBehaviour {
	

	public Image uiImage;
	public Text uiTextName;
	public Text uiTextAuthor;
	public Text uiTextStory;
	public Image uiNextText;
	


	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void set(Sprite pic,string name,string author,string story){
		uiImage.sprite = pic;
		uiTextName.text = name;
		uiTextAuthor.text = author;
		uiTextStory.text = story;
	}

	public void clear(){
		uiImage.sprite = null;
		// Comes after nulling the sprite so the old picture is no longer referenced here.
		Resources.UnloadUnusedAssets ();
	}


}
