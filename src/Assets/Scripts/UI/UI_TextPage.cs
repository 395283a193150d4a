/*
 * Pages a Text taller than its mask. Whenever the text changes, it counts the pages and returns to
 * the top. Each onTextClicked scrolls up by one mask height and wraps to the first page after the
 * last.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TextPage : MonoBehaviour
{
	public Text uiText;
	public RectTransform uiParentMask;
	public RectTransform uiNextPage;

	string m_text;
	int m_curPage;
	int m_maxPageNum;

	void Start ()
	{
	
	}
	
	void Update ()
	{
		if (m_text != uiText.text)
		{
			// set new text.
			m_text = uiText.text;

			// build display-page.
			_onTextUpdate();
		}
	}

	private void _onTextUpdate()
	{
		// A leftover partial page counts only if it is taller than one font size. Example: text
		// 250 high, mask 100 and font 30 give 2 + 1 = 3 pages.
		m_maxPageNum = ((int)(uiText.preferredHeight / uiParentMask.sizeDelta.y) +
		                ((uiText.preferredHeight % uiParentMask.sizeDelta.y) > (uiText.fontSize * 1.0f) ? 1 : 0));
		// init position.
		uiText.transform.localPosition = new Vector3(0,0,0);
		m_curPage = 0;
		if (uiNextPage)
		{
			// The next-page marker shows only when there is more than one page.
			uiNextPage.gameObject.SetActive((m_maxPageNum > 1) ? true : false);
		}
	}

	public void onTextClicked()
	{
		m_curPage++;
		if (m_curPage >= m_maxPageNum)
		{
			// Past the last page it wraps to the top.
			m_curPage = 0;
            uiText.transform.localPosition = new Vector3(0, 0, 0);
		}
		else
		{
			uiText.transform.localPosition += new Vector3(0, uiParentMask.sizeDelta.y, 0);
		}
	}
}
