/*
 * Tints this object with the colorList entry at index state. Update clamps state to the last entry
 * and reapplies the color only when it changes, and Start resets everything to entry 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SerializeField]
public class UI_ImageState : MonoBehaviour
{
	public uint state;
	public List<Color> colorList = new List<Color>();
	
	uint m_curState;

	void Start ()
	{
		state = m_curState = 0;
		if (colorList.Count > 0)
			Func.setColor(colorList[0], this.gameObject);
	}
	
	void Update ()
	{
		if (colorList.Count == 0)
			return;
		if (state >= colorList.Count)
			state = (uint)(colorList.Count - 1);
		if (state != m_curState)
		{
			m_curState = state;
			Func.setColor(colorList[(int)m_curState], this.gameObject);
		}
	}
}
