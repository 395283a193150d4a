/*
 * Shows a value as the fill of img and tints it by grade from colorList.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_NeedIcon : MonoBehaviour
{
	public Image img;

	[SerializeField]
	public List<Color> colorList;	// set in prefab

	void Start ()
	{
	
	}
	
	void Update ()
	{
	}

	void OnGUI()
	{
	}

	public void onValueUpdate(float val)
	{
		// The fill is kept at 0.005 or above so a sliver stays visible.
		img.fillAmount = val;
		if (img.fillAmount < 0.005f)
			img.fillAmount = 0.005f;
	}

	public void onGradeUpdate(int grade)
	{
		// grade is 1-based: grade 1 uses colorList[0], and grade 0 or above Count throws.
		img.color = colorList[grade - 1];
	}
}
