/*
 * Pulses this object's scale in a loop, growing from minScale to maxScale over the first
 * zoomInOutRatio of each 1/speed-second cycle and then shrinking back. The public play flag and
 * start/stop are kept in step, so flipping play or calling either method works, and stop restores
 * the scale captured in Start.
 */
using System;
using UnityEngine;

public class UI_Heartbeat : MonoBehaviour
{
	public float minScale = 0.8f;
	public float maxScale = 1.2f;
	public float speed = 2.0f;
	public float zoomInOutRatio = 0.6f;

	public bool play;

	private bool m_isPlaying;
	private float m_time;
	private float m_timer;

	private Vector3 m_defaultScale;

	void Start()
	{
		m_defaultScale = this.transform.localScale;
	}
	
	void Update ()
	{
		if (this.play != m_isPlaying)
		{
			if (this.play)
				this.start();
			else
				this.stop();
		}

		if (m_isPlaying)
		{
			// Cycle length is recomputed every frame so speed edits apply at once; speed 2 gives
			// 0.5 s.
			m_time = (1.0f / this.speed);
			m_timer += Time.deltaTime;
			if (m_timer >= m_time)		// loop end
			{
				m_timer = 0.0f;
				_setScale(minScale);
			}

			else	// computing
			{
				float fOriTime = (m_timer / m_time);
				if (fOriTime < zoomInOutRatio)	// zoom time
				{
					// Example with ratio 0.6: a phase of 0.3 gives a grow rate of 0.5, and a phase
					// of 0.8 gives a shrink rate of (0.8-0.6)/0.4 = 0.5.
					float rate = (fOriTime / this.zoomInOutRatio);
					rate = Func.curve_fastSlow(rate);
					_setScale(rate * (maxScale - minScale) + minScale);
				}

				else	// zoom out time
				{
					float rate = ((fOriTime - zoomInOutRatio) / (1.0f - zoomInOutRatio));
					rate = Func.curve_slowFast(rate);
					_setScale(maxScale - rate * (maxScale - minScale));
				}
			}
		}
	}

	public void start()
	{
		if (m_isPlaying)
			return;

		this.play = m_isPlaying = true;

		m_timer = 0.0f;

		_setScale(this.minScale);
	}

	public void stop()
	{
		if (!m_isPlaying)
			return;

		this.play = m_isPlaying = false;

		this.transform.localScale = m_defaultScale;
	}

	private void _setScale(float scale)
	{
		// z is always written as 1, whatever the original z scale was.
		this.transform.localScale = new Vector3(scale, scale, 1.0f);
	}
}
