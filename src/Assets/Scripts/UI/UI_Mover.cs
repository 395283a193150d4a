/*
 * Moves this object's local position between from and to over totalTime seconds, easing each leg
 * with the chosen Effect. It also fires registered callbacks as the eased progress passes given
 * fractions of the leg. goTo and goBack start a leg, and calling the opposite one mid-leg reverses
 * in place: the covered distance becomes remaining distance and is turned back into a timer value
 * through the inverse curve. Update advances the active leg, snaps to the endpoint when time runs
 * out and passes old and new progress to _updateCallBackDel. reset jumps back to from and re-arms
 * every callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 
///         ( _forwardTime )        ( _reverseTime )
/// origin --------------------> to ---------------------> origin   ---------->     is the loop like screen swing.
/// 
/// </summary>

using UnityEngine.UI;

public class UI_Mover : MonoBehaviour
{
	/// <summary>
	/// Pairs a callback with the progress fraction at which it fires. falg marks it as fired so the
	/// threshold branch runs it once until re-armed.
	/// </summary>
	public class CallBack
	{
		public onDistCallBackDel callBackDel;
		public float dist;	// [0.0, 1.0]
		
		public bool falg;	// Can return CallBack only once.

		public CallBack(onDistCallBackDel del, float d)
		{
			callBackDel = del;
			dist = d;
			falg = false;
		}
	}

	/// <summary>
	/// Idle states mean resting at from or to; Moving_From is the leg heading back to from,
	/// Moving_To the leg heading to to.
	/// </summary>
	public enum State
	{
		Idle_From = 0,
		Idle_To,
		Moving_From,
		Moving_To,
	};
	
	public enum Effect
	{
		Normal = 0,
		FastSlow,
		SlowFast,
	};
	
	public State state { get { return m_state; } }
	public Effect forwardEffect;
	public Effect reverseEffect;
	public Vector3 from;
	public Vector3 to;
	public float totalTime;

	public delegate void onDistCallBackDel();
	
	List<CallBack> m_callBackDelListForward = new List<CallBack>();
	List<CallBack> m_callBackDelListReverse = new List<CallBack>();

	State m_state;
	/// <summary>
	/// Length of the current leg.
	/// </summary>
	float m_totalDist;
	/// <summary>
	/// Unit vector of the current leg.
	/// </summary>
	Vector3 m_direction;
	/// <summary>
	/// Seconds elapsed on the current leg.
	/// </summary>
	float m_timer;
	/// <summary>
	/// Distance covered on the current leg, zeroed when a leg ends, so a positive value tells goTo
	/// and goBack that a leg is under way.
	/// </summary>
	float m_travelDist;

	/// <summary>
	/// isGoBack picks the list for the leg toward from. targetDistRate is compared with eased
	/// distance progress, not with time. Duplicates are kept, and each one is called.
	/// </summary>
	public void register(onDistCallBackDel del, float targetDistRate, bool isGoBack)
	{
		if (isGoBack)
			m_callBackDelListReverse.Add(new CallBack(del, targetDistRate));
		else
			m_callBackDelListForward.Add(new CallBack(del, targetDistRate));
	}

	/// <summary>
	/// Walks each list backwards so removals do not skip entries, dropping every entry with this
	/// delegate from both lists.
	/// </summary>
	public void release(onDistCallBackDel del)
	{
		for (int i = m_callBackDelListForward.Count - 1; i >= 0; --i)
		{
			if (m_callBackDelListForward[i].callBackDel == del)
				m_callBackDelListForward.Remove(m_callBackDelListForward[i]);
		}

		for (int i = m_callBackDelListReverse.Count - 1; i >= 0; --i)
		{
			if (m_callBackDelListReverse[i].callBackDel == del)
				m_callBackDelListReverse.Remove(m_callBackDelListReverse[i]);
		}
	}

	/// <summary>
	/// Registered callbacks stay; they are only re-armed.
	/// </summary>
	public void reset()
	{
		this.transform.localPosition = from;
		m_timer = 0.0f;
		m_travelDist = 0.0f;
		m_state = UI_Mover.State.Idle_From;

		for (int i = 0; i < m_callBackDelListForward.Count; ++i)
			m_callBackDelListForward[i].falg = false;

		for (int i = 0; i < m_callBackDelListReverse.Count; ++i)
			m_callBackDelListReverse[i].falg = false;
	}

	/// <summary>
	/// Ignored when already at or heading to to. From rest at from, the timer and distance are
	/// already zero, so the leg starts from its beginning.
	/// </summary>
	public void goTo()
	{
		if (m_state == UI_Mover.State.Idle_To || m_state == UI_Mover.State.Moving_To)
			return;
		
		m_direction = to - from;
		m_totalDist = m_direction.magnitude;
		m_direction.Normalize();

		// Mid-way on the return leg, distance from from is the leg length minus what was covered.
		// Example: length 10 with 3 covered gives 7; with Normal and totalTime 2 the timer becomes
		// 0.7 * 2 = 1.4 s, so motion resumes from the current spot.
		if (m_travelDist > 0.0f)
		{
			switch (m_state)
			{
				case UI_Mover.State.Moving_From:
				{
					m_travelDist = m_totalDist - m_travelDist;
					switch (this.forwardEffect)
					{
						case UI_Mover.Effect.Normal:		m_timer = ((m_travelDist / m_totalDist) * this.totalTime); break;
						case UI_Mover.Effect.FastSlow:	m_timer = (Func.curve_fastSlow_inverse((m_travelDist / m_totalDist)) * this.totalTime); break;
						case UI_Mover.Effect.SlowFast:	m_timer = (Func.curve_slowFast_inverse((m_travelDist / m_totalDist)) * this.totalTime); break;
					}
				}
				break;

				default:
					break;
			}
		}

		else
		{
			// A fresh leg re-arms the forward callbacks; a mid-leg reversal leaves their flags as
			// they were.
			for (int i = 0; i < m_callBackDelListForward.Count; ++i)
				m_callBackDelListForward[i].falg = false;
		}

		m_state = UI_Mover.State.Moving_To;
	}

	/// <summary>
	/// Mirrors goTo for the leg back to from, using reverseEffect and the reverse callback list.
	/// </summary>
	public void goBack()
	{
		if (m_state == UI_Mover.State.Idle_From || m_state == UI_Mover.State.Moving_From)
			return;

		m_direction = from - to;
		m_totalDist = m_direction.magnitude;
		m_direction.Normalize();

		if (m_travelDist > 0.0f)
		{
			switch (m_state)
			{
				case UI_Mover.State.Moving_To:
				{
					m_travelDist = m_totalDist - m_travelDist;
					switch (this.reverseEffect)
					{
						case UI_Mover.Effect.Normal:		m_timer = ((m_travelDist / m_totalDist) * this.totalTime); break;
						case UI_Mover.Effect.FastSlow:	m_timer = (Func.curve_fastSlow_inverse((m_travelDist / m_totalDist)) * this.totalTime); break;
						case UI_Mover.Effect.SlowFast:	m_timer = (Func.curve_slowFast_inverse((m_travelDist / m_totalDist)) * this.totalTime); break;
					}
				}
				break;
				
				default:
					break;
			}
		}
		
		else
		{
			for (int i = 0; i < m_callBackDelListReverse.Count; ++i)
				m_callBackDelListReverse[i].falg = false;
		}
		
		m_state = UI_Mover.State.Moving_From;
	}

	void Start ()
	{

	}
	
	void Update ()
	{
		switch (m_state)
		{
			case UI_Mover.State.Moving_From:
			{
				// Progress is sampled before the timer advances so callbacks see the span this
				// frame covers.
				float oldDistFactor = _getTravelDistFactor((m_timer / totalTime), this.reverseEffect);
				
				m_timer += Time.deltaTime;
				float newDistFactor;
				// On completion the object snaps to the endpoint, timer and distance are zeroed
				// for the next leg, and progress is reported as 1 so callbacks at 1 fire.
				if (m_timer >= this.totalTime)
				{
					m_timer = 0.0f;
					m_travelDist = 0.0f;
					m_state = UI_Mover.State.Idle_From;

					newDistFactor = 1.0f;
					this.transform.localPosition = this.from;
				}

				else
				{
					newDistFactor = _getTravelDistFactor((m_timer / this.totalTime), this.reverseEffect);
					m_travelDist = (newDistFactor * m_totalDist);
					// This leg is measured from to, its starting point.
					this.transform.localPosition = (m_direction * m_travelDist) + to;
				}

				_updateCallBackDel(true, oldDistFactor, newDistFactor);
			}
			break;

			case UI_Mover.State.Moving_To:
			{
				float oldDistFactor = _getTravelDistFactor((m_timer / totalTime), this.forwardEffect);

				m_timer += Time.deltaTime;
				float newDistFactor;
				if (m_timer >= this.totalTime)
				{
					m_timer = 0.0f;
					m_travelDist = 0.0f;
					m_state = UI_Mover.State.Idle_To;

					newDistFactor = 1.0f;
					this.transform.localPosition = this.to;
				}

				else
				{
					newDistFactor = _getTravelDistFactor((m_timer / this.totalTime), this.forwardEffect);
					m_travelDist = (newDistFactor * m_totalDist);
					this.transform.localPosition = (m_direction * m_travelDist) + from;
				}

				_updateCallBackDel(false, oldDistFactor, newDistFactor);
			}
			break;
		}
	}

	/// <summary>
	/// A callback at 0 fires when the old progress is exactly 0, and one at 1 fires on the
	/// completion frame; neither checks falg. Any other threshold fires on the first frame whose
	/// new progress reaches it and is then marked. Example: after a reversal that resumes at 0.7,
	/// an unfired callback at 0.5 fires on the first frame.
	/// </summary>
	private void _updateCallBackDel(bool isGoBack, float oldDistFactor, float newDistFactor)
	{
		if (isGoBack)
		{
			for (int i = 0; i < m_callBackDelListReverse.Count; ++i)
			{
				CallBack cb = m_callBackDelListReverse[i];
				if ((cb.dist == 0.0f) && (oldDistFactor == 0.0f))
				{
					cb.callBackDel();
				}
				else if ((cb.dist == 1.0f) && (newDistFactor == 1.0f))
				{
					cb.callBackDel();
				}
				else if ((cb.dist <= newDistFactor) && (!cb.falg))
				{
					cb.callBackDel();
					cb.falg = true;
				}
			}
		}

		else
		{
			for (int i = 0; i < m_callBackDelListForward.Count; ++i)
			{
				CallBack cb = m_callBackDelListForward[i];
				if ((cb.dist == 0.0f) && (oldDistFactor == 0.0f))
				{
					cb.callBackDel();
				}
				else if ((cb.dist == 1.0f) && (newDistFactor == 1.0f))
				{
					cb.callBackDel();
				}
				else if ((cb.dist <= newDistFactor) && (!cb.falg))
				{
					cb.callBackDel();
					cb.falg = true;
				}
			}
		}
	}

	/// <summary>
	/// Maps the elapsed-time fraction to a distance fraction; Normal passes it through unchanged.
	/// </summary>
	private float _getTravelDistFactor(float factor, UI_Mover.Effect ef)
	{
		switch (ef)
		{
			case UI_Mover.Effect.FastSlow:	return Func.curve_fastSlow(factor);
			case UI_Mover.Effect.SlowFast:	return Func.curve_slowFast(factor);
			default:					return factor;
		}
	}

	/// <summary>
	/// Heads to to unless already at or moving toward it, otherwise heads back.
	/// </summary>
	public void test()
	{
		if (m_state == UI_Mover.State.Idle_From || m_state == UI_Mover.State.Moving_From)
			this.goTo();
		else
			this.goBack();
	}
}
