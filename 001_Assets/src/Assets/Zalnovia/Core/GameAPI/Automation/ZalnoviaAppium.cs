/*
 * Builds a feature-file style test script (Feature, Scenario, Given and When lines) from live
 * mouse clicks and holds it as one string on the singleton. Awake seeds the header through Clear.
 * While recording, each left click is resolved by a UI raycast to a clickable GameObject, and that
 * object's path becomes a When step. A step line is left open and is closed by the next
 * AppendWaitTime, which adds a wait clause when more than two seconds have passed.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using HCP.Requests;

// Auto generate appium test commands
public class ZalnoviaAppium : ZalnoviaSingleton<ZalnoviaAppium>
{
	public bool m_clickLogging = false;
	
	bool m_bIsRecording = false;

	string m_sTestScript = string.Empty;

	public static string TestScript
	{
		get { return ZalnoviaAppium.Get.m_sTestScript; }
	}
	
	public static bool IsRecording
	{
		get { return ZalnoviaAppium.Get.m_bIsRecording; }
	}
	
	public static void StartRecording()
	{
		ZalnoviaAppium.Get.m_bIsRecording = true;
	}
	
	public static void StopRecording()
	{
		ZalnoviaAppium.Get.m_bIsRecording = false;
	}

	/// <summary>
	/// Replaces any recorded text with the header. It writes the field directly rather than through
	/// AppendToScript, so it works even when not recording.
	/// </summary>
	public static void Clear()
	{
		ZalnoviaAppium.Get.m_sTestScript = "Feature: SmokeTest\n\n";
		ZalnoviaAppium.Get.m_sTestScript += "Scenario: Play Through Tutorial\n";
		ZalnoviaAppium.Get.m_sTestScript += "\t# Start " + ZalnoviaCore.GetProductName() + " with a reset save game\n";
		ZalnoviaAppium.Get.m_sTestScript += "\tGiven I have started the game with -reset\n";
	}
	
	public static void AddComment(string sComment)
	{
		// Ends the pending press line first, so the comment starts on its own line.
		ZalnoviaAppium.Get.AppendWaitTime();
		ZalnoviaAppium.Get.AppendToScript("\t# " + sComment + "\n");
	}

	// Use this for initialization
	void Awake ()
	{
		Clear();
	}

	// Logs all steps
	void AppendToScript(string sStep)
	{
		if(m_bIsRecording)
		{
			m_sTestScript += sStep;
		}
	}

	// Logs all mouse down events
	[System.Diagnostics.Conditional("DEVELOPMENT")]
	void Update()
	{
		if(m_clickLogging || m_bIsRecording)
		{
			if(Input.GetMouseButtonDown(0))
			{
				PointerEventData pointerData = new PointerEventData(EventSystem.current);
				pointerData.position = Input.mousePosition;

				List <RaycastResult> results = new List <RaycastResult> ();

				EventSystem.current.RaycastAll(pointerData, results);

				for(int resultIndex = 0; resultIndex < results.Count; ++resultIndex)
				{
					GameObject targetObject = results[resultIndex].gameObject;
					
					// Walks from the hit object up through its parents to the first clickable one.
					// Finding it ends both loops, so only the first raycast result that has a
					// clickable ancestor is recorded.
					while(targetObject != null)
					{
						if(PageSourceRequest.IsGameObjectClickable(targetObject))
						{
							Transform targetTransform = targetObject.GetComponent <Transform>();

							string xpath = HCP.Element.ConstructXPath(targetTransform);

							if(m_clickLogging)
							{
								// Seconds since the previous recorded press, or since startup
								// before the first one.
								float deltaTime = Time.realtimeSinceStartup - m_fLastClickTime;
								ZalnoviaCore.Log($"ZalnoviaAppium: Clicked {xpath} after {deltaTime} seconds.");
							}

							AddButtonPress(xpath);

							targetObject = null;
							resultIndex = results.Count;
							break;
						}

						targetObject = targetObject.transform.parent != null ? targetObject.transform.parent.gameObject : null;
					}
				}
				
				results.Clear();
			}
		}
	}


	float m_fLastClickTime;
	bool m_bCanAppendWaitTime;

	void AddButtonPress(string sXPath)
	{
		AppendWaitTime();

		// No trailing newline: the next AppendWaitTime closes this line, either with a plain
		// newline or with a wait clause.
		string sStep = string.Format("\tWhen I press the button with path \"{0}\"", sXPath);

		AppendToScript(sStep);

		m_bCanAppendWaitTime = true;
		m_fLastClickTime = Time.realtimeSinceStartup;
	}

	void AppendWaitTime()
	{
		if(!m_bCanAppendWaitTime)
		{
			return;
		}

		string sStep = "\n";

		float fWaitTime = Time.realtimeSinceStartup - m_fLastClickTime;

		if(fWaitTime > 2.0f)
		{
			// Example: 3.2 s elapsed gives 3.7, which the "##" format rounds to " and wait 4
			// seconds". At 2 s or less, only a newline is added.
			sStep = string.Format(" and wait {0:##} seconds\n", fWaitTime + 0.5f);
		}

		AppendToScript(sStep);

		m_bCanAppendWaitTime = false;
	}
}
