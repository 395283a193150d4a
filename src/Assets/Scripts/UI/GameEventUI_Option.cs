/*
 * Fills one numbered choice row and, when the choice is unavailable, disables its button and fades
 * its three labels.
 */
using UnityEngine;
using UnityEngine.UI;
public class GameEventUI_Option : MonoBehaviour {
	
	public Text uiTextName;
	public Text uiTextNumber;
	public Text uiTextCondition;
	public Button uiBtn;
	public void set(int idx,string name,string condition,bool enabled=true){
		uiTextNumber.text = idx.ToString ();
		uiTextName.text = name;
		uiTextCondition.text = condition;
		uiBtn.interactable = enabled;
		// Alpha is scaled, not set: 1 becomes 0.7, and a second disabled call gives 0.49.
		if (!enabled) {
			Color c = uiTextName.color;
			c.a *= 0.7f;
			uiTextName.color = c;

			c = uiTextNumber.color;
			c.a *= 0.7f;
			uiTextNumber.color = c;

			c = uiTextCondition.color;
			c.a *= 0.7f;
			uiTextCondition.color = c;
		}
	}
}
