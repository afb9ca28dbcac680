/*
 * Shows race commentary in a banner. Display shows the toggle and runs the title and body through
 * the inspector's find/replace pairs. It then tints the background by the comment's style. Hide
 * reverts the tint to neutral.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class UICommentary : MonoBehaviour
{
	[SerializeField] private ZalnoviaText m_title;
	[SerializeField] private ZalnoviaText m_bodyText;
	[SerializeField] private UIAnimatorToggle m_animatorToggle;
	[SerializeField] private ZalnoviaImage m_background;

	[SerializeField] private Color m_neutralColor;
	[SerializeField] private Color m_positiveColor;
	[SerializeField] private Color m_negativeColor;
	[SerializeField] private Color m_pbSectorColor;
	[SerializeField] private Color m_safetyInColor;
	[SerializeField] private Color m_safetyOutColor;
	[SerializeField] private Color m_finalLapColor;
	
	[SerializeField] private StringReplace[] m_replacements;

	[Serializable]
	public class StringReplace
	{
		public string m_find;
		public string m_replace;
	}
	
	public void Display(CommentaryComment comment, string text)
	{
		// The toggle is shown before the text and colour change, so both are set on the visible
		// banner.
		Show();
		
		m_title.text = FormatString(comment.Title);
		m_bodyText.text = FormatString(text);
		applyStyle(comment.Style);
	}

	void applyStyle(CommentaryWidgetStyle style)
	{
		Color col;
		switch(style)
		{
			case CommentaryWidgetStyle.Neutral: col = m_neutralColor; break;
			case CommentaryWidgetStyle.Positive: col = m_positiveColor; break;
			case CommentaryWidgetStyle.Negative: col = m_negativeColor; break;
			case CommentaryWidgetStyle.PBSector: col = m_pbSectorColor; break;
			case CommentaryWidgetStyle.SafetyIn: col = m_safetyInColor; break;
			case CommentaryWidgetStyle.SafetyOut: col = m_safetyOutColor; break;
			case CommentaryWidgetStyle.FinalLap: col = m_finalLapColor; break;
			// Any style without a case here throws, so a new CommentaryWidgetStyle value needs its
			// own colour field and case.
			default: throw new ArgumentOutOfRangeException();
		}
		
		m_background.color = col;
	}

	string FormatString(string text)
	{
		// Pairs apply in array order, so a later pair also sees text already replaced by earlier
		// ones. Each m_find must be non-empty, because string.Replace throws on an empty search
		// string.
		foreach (StringReplace sr in m_replacements)
		{
			text = text.Replace(sr.m_find, sr.m_replace);
		}
		return text;
	}

	public void Show()
	{
		m_animatorToggle.Show();
	}

	public void Hide()
	{
		m_animatorToggle.Hide();
		// The background returns to the neutral colour whenever the banner hides.
		applyStyle(CommentaryWidgetStyle.Neutral);
	}
}
