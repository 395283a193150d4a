/*
 * When shown, fills the death panel with the player's age and a comma-joined list of causes chosen
 * from low need grades and one buff.
 */
using UnityEngine;
using UnityEngine.UI;


public class GameAsideDeath : GameAside
{
	public Text cause;
	public Text age;
	
	public GameAsideDeath() {}
	protected override void _onStart()
	{
		cause.text = string.Empty;
		
		Player player = GameWorld.Player;
		if (player.info.Hunger.grade <= 2) {
			cause.text += "饥饿";
		}
		if (player.info.Sleep.grade <= 2) {
			// A separator is added only once some cause is already listed, so none leads the text.
			if (cause.text != string.Empty)
				cause.text += ", ";
			cause.text += "疲劳";
		}
		if (player.info.Clean.grade <= 2) {
			if (cause.text != string.Empty)
				cause.text += ", ";
			cause.text += "肮脏";
		}
		if (player.buffController.findBuff("绝症") != null) {
			if (cause.text != string.Empty)
				cause.text += ", ";
			cause.text += "绝症";
		}
			
		age.text = player.info.Age.value.ToString() + " 岁";
	}
	
	public void setCause(string cause)
	{
		this.cause.text = cause;
	}
	
}
