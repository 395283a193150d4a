/*
 * Unity component whose open method hands a URL to Application.OpenURL.
 */
using UnityEngine;

public class OpenWeb : MonoBehaviour {

	void Start () 
	{	
	
	}
	
	void Update () 
	{	
	
	}
	
	public void open(string url)
	{	
		Application.OpenURL(url);
	}
	
}
