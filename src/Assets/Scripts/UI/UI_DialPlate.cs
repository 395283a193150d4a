/*
 * Sets mainImg to the day sprite when hour is from 6 to 18 inclusive and to the night sprite
 * otherwise, checked on each OnGUI call.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_DialPlate : MonoBehaviour {
    public Image mainImg;

    public Sprite imgDay;
    public Sprite imgNight;

    public float hour;

    void Start () {
        
	}
	
	void Update () {
		
	}

    void OnGUI() {
        if (hour >= 6 && hour <= 18) {
            if (mainImg.sprite != imgDay) {
                mainImg.sprite = imgDay;
            }
        } else {
            if (mainImg.sprite != imgNight) {
                mainImg.sprite = imgNight;
            }
        }
    }
}
