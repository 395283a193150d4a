/*
 * Opens a stage found by name, or the default stage when none is given, and shows this object's
 * canvas one sorting level above the caller's level; close leaves that stage and resets the canvas
 * to its default order.
 */
using UnityEngine;

public abstract class EditorStage : StageManager
{
	protected abstract bool onOpen(string stage);

	public bool open(int level, string stage = null)
	{
		if (stage == null)
		{
			stage = defaultStage.sName;
		}

		StageManager.Stage newStage;
		bool rt = m_stages.TryGetValue(stage, out newStage);
		if (!rt)
		{
			UnityEngine.Debug.Log("Open " + sName + "error! not found " + stage + "!");
			return false;
		}

		// 显示Canvas窗口
		this.gameObject.SetActive(true);

		// 调整层级为保证窗口的显示
		m_canvas.sortingOrder = level + 1;

		m_currentStage = newStage;
		m_currentStage.enter(m_canvas.sortingOrder);
		return true;
	}

	public void close()
	{
		// Only call close after a successful open, because m_currentStage is null until then.
		m_currentStage.leave();
		m_currentStage = null;
		m_canvas.sortingOrder = m_defaultLevel;
		this.gameObject.SetActive(false);
	}
}
