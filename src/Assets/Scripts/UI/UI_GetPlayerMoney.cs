using UnityEngine;
using UnityEngine.UI;

public class UI_GetPlayerMoney : MonoBehaviour {

	public Text Money;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        Money.text = GameWorld.Player.info.Money.value.ToString("F1");
    }
}
