using UnityEngine;
using UnityEngine.UI;

public class GameEventUI_Result : MonoBehaviour {
	
	public Text uiTextName;
	public Text uiTextAuthor;
	public Text uiTextStory;
	public Button uiBtnClose;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	public void set(string name,string author,string story){
		uiTextName.text = name;
		uiTextAuthor.text = author;
		uiTextStory.text = story;
	}


}
