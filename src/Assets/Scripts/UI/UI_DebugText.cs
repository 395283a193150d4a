using UnityEngine;
using UnityEngine.UI;

public class UI_DebugText : MonoBehaviour {
    void Start () {
        var text = string.Empty;
#if UNITY_EDITOR == false
        text += "Android_";
#endif
        GetComponent<Text>().text = text + MainGame.instance.versionText;
    }

    void Update () {
		
	}
}
