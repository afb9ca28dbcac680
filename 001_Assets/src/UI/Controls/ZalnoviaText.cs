/*
 * Extends the legacy UI text with localisation and with custom horizontal overflow. One static
 * pair, a lookup and a key check installed through SetLocalisationSystem, serves every instance.
 * LocaliseCurrent turns the chosen enum key or custom key into display text at Start, whenever the
 * key or parameter is set, and from ChangedLanguage; a missing key tints the text magenta. For the
 * Ellipsis and Truncate modes, SetupWrapping switches the base to single-line overflow and moves
 * the pivot to match the alignment. OnPopulateMesh then rebuilds the mesh so that glyphs past the
 * rect width are dropped and, for Ellipsis, an ellipsis is drawn after the last glyph that is
 * kept.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class ZalnoviaText : Text
{
	public enum VeritcalOverflow
	{
		Truncate,
		Overflow,
	}

	/// <summary>
	/// Wrap and Overflow map directly to the base wrap modes. Truncate and Ellipsis are drawn by
	/// this class's own mesh pass.
	/// </summary>
	public enum HorizontalOverflow
	{
		Wrap,
		Overflow,
		Truncate,
		Ellipsis,
	}

	/// <summary>
	/// Lookup that returns the localised string for a key. It is installed once for all instances.
	/// </summary>
	public delegate string LocalizationSystem(string key);

	public delegate bool LocalizationSystemKeyCheck(string key);

	private static LocalizationSystem m_localisationSystem;

	private static LocalizationSystemKeyCheck m_localisationSystemKeyCheck;

	[SerializeField, Tooltip("Should the text be read from the localisation spreadsheet")]
	private bool m_isLocalised;

	[SerializeField, Tooltip("Is the text specifically NOT localised - either a number, or set in code")]
	private bool m_noLocalisationNeeded;

	[SerializeField]
	private LocalisationKeysClass m_localisationKey = new LocalisationKeysClass();

	[SerializeField]
	private string m_customKey;

	/// <summary>
	/// Optional argument placed into the localised string's {0} slot.
	/// </summary>
	private string m_localistatonParameter;

	[SerializeField]
	private HorizontalOverflow m_horizontalWrapping;

	[SerializeField]
	private VeritcalOverflow m_verticalWrapping;

	/// <summary>
	/// Horizontal gap between the last visible glyph and the ellipsis. It also counts in the fit
	/// test, so a negative value lets more glyphs stay.
	/// </summary>
	[SerializeField]
	private float m_ellipsisKerning = -2f;

	[SerializeField]
	private bool m_useUnicode;

	/// <summary>
	/// When set, the ellipsis uses m_ellipsisColor; otherwise it takes the colour of the last kept
	/// glyph.
	/// </summary>
	[SerializeField]
	private bool m_overrideColor;

	[SerializeField]
	private Color32 m_ellipsisColor = new Color32(255, 255, 255, 255);

	/// <summary>
	/// Colour cached in Awake and restored after a lookup succeeds, undoing the magenta tint a
	/// missing key applies.
	/// </summary>
	private Color m_originalColour = Color.white;

	/// <summary>
	/// Setting a key switches localisation on and re-resolves the text straight away.
	/// </summary>
	public virtual LocalisationKeys LocalisationKey
	{
		get
		{
			return this.m_localisationKey.Value;
		}
		set
		{
			this.m_isLocalised = true;
			this.m_localisationKey.Value = value;
			this.LocaliseCurrent();
		}
	}

	/// <summary>
	/// Selects the Custom key so that LocaliseCurrent looks up this string instead of an enum name.
	/// </summary>
	public string CustomKey
	{
		get
		{
			return this.m_customKey;
		}
		set
		{
			this.m_isLocalised = true;
			this.m_localisationKey.Value = LocalisationKeys.Custom;
			this.m_customKey = value;
			this.LocaliseCurrent();
		}
	}

	/// <summary>
	/// The setter reapplies wrapping at once, while the vertical setter below only stores its value
	/// until SetupWrapping runs.
	/// </summary>
	public HorizontalOverflow HorizontalWrapping
	{
		get
		{
			return this.m_horizontalWrapping;
		}
		set
		{
			this.m_horizontalWrapping = value;
			this.SetupWrapping();
		}
	}

	public override string text
	{
		get
		{
			return base.text;
		}
		set
		{
			base.text = value;
		}
	}

	public VeritcalOverflow VerticalWrapping
	{
		get
		{
			return this.m_verticalWrapping;
		}
		set
		{
			this.m_verticalWrapping = value;
		}
	}

	public bool IsLocalised
	{
		get
		{
			return this.m_isLocalised;
		}
		set
		{
			this.m_isLocalised = value;
		}
	}

	public bool NoLocalisationNeeded
	{
		get
		{
			return this.m_noLocalisationNeeded;
		}
		set
		{
			this.m_noLocalisationNeeded = value;
		}
	}

	public string LocalisationParameter
	{
		set
		{
			this.m_localistatonParameter = value;
			this.LocaliseCurrent();
		}
	}

    public static void SetLocalisationSystem(LocalizationSystem localisationSystem, LocalizationSystemKeyCheck localisationSystemKeyCheck)
	{
		ZalnoviaText.m_localisationSystem = localisationSystem;
		ZalnoviaText.m_localisationSystemKeyCheck = localisationSystemKeyCheck;
	}

    public static bool LocaliseKeyExists(LocalisationKeys key)
    {
        return LocaliseKeyExists(key.ToString());
    }

    /// <summary>
    /// Returns false while no key check is installed, so every key counts as missing until
    /// SetLocalisationSystem runs.
    /// </summary>
    public static bool LocaliseKeyExists(string key)
    {
        return m_localisationSystemKeyCheck != null && m_localisationSystemKeyCheck(key);
    }

	public static string Localise(LocalisationKeys key)
	{
		return ZalnoviaText.Localise(key.ToString());
	}

    public static string Localise(LocalisationKeys key, object localistatonParameter)
	{
		return ZalnoviaText.Localise(key.ToString(), localistatonParameter);
	}

    public static string Localise(LocalisationKeys key, object localistatonParameter0, object localistatonParameter1)
    {
        return ZalnoviaText.Localise(key.ToString(), localistatonParameter0, localistatonParameter1);
    }

	/// <summary>
	/// With no lookup installed the key itself is returned, and any parameters are ignored.
	/// </summary>
	public static string Localise(string key)
	{
		if (ZalnoviaText.m_localisationSystem != null)
		{
			return ZalnoviaText.m_localisationSystem(key);
		}
		return key;
	}

    /// <summary>
    /// The parameter fills {0}; a localised string with no placeholder comes back unchanged.
    /// </summary>
    public static string Localise(string key, object localistatonParameter)
	{
		if (ZalnoviaText.m_localisationSystem != null)
		{
			return string.Format(ZalnoviaText.m_localisationSystem(key), localistatonParameter);
		}
		return key;
	}
    public static string Localise(string key, object localistatonParameter0, object localistatonParameter1)
    {
        if (ZalnoviaText.m_localisationSystem != null)
        {
            return string.Format(ZalnoviaText.m_localisationSystem(key), localistatonParameter0, localistatonParameter1);
        }
        return key;
    }

	protected override void Awake()
	{
		base.Awake();
		// Taken here, before Start localises, so the colour is read before a missing key can tint
		// it.
		this.m_originalColour = this.color;
	}

	protected override void Start()
	{
		// Skipped in edit mode, so the serialized text is not replaced by looked-up text.
		if (Application.isPlaying)
		{
			this.LocaliseCurrent();
		}
		base.Start();
	}

	protected override void OnPopulateMesh(VertexHelper toFill)
	{
		// The base mesh is built first; the two custom modes then replace it.
		base.OnPopulateMesh(toFill);
		switch (this.m_horizontalWrapping)
		{
		case HorizontalOverflow.Ellipsis:
			this.HorizontalEllipsisWrapping(toFill, false);
			break;
		case HorizontalOverflow.Truncate:
			this.HorizontalEllipsisWrapping(toFill, true);
			break;
		}
	}

	protected virtual void ChangedLanguage(string languageCode)
	{
		this.LocaliseCurrent();
	}

	/// <summary>
	/// Generates the text twice: once with its real alignment to measure its width, and once
	/// left-aligned to get vertices that start at the left edge. If the text is wider than the
	/// rect, glyphs are counted off from the end until the rest, plus the ellipsis and kerning,
	/// fit. The kept quads are copied back, and unless truncateOnly is set the ellipsis quads are
	/// added after them.
	/// </summary>
	private void HorizontalEllipsisWrapping(VertexHelper toFill, bool truncateOnly = false)
	{
		string ellipsis = (!this.m_useUnicode) ? "..." : "\u2026";
		TextGenerator textGenerator = new TextGenerator();
		TextGenerator ellipsisGenerator = new TextGenerator();
		List<UIVertex> textVertices = new List<UIVertex>();
		List<UIVertex> ellipsisVertices = new List<UIVertex>();
		TextGenerationSettings generationSettings = base.GetGenerationSettings(base.cachedTextGenerator.rectExtents.size);
		// Same settings with the horizontal alignment forced to left in the same vertical band, so
		// the clipped text and the ellipsis both start from the left.
		TextGenerationSettings leftAlignedSettings = base.GetGenerationSettings(base.cachedTextGenerator.rectExtents.size);
		switch (base.alignment)
		{
		case TextAnchor.UpperLeft:
		case TextAnchor.UpperCenter:
		case TextAnchor.UpperRight:
			leftAlignedSettings.textAnchor = TextAnchor.UpperLeft;
			break;
		case TextAnchor.MiddleLeft:
		case TextAnchor.MiddleCenter:
		case TextAnchor.MiddleRight:
			leftAlignedSettings.textAnchor = TextAnchor.MiddleLeft;
			break;
		case TextAnchor.LowerLeft:
		case TextAnchor.LowerCenter:
		case TextAnchor.LowerRight:
			leftAlignedSettings.textAnchor = TextAnchor.LowerLeft;
			break;
		}
		textGenerator.Populate(this.text, generationSettings);
		ellipsisGenerator.Populate(ellipsis, leftAlignedSettings);
		UICharInfo[] characters = textGenerator.GetCharactersArray();
		UICharInfo[] ellipsisCharacters = ellipsisGenerator.GetCharactersArray();
		int charCount = characters.Length;
		int ellipsisCharCount = ellipsisCharacters.Length;
		// An empty text or ellipsis clears the mesh, so nothing is drawn.
		if (charCount < 1 || ellipsisCharCount < 1)
		{
			toFill.Clear();
			return;
		}
		float maxWidth = base.cachedTextGenerator.rectExtents.size.x;
		// Width from the first glyph's left edge to the last glyph's right edge.
		float textWidth = characters[charCount - 1].cursorPos.x + characters[charCount - 1].charWidth - characters[0].cursorPos.x;
		float ellipsisWidth = ellipsisCharacters[ellipsisCharCount - 1].cursorPos.x + ellipsisCharacters[ellipsisCharCount - 1].charWidth - ellipsisCharacters[0].cursorPos.x;
		float startX = characters[0].cursorPos.x;
		Vector2 pivot = base.GetComponent<RectTransform>().pivot;
		int hiddenCount = 0;
		if (truncateOnly)
		{
			// Truncate reuses the same path with a zero-width ellipsis, so only the hiding of
			// glyphs remains.
			ellipsisWidth = 0f;
		}
		if (textWidth > maxWidth)
		{
			toFill.Clear();
			// If even the ellipsis alone is wider than the rect, nothing is drawn.
			if (ellipsisWidth > maxWidth)
			{
				return;
			}
			textGenerator.Populate(this.text, leftAlignedSettings);
			textGenerator.GetVertices(textVertices);
			ellipsisGenerator.GetVertices(ellipsisVertices);
			// Counts the glyphs whose end, plus the ellipsis, would run past the width. For
			// example, with width 100, ellipsis 12 and kerning -2, a glyph ending at 91 needs 101
			// and is hidden, while one ending at 89 needs 99 and stays.
			for (int charIndex = charCount - 1; charIndex >= 0; charIndex--)
			{
				float charEnd = characters[charIndex].cursorPos.x + characters[charIndex].charWidth - startX;
				if (charEnd + ellipsisWidth + this.m_ellipsisKerning > maxWidth)
				{
					hiddenCount++;
				}
			}
			float scale = base.transform.lossyScale.x;
			float lastX = 0f;
			Color32 ellipsisColor = this.m_ellipsisColor;
			bool useTextColor = false;
			int quadCount = textVertices.Count / 4;
			// Keeps the leading quads and drops the last hiddenCount. lastX ends as the third
			// vertex's x of the last kept quad, which is where the ellipsis is placed.
			for (int i = 0; i < quadCount - hiddenCount; i++)
			{
				int quadStart = i * 4;
				for (int j = 0; j < 4; j++)
				{
					UIVertex vertex = textVertices[quadStart + j];
					Vector3 position = vertex.position / scale;
					vertex = textVertices[quadStart + j];
					vertex.position = position;
					textVertices[quadStart + j] = vertex;
				}
				toFill.AddUIVertexQuad(new UIVertex[]
				{
					textVertices[quadStart],
					textVertices[quadStart + 1],
					textVertices[quadStart + 2],
					textVertices[quadStart + 3]
				});
				lastX = textVertices[quadStart + 2].position.x;
				// Without an override, the ellipsis copies the last kept glyph's colour. If no
				// glyph is kept, it keeps its generated colour.
				if (!this.m_overrideColor)
				{
					useTextColor = true;
					ellipsisColor = textVertices[quadStart + 2].color;
				}
			}
			if (!truncateOnly)
			{
				quadCount = ellipsisVertices.Count / 4;
				for (int k = 0; k < ellipsisVertices.Count; k++)
				{
					// Shifts each ellipsis vertex past lastX, adding a pivot-dependent offset and
					// the kerning.
					Vector3 position = ellipsisVertices[k].position / scale + new Vector3(lastX + maxWidth * pivot.x * scale + this.m_ellipsisKerning, 0f, 0f);
					UIVertex vertex = ellipsisVertices[k];
					vertex.position = position;
					if (this.m_overrideColor || useTextColor)
					{
						vertex.color = ellipsisColor;
					}
					ellipsisVertices[k] = vertex;
				}
				for (int quad = 0; quad < quadCount; quad++)
				{
					int quadStart = quad * 4;
					toFill.AddUIVertexQuad(new UIVertex[]
					{
						ellipsisVertices[quadStart],
						ellipsisVertices[quadStart + 1],
						ellipsisVertices[quadStart + 2],
						ellipsisVertices[quadStart + 3]
					});
				}
			}
		}
	}

	/// <summary>
	/// Maps the custom modes onto the base wrap settings. For Truncate and Ellipsis, the base is
	/// set to overflow so the text stays on one line, and the pivot is moved to match the
	/// alignment; MiddleRight, for example, gives (1, 0.5). If the pivot actually moved, the rect
	/// is translated by the change in its centre.
	/// </summary>
	public void SetupWrapping()
	{
		switch (this.m_horizontalWrapping)
		{
		case HorizontalOverflow.Wrap:
			base.horizontalOverflow = HorizontalWrapMode.Wrap;
			break;
		case HorizontalOverflow.Overflow:
			base.horizontalOverflow = HorizontalWrapMode.Overflow;
			break;
		case HorizontalOverflow.Truncate:
		case HorizontalOverflow.Ellipsis:
		{
			base.horizontalOverflow = HorizontalWrapMode.Overflow;
			Vector2 vector = base.rectTransform.rect.center;
			vector = new Vector3(vector.x, base.rectTransform.rect.center.y);
			Vector2 vector2 = new Vector2(base.rectTransform.pivot.x, base.rectTransform.pivot.y);
			base.rectTransform.pivot = this.AnchorToPivot(base.alignment);
			Vector2 vector3 = base.rectTransform.pivot - vector2;
			if (vector3.sqrMagnitude > float.Epsilon)
			{
				base.rectTransform.Translate(new Vector3(vector.x - base.rectTransform.rect.center.x, vector.y - base.rectTransform.rect.center.y, 0f));
			}
			break;
		}
		}
		// The vertical mode maps directly, but it only takes effect when this method runs.
		switch (this.m_verticalWrapping)
		{
		case VeritcalOverflow.Truncate:
			base.verticalOverflow = VerticalWrapMode.Truncate;
			break;
		case VeritcalOverflow.Overflow:
			base.verticalOverflow = VerticalWrapMode.Overflow;
			break;
		}
	}

	/// <summary>
	/// Any anchor not listed falls back to the centre.
	/// </summary>
	private Vector2 AnchorToPivot(TextAnchor anchor)
	{
		switch (anchor)
		{
		case TextAnchor.UpperLeft:
			return new Vector2(0f, 1f);
		case TextAnchor.UpperCenter:
			return new Vector2(0.5f, 1f);
		case TextAnchor.UpperRight:
			return new Vector2(1f, 1f);
		case TextAnchor.MiddleLeft:
			return new Vector2(0f, 0.5f);
		case TextAnchor.MiddleCenter:
			return new Vector2(0.5f, 0.5f);
		case TextAnchor.MiddleRight:
			return new Vector2(1f, 0.5f);
		case TextAnchor.LowerLeft:
			return new Vector2(0f, 0f);
		case TextAnchor.LowerCenter:
			return new Vector2(0.5f, 0f);
		case TextAnchor.LowerRight:
			return new Vector2(1f, 0f);
		default:
			return new Vector2(0.5f, 0.5f);
		}
	}

	/// <summary>
	/// Does nothing unless localisation is on. The enum name is the lookup key, or m_customKey when
	/// Custom is chosen. A key that is found is formatted with the stored parameter and restores
	/// the original colour. A missing key logs a warning, shows the key itself and turns the text
	/// magenta.
	/// </summary>
	private void LocaliseCurrent()
	{
		if (this.m_isLocalised)
		{
			string locKey = this.m_localisationKey.Value.ToString();
			if (this.m_localisationKey.Value == LocalisationKeys.Custom)
			{
				locKey = this.m_customKey;
			}
			bool flag = ZalnoviaText.LocaliseKeyExists(locKey);
		    if (flag)
		    {
		        text = ZalnoviaText.Localise(locKey, m_localistatonParameter);
		    }
            else
            {
                // Logged before the text is replaced, so the warning shows the previous text.
                Debug.LogWarning("[ZalnoviaText] - MISSING localised string key " + UIUtils.GetComponentPath(this) + " - " + text, this);
                text = locKey;
            }

            color = flag ? m_originalColour : Color.magenta;
        }
	}
}
