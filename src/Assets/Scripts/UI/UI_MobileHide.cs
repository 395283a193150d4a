/*
 * Deactivates its GameObject as soon as it awakes.
 */
using UnityEngine;

public class UI_MobileHide : MonoBehaviour
{
	void Awake()
	{
		gameObject.SetActive (false);
	}
}
