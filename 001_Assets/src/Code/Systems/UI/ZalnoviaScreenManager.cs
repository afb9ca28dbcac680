using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class ZalnoviaScreenManager : EventSubscriber, ICloneAndDeprecate
{
	#region Members

	private const string k_enumPath = "Code/Enums";
	/// <summary>
	/// Lowest sorting order RaycastPopupSortingOrder ever gives a popup, e.g. a popup placed over a
	/// screen whose highest order is 40 still gets 100.
	/// </summary>
	private const int k_minPopupSorting = 100;
	/// <summary>
	/// Default for m_maxActiveLoads, the number of requests that may be waiting on their asset at
	/// the same time.
	/// </summary>
	private const int k_maxImmediateLoads = 5;

	/// <summary>
	/// PlayerPrefs key read in Awake to restore the A/B group; a missing key falls back to Group_0.
	/// </summary>
	public const string k_abGroupKey = "UIABTestGroup";

	// @NOTE: We only support one aspect ratio right now (iPhone X) we'll need to add more here if devices with other resolution are to be supported
	private const float k_iPhoneXScreenAspectRatio = 2.16f;

	/// <summary>
	/// Only screen requests search this array, matching entries by ResourceIndex rather than by
	/// position.
	/// </summary>
	[SerializeField]
	[Tooltip("Screens: Only one screen is ever open at a time. Screens have a concept of forwards and backwards. By default they remember the screen that they came from but this can be overridden to specify a screen to transition back to.")]
	private ScreenResource[] m_screens;

	[SerializeField]
	[Tooltip("Popups: There can be any number of popups open at once. They stack on top of each other. Backwards means closing the popup at the top of the stack.")]
	private ScreenResource[] m_popups;

	[SerializeField]
	[Tooltip("Overlays: These are anything that falls outside of the Screen and Popup categories. There can be any number of overlays open at once. They are typically opened and closed by the screens that require them. For example, multiple screens might require a Top Bar overlay. Tutorial specific overlays are another good example of this type of UI. Overlays have no concept of backwards.")]
	private ScreenResource[] m_overlays;

	[SerializeField, HideInInspector]
	private bool m_remap = false;

	/// <summary>
	/// Caps concurrent Resources.LoadAsync calls in LoadNextAsync; requests beyond the cap wait in
	/// m_awaitingLoadQueue.
	/// </summary>
	[Space(8), SerializeField, Range(1, 10)]
	private int m_maxActiveLoads = k_maxImmediateLoads;

	[Header("iPhone X")]
	[SerializeField]
	private bool m_testIPhoneXSafeArea;
	[SerializeField]
	private GameObject m_iPhoneXSafeArea;
	[SerializeField]
	private Rect m_iPhoneTestArea;

	[Space(10)]
	private Dictionary<int, ScreenResource> m_dict = new Dictionary<int, ScreenResource>();
	/// <summary>
	/// Requests not yet started, in arrival order, with at most one entry per resource index.
	/// </summary>
	private List<ScreenResourceRequest> m_awaitingLoadQueue = new List<ScreenResourceRequest>();
	/// <summary>
	/// Requests whose async load has started; an entry stays here until its Asset is non-null and
	/// ProcessLoadingQueues passes it to PrefabLoaded.
	/// </summary>
	private List<ScreenResourceRequest> m_loadingQueue = new List<ScreenResourceRequest>();
	/// <summary>
	/// Assigned only by the ScreenOpened event and cleared in OnDestroy; GoToScreen, Back and the
	/// collision check all compare against it.
	/// </summary>
	private ZalnoviaScreenBase m_currentScreen = null;

	/// <summary>
	/// Alternates which side of a sorting collision gets shifted; see CheckForScreenCollision.
	/// </summary>
	private bool m_collisionSwitch = true;
	/// <summary>
	/// Set in Initialize to true only in the editor, where it enables the ID-against-enum-name
	/// check in FindScreenResource.
	/// </summary>
	private bool m_useExtraChecks = true;

	//Automatically changes its prefabs when new enumerations are added
	[SerializeField, HideInInspector]
	bool m_justAdded = true;

	/// <summary>
	/// Shared by all instances and filled once by CheckEnums; each size counts every enum value,
	/// None included, which is why the index formulas subtract 1, 2 or 3.
	/// </summary>
	static bool m_enumsSetup = false;
	static int m_screenEnumSize = 0;
	static int m_popupEnumSize = 0;
	static int m_overlayEnumSize = 0;

	IDisposable m_preloadAsyncDisposable;
	#endregion //Members

	#region Properties

	public bool WasJustAdded
	{
		get { return m_justAdded; }
		set { m_justAdded = value; }
	}

	public bool IsRemapping
	{
		get { return m_remap; }
		set { m_remap = value; }
	}

	/// <summary>
	/// True when nothing waits to start and nothing is still loading; Update stops polling the
	/// queues once this holds.
	/// </summary>
	public bool AllAssetsLoaded
	{
		get { return (m_loadingQueue.Count == 0 && m_awaitingLoadQueue.Count == 0); }
	}

	/// <summary>
	/// Forwards to the static group on ScreenResource, so every manager and resource reads the same
	/// value.
	/// </summary>
	public static ScreenResource.ABGroup ABTestingGroup
	{
		get { return ScreenResource.ABTestingGroup; }
		set { ScreenResource.ABTestingGroup = value; }
	}

	public bool IsTestingIPhoneXSafeAreas
	{
		get { return m_testIPhoneXSafeArea; }
	}

	public UnityEngine.Rect SafeArea
	{
		// Unity's safe area with width and height clamped to the current screen size; its position
		// is left as reported.
		get
		{
			Rect safeArea = Screen.safeArea;
			safeArea.width = Mathf.Min(safeArea.width, Screen.width);
			safeArea.height = Mathf.Min(safeArea.height, Screen.height);

			return safeArea;
		}
	}

	public ZalnoviaScreenBase CurrentScreen
	{
		get { return m_currentScreen; }
	}

	#endregion //Properties

	#region Coroutines

	/// <summary>
	/// Starts queued loads back to back within one frame until LoadNextAsync returns null because
	/// the concurrency cap is reached, then waits a frame and tries again, ending once the waiting
	/// queue is empty. Finished loads are collected by Update, not here.
	/// </summary>
	protected IEnumerator PreloadAsyncRoutine()
	{
		while (m_awaitingLoadQueue.Count > 0)
		{
			var request = LoadNextAsync();
			if (request == null)
				yield return null;
		}

		m_preloadAsyncDisposable = null;
	}

	#endregion

	#region MonoBehaviours

	protected override void Awake()
	{
		base.Awake();

		// Read here, before Start queues any prewarm loads.
		ABTestingGroup = (ScreenResource.ABGroup)PlayerPrefs.GetInt(k_abGroupKey, (int)ScreenResource.ABGroup.Group_0);
	}

	/// <summary>
	/// Order matters: Initialize sets m_useExtraChecks and fills the waiting queue with prewarm
	/// requests, and only then does the coroutine start draining it.
	/// </summary>
	void Start()
	{
		Initialize();
		DisplaySettings();

		StartCoroutine(PreloadAsyncRoutine());
	}

	/// <summary>
	/// Polls load completion every frame while work remains, then turns Escape, Backspace or
	/// joystick button 0 into a RaycastAndBack event, unless the FTUE blocks back actions or
	/// GestureController refuses the press.
	/// </summary>
	void Update()
	{
		if (!AllAssetsLoaded)
		{
			ProcessLoadingQueues();
		}

		if (!Game.FTUE.CanUseBackAction)
			return;

		if ((Input.GetKeyDown(KeyCode.Escape)) || // Back Key
			Input.GetKeyDown(KeyCode.JoystickButton0) ||
			Input.GetKeyDown(KeyCode.Backspace))
		{
			if (GestureController.CanPressButton(0.0f, false))
			{
				EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RaycastAndBack);
			}
		}
	}

	protected override void OnDestroy()
	{
		m_currentScreen = null;

		base.OnDestroy();
	}

	#endregion //MonoBehaviours


	#region Methods

	/// <summary>
	/// Each handler receives the raw event parameter and casts it itself, so callers must send the
	/// shapes the handlers below expect.
	/// </summary>
	protected override void Subscribe()
	{
		SubscribeTo(ZalnoviaUIEventCode.GoToScreen, OnGoToScreen);
		SubscribeTo(ZalnoviaUIEventCode.OpenPopup, OnOpenPopup);
		SubscribeTo(ZalnoviaUIEventCode.ClosePopup, OnClosePopup);
		SubscribeTo(ZalnoviaUIEventCode.Back, OnBack);
		SubscribeTo(ZalnoviaUIEventCode.RaycastAndBack, OnRaycastAndBack);
		SubscribeTo(ZalnoviaUIEventCode.ScreenOpened, OnScreenOpened);
		SubscribeTo(ZalnoviaUIEventCode.OpenOverlay, OnOpenOverlay);
		SubscribeTo(ZalnoviaUIEventCode.CloseOverlay, OnCloseOverlay);
		SubscribeTo(ZalnoviaUIEventCode.CloseUnusedOverlays, OnCloseUnusedOverlays);
		SubscribeTo(ZalnoviaUIEventCode.Prewarm, OnPrewarm);
		SubscribeTo(ZalnoviaUIEventCode.RefreshContent, OnRefreshContent);
		SubscribeTo(ZalnoviaUIEventCode.FindUITag, OnFindUITag);

		base.Subscribe();
	}

	/// <summary>
	/// A null or non-array parameter is passed as data to the current screen and to every open
	/// popup and overlay; an array [nameEnum, data] refreshes only that one loaded instance, open
	/// or not. An array shorter than two, or one whose first element is not one of the three name
	/// enums, does nothing because its index stays -1.
	/// </summary>
	private void OnRefreshContent(Enum enumType, object parameter)
	{
		if (parameter == null || !parameter.GetType().IsArray)
		{
			object objData = null;
			if (parameter != null)
				objData = parameter;

			if (m_currentScreen != null)
			{
				m_currentScreen.RefreshContent(objData);
			}

			for (int i = 0; i < m_popups.Length; i++)
			{
				if ((m_popups[i].Instance != null) && (m_popups[i].Instance.IsOpen == true))
				{
					m_popups[i].Instance.RefreshContent(objData);
				}
			}

			for (int i = 0; i < m_overlays.Length; i++)
			{
				if ((m_overlays[i].Instance != null) && (m_overlays[i].Instance.IsOpen == true))
				{
					m_overlays[i].Instance.RefreshContent(objData);
				}
			}
		}
		else
		{
			object[] paramaters = (object[])parameter;
			if (paramaters.Length > 1)
			{
				object objScreenName = paramaters[0];
				object objData = paramaters[1];

				int index = -1;

				// The runtime type of the first element chooses the index mapping, since the three
				// enums share one index space.
				if (objScreenName.GetType() == typeof(ScreenNames))
				{
					index = EnumToResourceIndex((ScreenNames)objScreenName);
				}
				else if (objScreenName.GetType() == typeof(PopupNames))
				{
					index = EnumToResourceIndex((PopupNames)objScreenName);
				}
				else if (objScreenName.GetType() == typeof(OverlayNames))
				{
					index = EnumToResourceIndex((OverlayNames)objScreenName);
				}

				if (m_dict.ContainsKey(index))
				{
					ZalnoviaScreenBase instance = m_dict[index].Instance;
					if (instance != null)
						instance.RefreshContent(objData);
				}
			}
		}
	}

	/// <summary>
	/// Accepts an EventPayloadGoToScreen, a bare ScreenNames, or [ScreenNames, data]; the bare and
	/// array forms always count as forward moves.
	/// </summary>
	private void OnGoToScreen(Enum enumType, object parameter)
	{
		ScreenNames target = ScreenNames.None;
		object data = null;
		bool isForward = true;
		string prefabPath = null;
		bool existsAlready = false;

		if (parameter.GetType() == typeof(EventPayloadGoToScreen))
		{
			EventPayloadGoToScreen payload = (EventPayloadGoToScreen)parameter;
			isForward = payload.m_isForward;
			target = payload.m_target;
			data = payload.m_payload;
		}
		else if (parameter.GetType().IsEnum == true && parameter.GetType() == typeof(ScreenNames))
		{
			target = (ScreenNames)parameter;
		}
		else if (parameter.GetType().IsArray == true)
		{
			object[] values = (object[])parameter;

			target = (ScreenNames)values[0];
			if (values.Length > 1)
			{
				data = values[1];
			}
		}

		if (target != ScreenNames.None)
		{
			var resIndex = EnumToResourceIndex(target);
			// The old screen is closed before the target is looked up or loaded; asking for the
			// screen that is already current returns at once without refreshing it.
			if (m_currentScreen != null)
			{
				if (m_currentScreen.ScreenName != target)
				{
					m_currentScreen.Close();
				}
				else
				{
					// This will always be a no-op on the render routine, so we can just return here instead.
					return;
				}
			}

			if (m_dict.ContainsKey(resIndex) == true)
			{
				ScreenResource resource = m_dict[resIndex];
				if (resource.Instance != null)
				{
					ZalnoviaScreenBase screen = resource.Instance;

					if (m_currentScreen != null)
					{
						// Forward moves record where we came from: a named current screen goes
						// into Source, while a current object whose ScreenName is None is kept in
						// SourceObj. Back moves leave the target's earlier Source in place, so
						// going back does not make the screen just left into its way back.
						if (isForward)
						{
							screen.Source = m_currentScreen.ScreenName;
							screen.SourceObj = m_currentScreen.ScreenName == ScreenNames.None ? m_currentScreen : null;
						}
					}

					existsAlready = true;

					// Refresh runs before Open so the screen opens with the new data, and the
					// collision check runs while m_currentScreen still holds the previous screen.
					screen.RefreshContent(data);
					CheckForScreenCollision(screen);
					screen.Open();
				}
				else
				{
					prefabPath = m_dict[resIndex].PrefabPath;
				}
			}
			else
			{
				// First request for this screen registers its ScreenResource so later requests and
				// PrefabLoaded find it; with no match FindScreenResource logs and nothing is
				// loaded.
				ScreenResource res = FindScreenResource(m_screens, resIndex);
				if (res != null)
				{
					m_dict.Add(resIndex, res);
					prefabPath = res.PrefabPath;
				}
			}

			// Not yet instantiated: queue a load that opens on arrival and carries the data and
			// direction through to PrefabLoaded.
			if (!existsAlready && !string.IsNullOrEmpty(prefabPath) == true)
			{
				var request = new ScreenResourceRequest(prefabPath, resIndex, true, data, isForward);
				AddToLoadingQueue(request);
			}
		}
		else
		{
			Debug.LogWarning("[ZalnoviaScreenManager] - Ignoring goto screen request None!");
		}
	}

	/// <summary>
	/// Accepts a bare PopupNames or [PopupNames, data] and follows the same find-or-load flow as
	/// OnGoToScreen, except nothing is closed and no Source is recorded.
	/// </summary>
	private void OnOpenPopup(Enum enumType, object parameter)
	{
		PopupNames target = PopupNames.None;
		object data = null;
		string prefabPath = null;
		bool existsAlready = false;

		if (parameter.GetType().IsArray == true)
		{
			object[] values = (object[])parameter;

			target = (PopupNames)values[0];
			if (values.Length > 1)
			{
				data = values[1];
			}
		}
		else
		{
			target = (PopupNames)parameter;
		}

		if (target != PopupNames.None)
		{
			int resIndex = EnumToResourceIndex(target);
			if (m_dict.ContainsKey(resIndex) == true)
			{
				ScreenResource resource = m_dict[resIndex];
				if (resource.Instance != null)
				{
					existsAlready = true;
					resource.Instance.RefreshContent(data);
					// An already loaded popup is re-layered above whatever is now under the screen
					// centre before it reopens.
					RaycastPopupSortingOrder(resource.Instance);
					resource.Instance.Open();
				}
				else
				{
					prefabPath = m_dict[resIndex].PrefabPath;
				}
			}
			else
			{
				var res = FindScreenResource(m_popups, resIndex);
				if (res != null)
				{
					m_dict.Add(resIndex, res);
					prefabPath = res.PrefabPath;
				}
			}

			if (!existsAlready && !string.IsNullOrEmpty(prefabPath) == true)
			{
				var request = new ScreenResourceRequest(prefabPath, resIndex, true, data);
				AddToLoadingQueue(request);
			}
		}
		else
		{
			Debug.LogWarning("[ZalnoviaScreenManager] - Ignoring open popup request None!");
		}
	}

	private void OnClosePopup(Enum enumType, object parameter)
	{
		// Only a loaded, open popup is closed; a popup still loading is untouched here, and its
		// queued request still opens it when the asset arrives.
		PopupNames popupName = (PopupNames)parameter;

		int popupIndex = EnumToResourceIndex(popupName);

		if (m_dict.ContainsKey(popupIndex) == true)
		{
			ZalnoviaScreenBase screen = m_dict[popupIndex].Instance;
			if (screen != null && screen.IsOpen)
			{
				screen.Close();
			}
		}
	}

	private void OnBack(Enum enumType, object parameter)
	{
		// A named Source is reached by routing GoToScreen with isForward false; otherwise a stored
		// SourceObj is reopened directly. With neither, the press does nothing.
		if (m_currentScreen != null)
		{
			if (m_currentScreen.Source != ScreenNames.None)
			{
				m_currentScreen.OnBackButton();

				EventPayloadGoToScreen payload = new EventPayloadGoToScreen(m_currentScreen.Source, null, false);
				EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, payload);
			}
			else if (m_currentScreen.SourceObj != null)
			{
				m_currentScreen.SourceObj.Open();
			}
		}
	}

	private void OnRaycastAndBack(Enum enumType, object parameter)
	{
		// Raycasts through the screen centre and gives the back press to the first hit belonging
		// to a ZalnoviaScreenBase not flagged IgnoreRaycastBack; EventSystem.RaycastAll sorts hits
		// front to back, so a popup over the screen is found first. With no such hit, or no
		// EventSystem, the current screen handles it.
		EventSystem eventSystem = EventSystem.current;
		bool isBackProcessed = false;

		if (eventSystem != null)
		{
			List<RaycastResult> raycastResults = new List<RaycastResult>();
			PointerEventData ped = new PointerEventData(eventSystem);
			ped.position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
			eventSystem.RaycastAll(ped, raycastResults);
			int numHits = raycastResults.Count;
			for (int i = 0; i < numHits; i++)
			{
				ZalnoviaScreenBase screen = raycastResults[i].gameObject.GetComponentInParent<ZalnoviaScreenBase>();
				if (screen != null && screen.IgnoreRaycastBack == false)
				{
					screen.OnBackButton();

					isBackProcessed = true;
					break;
				}
			}
		}

		if (isBackProcessed == false)
		{
			if (m_currentScreen != null)
			{
				m_currentScreen.OnBackButton();
			}
		}
	}

	private void OnScreenOpened(Enum enumType, object parameter)
	{
		// The parameter must be the opened ZalnoviaScreenBase; game camera rendering and touch
		// then follow that screen's flags.
		m_currentScreen = (ZalnoviaScreenBase)parameter;
		ToggleGameRendering(m_currentScreen);
	}

	private void OnOpenOverlay(Enum enumType, object parameter)
	{
		// Accepts a bare OverlayNames or [OverlayNames, data, isImmediate]; isImmediate chooses
		// OpenImmediate over Open, both for a loaded overlay and, through the request, after
		// loading.
		OverlayNames overlayName = OverlayNames.None;
		object data = null;
		string prefabPath = null;
		bool existsAlready = false;

		bool isImmediate = false;

		if (parameter.GetType().IsArray == true)
		{
			object[] values = (object[])parameter;

			overlayName = (OverlayNames)values[0];
			if (values.Length > 1)
			{
				data = values[1];

				// Handle additional bool argument in the object array for ZalnoviaScreenManager.OpenOverlay
				// This will allow us to specify whether or not we make this overlay immediate load.
				if (values.Length > 2)
				{
					isImmediate = (bool)values[2];
				}
			}
		}
		else
		{
			overlayName = (OverlayNames)parameter;
		}

		int overlayIndex = EnumToResourceIndex(overlayName);
		if (overlayName != OverlayNames.None)
		{
			if (m_dict.ContainsKey(overlayIndex) == true)
			{
				ScreenResource resource = m_dict[overlayIndex];
				if (resource.Instance != null)
				{
					existsAlready = true;
					resource.Instance.RefreshContent(data);

					if (isImmediate == true)
					{
						resource.Instance.OpenImmediate(false);
					}
					else
					{
						resource.Instance.Open();
					}
				}
				else
				{
					prefabPath = m_dict[overlayIndex].PrefabPath;
				}
			}
			else
			{
				var res = FindScreenResource(m_overlays, overlayIndex);
				if (res != null)
				{
					m_dict.Add(overlayIndex, res);
					prefabPath = res.PrefabPath;
				}
			}

			if (!existsAlready && !string.IsNullOrEmpty(prefabPath) == true)
			{
				// Queued with isForward false, so PrefabLoaded records no Source for overlays
				// opened this way.
				var request = new ScreenResourceRequest(prefabPath, overlayIndex, true, data, false, isImmediate);
				AddToLoadingQueue(request);
			}
		}
	}

	private void OnCloseOverlay(Enum enumType, object parameter)
	{
		OverlayNames overlayName = (OverlayNames)parameter;
		int overlayIndex = EnumToResourceIndex(overlayName);

		if (m_dict.ContainsKey(overlayIndex) == true)
		{
			ZalnoviaScreenBase screen = m_dict[overlayIndex].Instance;
			if (screen != null && screen.IsOpen)
			{
				screen.Close();
			}
		}
	}

	private void OnCloseUnusedOverlays(Enum enumType, object parameter)
	{
		// The parameter lists overlays to keep: each overlay whose index appears in it is marked,
		// and every other loaded, open overlay is closed. Overlays still loading are not affected.
		OverlayNamesClass[] overlayClasses = (OverlayNamesClass[])parameter;
		// Parallel to m_overlays: entry k is true when m_overlays[k] is in the keep list.
		bool[] shouldAlsoCloseOverlay = new bool[m_overlays.Length];

		for (int i = 0; i < overlayClasses.Length; i++)
		{
			OverlayNames name = overlayClasses[i].Value;
			int resIndex = EnumToResourceIndex(name);

			for (int k = 0; k < m_overlays.Length; k++)
			{
				if (m_overlays[k].ResourceIndex == resIndex)
				{
					shouldAlsoCloseOverlay[k] = true; //mark it
				}
			}
		}

		for (int i = 0; i < m_overlays.Length; i++)
		{
			if (!shouldAlsoCloseOverlay[i])
			{
				if (m_overlays[i].Instance != null)
				{
					if (m_overlays[i].Instance.IsOpen)
					{
						m_overlays[i].Instance.Close();
					}
				}
			}
		}
	}

	// The UI tags are the names of the elements in the screens this manager holds: each match answers the searcher, which keeps the best
	private void OnFindUITag(Enum enumType, object parameter)
	{
		// The parameter is [tag, searcher]. Only instances already loaded into m_dict are
		// searched, inactive children included, whether their screen is open or closed.
		object[] request = (object[])parameter;
		string tag = (string)request[0];
		ITagSearcher searcher = (ITagSearcher)request[1];
		foreach (ScreenResource resource in m_dict.Values)
		{
			if (resource.Instance != null)
			{
				foreach (RectTransform element in resource.Instance.GetComponentsInChildren<RectTransform>(true))
				{
					if (element.name == tag)
					{
						searcher.OnFoundTarget(element, tag);
					}
				}
			}
		}
	}

	private void OnPrewarm(Enum enumType, object parameter)
	{
		// Loads a screen, popup or overlay ahead of use; the enum's type picks which array is
		// searched, and nothing is queued when the resource already has an instance.
		Type types = parameter.GetType();
		if (types.IsEnum == true)
		{
			if (types == typeof(ScreenNames))
			{
				ScreenNames target = (ScreenNames)parameter;
				int resIndex = EnumToResourceIndex(target);
				ScreenResource resource = FindScreenResource(m_screens, resIndex);
				if (resource != null && resource.Instance == null)
				{
					if (m_dict.ContainsKey(resIndex) == false)
					{
						m_dict.Add(resIndex, resource);
					}

					// Unlike the open handlers, this request passes only path and index, with no
					// open flag or payload; PrefabLoaded hides an instance whose request does not
					// open on load.
					var req = new ScreenResourceRequest(resource.PrefabPath, resIndex);
					AddToLoadingQueue(req);
				}
			}
			else if (types == typeof(PopupNames))
			{
				PopupNames target = (PopupNames)parameter;
				int resIndex = EnumToResourceIndex(target);
				ScreenResource resource = FindScreenResource(m_popups, resIndex);
				if (resource != null && resource.Instance == null)
				{
					if (m_dict.ContainsKey(resIndex) == false)
					{
						m_dict.Add(resIndex, resource);
					}

					var req = new ScreenResourceRequest(resource.PrefabPath, resIndex);
					AddToLoadingQueue(req);
				}
			}
			else if (types == typeof(OverlayNames))
			{
				OverlayNames target = (OverlayNames)parameter;
				int resIndex = EnumToResourceIndex(target);
				ScreenResource resource = FindScreenResource(m_overlays, resIndex);
				if (resource != null && resource.Instance == null)
				{
					if (m_dict.ContainsKey(resIndex) == false)
					{
						m_dict.Add(resIndex, resource);
					}

					var req = new ScreenResourceRequest(resource.PrefabPath, resIndex);
					AddToLoadingQueue(req);
				}
			}
			else
			{
				Debug.LogError("Prewarm enum type " + types.ToString() + " not recognised!");
			}
		}
		else
		{
			Debug.LogError("Prewarm requires an enum as a parameter!");
		}
	}

	private static void CheckEnums()
	{
		// Lazily caches the value counts of the three name enums; the index conversions that need
		// the sizes call it first.
		if(m_enumsSetup == false)
		{
			m_enumsSetup = true;
			m_screenEnumSize = Enum.GetValues(typeof(ScreenNames)).Length;
			m_popupEnumSize = Enum.GetValues(typeof(PopupNames)).Length;
			m_overlayEnumSize = Enum.GetValues(typeof(OverlayNames)).Length;
		}
	}

	private void Initialize()
	{
		if (Application.isEditor)
		{
			m_useExtraChecks = true;
		}
		else
		{
			m_useExtraChecks = false;
		}

		// Overlays are queued first, then screens, then popups, so prewarmed overlays start
		// loading first.
		Init<OverlayNames>(m_overlays);
		Init<ScreenNames>(m_screens);
		Init<PopupNames>(m_popups);
	}

	private void Init<T>(ScreenResource[] resourceArr) where T : struct, IConvertible
	{
		// T is only checked to be an enum; the ID below is parsed against every name enum
		// regardless of T.
		if (typeof(T).IsEnum == false)
		{
			Debug.LogError("Template must be an enum!");
			return;
		}

		for (int i = 0; i < resourceArr.Length; i++)
		{
			// Each entry marked Prewarm is queued. The ID is tried against ScreenNames, then
			// PopupNames, then OverlayNames, and the first enum defining that exact name chooses
			// the index, whichever array is being read.
			if (resourceArr[i].Prewarm == true)
			{
				ScreenNames screenName = ScreenNames.None;
				PopupNames popupName = PopupNames.None;
				OverlayNames overlayName = OverlayNames.None;
				int resIndex = -1;

				if (TryParse(resourceArr[i].ID, ref screenName))
				{
					resIndex = EnumToResourceIndex(screenName);
				}
				else if (TryParse(resourceArr[i].ID, ref popupName))
				{
					resIndex = EnumToResourceIndex(popupName);
				}
				else if (TryParse(resourceArr[i].ID, ref overlayName))
				{
					resIndex = EnumToResourceIndex(overlayName);
				}
				else
				{
					// An ID no enum defines logs and returns, so later entries in this array are
					// not prewarmed.
					Debug.LogError("Unable to prewarm screen: " + resourceArr[i].ID + " because the enum is undefined!");
					return;
				}

				var req = new ScreenResourceRequest(resourceArr[i].PrefabPath, resIndex);

				// Only valid, new indices are registered; an index already present keeps its
				// existing ScreenResource.
				if (resIndex >= 0 && m_dict.ContainsKey(resIndex) == false)
				{
					m_dict.Add(resIndex, resourceArr[i]);
				}

				AddToLoadingQueue(req);
			}
		}
	}

	private ScreenResource FindScreenResource(ScreenResource[] resourceArr, int resourceIndex)
	{
		string name = null;
		if (m_useExtraChecks == true)
		{
			name = ResourceIndexToEnum(resourceIndex).ToString();
		}

		for (int i = 0; i < resourceArr.Length; i++)
		{
			if (resourceArr[i].ResourceIndex == resourceIndex)
			{
				bool isTheRightInstance = true;

				if (m_useExtraChecks == true)
				{
					string nameCheck = resourceArr[i].ID.Replace(" ", String.Empty).ToLower();
					if (nameCheck != name.ToLower())
					{
						isTheRightInstance = false;
					}
				}
				if (isTheRightInstance)
				{
					return resourceArr[i];
				}
			}
		}

		// Outside the editor the name is computed only for the error message.
		if (!m_useExtraChecks)
			name = ResourceIndexToEnum(resourceIndex).ToString();

		Debug.LogError("ZalnoviaScreenManager: <b>" + name + "</b> not found! Try to validate and rebuild enums" +
						"\nThe expected resource index is <b>" + resourceIndex + "</b>");
		return null;
	}

	private ResourceRequest LoadNextAsync()
	{
		// Starts at most one load per call, and only while fewer than m_maxActiveLoads requests
		// are still waiting on their asset; the head of the waiting queue moves to m_loadingQueue
		// with its ResourceRequest attached. A null result means nothing was started.
		ResourceRequest loadAsyncResult = null;

		// Requests whose Asset has arrived stay in m_loadingQueue until the next
		// ProcessLoadingQueues, so they are left out of the count against the cap.
		var reallyLoadingScreens = m_loadingQueue.Where(r => r.Asset == null);

		var currentlyLoading = reallyLoadingScreens.Count();
		if ((currentlyLoading < m_maxActiveLoads) && (m_awaitingLoadQueue.Count > 0))
		{
			ScreenResourceRequest request = m_awaitingLoadQueue[0];
			loadAsyncResult = Resources.LoadAsync<UnityEngine.Object>(m_awaitingLoadQueue[0].m_path);

			request.SetAsyncType(loadAsyncResult);

			m_loadingQueue.Add(request);
			m_awaitingLoadQueue.RemoveAt(0);
		}

		return loadAsyncResult;
	}

	private void AddToLoadingQueue(ScreenResourceRequest request)
	{
		// Keeps one request per index. Once a load has been requested, a later request that does
		// not open on load is dropped, and an opening request that finds the index mid-load starts
		// a fresh LoadAsync and replaces that entry so its open flag and payload reach
		// PrefabLoaded. Everything else joins, or merges into, the waiting queue.
		if (m_dict.ContainsKey(request.m_resourceIndex) == true)
		{
			if (m_dict[request.m_resourceIndex].LoadRequested == true)
			{
				if (!request.m_openOnLoad)
					return;

				int loadingIndex = m_loadingQueue.FindIndex(r => r.m_resourceIndex == request.m_resourceIndex);
				if (loadingIndex >= 0)
				{
					request.SetAsyncType(Resources.LoadAsync<UnityEngine.Object>(request.m_path));
					m_loadingQueue[loadingIndex] = request;
					GestureController.WaitingForScreens = true;
					return;
				}
			}
			else
				m_dict[request.m_resourceIndex].LoadRequested = true;
		}

		bool alreadyExists = false;
		int index = -1;
		for (int i = 0; i < m_awaitingLoadQueue.Count; i++)
		{
			if (request.m_resourceIndex == m_awaitingLoadQueue[i].m_resourceIndex)
			{
				index = i;
				alreadyExists = true;
				break;
			}
		}

		if (!alreadyExists)
		{
			m_awaitingLoadQueue.Add(request);
		}
		else
		{
			// A waiting request is replaced when the new one opens where the old did not, or
			// carries a payload; e.g. a prewarm still waiting, then an OpenPopup with data, leaves
			// only the opening request.
			if ((!m_awaitingLoadQueue[index].m_openOnLoad && request.m_openOnLoad) || (request.m_payload != null))
			{
				m_awaitingLoadQueue[index] = request;
			}
		}

		// Tells GestureController a screen is on its way whenever an opening request is queued;
		// ProcessLoadingQueues clears the flag once both queues are empty.
		if (m_awaitingLoadQueue.Count > 0 && request.m_openOnLoad == true)
		{
			GestureController.WaitingForScreens = true;
		}
	}

	private void ProcessLoadingQueues()
	{
		// Each request whose asset has arrived is removed and instantiated, with i stepped back so
		// the entry that slides into its slot is not skipped; afterwards at most one further load
		// is started.
		for (int i = 0; i < m_loadingQueue.Count; ++i)
		{
			var request = m_loadingQueue[i];
			if (request.Asset != null)
			{
				m_loadingQueue.RemoveAt(i);
				PrefabLoaded(request.Asset, request);

				--i;
			}
		}
		
		if (m_awaitingLoadQueue.Count > 0)
			LoadNextAsync();
		if (AllAssetsLoaded)
			GestureController.WaitingForScreens = false;
	}

	private void PrefabLoaded(UnityEngine.Object prefab, ScreenResourceRequest request)
	{
		// Instantiates under this object. A prefab with no ZalnoviaScreenBase on its root stays
		// instantiated but is never registered, refreshed or opened.
		GameObject screenObj = (GameObject)Instantiate(prefab, this.transform);
		ZalnoviaScreenBase screen = screenObj.GetComponent<ZalnoviaScreenBase>();

		if (screen != null)
		{
			if (screen.gameObject.activeSelf == false)
			{
				Debug.LogWarning("Screen prefab disabled! " + screen.gameObject.name + "\n<b>Activating this gameobject is very slow!</b> Always leave screen prefabs active.");
				screen.gameObject.SetActive(true);
			}

			// Kind and name come from the index range: popups get a PopupName, screens a
			// ScreenName, overlays neither, so ScreenName None also marks any non-screen.
			screen.IsPopup = IsPopup(request.m_resourceIndex);
			screen.IsOverlay = IsOverlay(request.m_resourceIndex);
			screen.PopupName = screen.IsPopup && !screen.IsOverlay ? (PopupNames)ResourceIndexToEnum(request.m_resourceIndex) : PopupNames.None;
			screen.ScreenName = (!screen.IsPopup) && !screen.IsOverlay ? (ScreenNames)ResourceIndexToEnum(request.m_resourceIndex) : ScreenNames.None;
			// Non-popup forward loads record the current screen as their way back, as OnGoToScreen
			// does for loaded screens.
			if (m_currentScreen != null && screen.IsPopup == false && request.m_isForward)
			{
				screen.Source = m_currentScreen.ScreenName;
				screen.SourceObj = m_currentScreen.ScreenName == ScreenNames.None ? m_currentScreen : null;
			}

			// Relies on the index having been registered in m_dict before it was queued, as the
			// queuing paths do for valid indices.
			m_dict[request.m_resourceIndex].Instance = screen;

			screen.RefreshContent(request.m_payload);

			if (request.m_openOnLoad)
			{
				// Popups store their prefab's lowest order as DefaultSorting, the floor
				// RaycastPopupSortingOrder keeps to on this and every later open; screens are
				// separated from the current screen instead, and overlays keep their prefab order.
				if (screen.IsPopup)
				{
					screen.DefaultSorting = screen.GetLowestSortingOrder();
					RaycastPopupSortingOrder(screen);
				}
				else if (!screen.IsOverlay)
				{
					CheckForScreenCollision(screen);
				}

				if (request.m_isImmediate)
				{
					screen.OpenImmediate(false);
				}
				else
				{
					screen.Open();
				}
			}
			else
			{
				// Prewarmed instances are hidden at once so they wait, closed, until requested.
				screen.CloseImmediate(false);
			}

			OnScreenCreated(screen);
		}
	}

	private void RaycastPopupSortingOrder(ZalnoviaScreenBase popup)
	{
		// Places the popup one above the highest order of the first non-overlay screen or popup
		// hit under the screen centre, but never below k_minPopupSorting or its DefaultSorting.
		// E.g. a hit whose highest order is 40 gives 41, raised to 100; a hit at 150 gives 151; a
		// DefaultSorting of 200 wins over both.
		if (popup != null)
		{
			int sortingOrder = k_minPopupSorting;

			EventSystem eventSystem = EventSystem.current;
			if (eventSystem != null)
			{
				List<RaycastResult> raycastResults = new List<RaycastResult>();
				PointerEventData ped = new PointerEventData(eventSystem);
				ped.position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
				eventSystem.RaycastAll(ped, raycastResults);

				int numHits = raycastResults.Count;
				for (int i = 0; i < numHits; i++)
				{
					ZalnoviaScreenBase screen = raycastResults[i].gameObject.GetComponentInParent<ZalnoviaScreenBase>();
					if (screen != null && screen.IsOverlay == false && screen != popup)
					{
						sortingOrder = screen.GetHighestSortingOrder() + 1;
						break;
					}
				}
			}

			if (sortingOrder < k_minPopupSorting)
			{
				sortingOrder = k_minPopupSorting;
			}

			if (sortingOrder < popup.DefaultSorting)
			{
				sortingOrder = popup.DefaultSorting;
			}

			popup.SetSortingOver(sortingOrder);
		}
	}

	private void CheckForScreenCollision(ZalnoviaScreenBase screen)
	{
		// Separates a screen whose sort range touches the current screen's by moving one above the
		// other's highest order. The test catches a new minimum equal to or inside the current
		// range, or a new maximum inside it; e.g. current 0..2 and new 1..3 collide, new 5..6 does
		// not.
		if (screen != null && m_currentScreen != null && m_currentScreen != screen)
		{
			int currentSortingMin = m_currentScreen.GetLowestSortingOrder();
			int currentSortingMax = m_currentScreen.GetHighestSortingOrder();
			int screenMin = screen.GetLowestSortingOrder();
			int screenMax = screen.GetHighestSortingOrder();

			if (screenMin == currentSortingMin || //Equal to min sorting order
				(screenMin > currentSortingMin && screenMin <= currentSortingMax) || //Between min and max sorting orders
				(screenMax >= currentSortingMin && screenMax <= currentSortingMax))//Between min and max sorting orders
			{
				// Normally the side shifted alternates with each collision. When the current
				// screen has collided before, the new screen is always the one moved, and the
				// switch is flipped here and again below, so it ends unchanged. E.g. starting true
				// with a fresh current screen: the new screen moves up and the switch becomes
				// false, so the next collision with a fresh current screen moves that current
				// screen instead.
				if (m_collisionSwitch || m_currentScreen.HasCollided == true)//Switch which one of the collided objects we shift
				{
					screen.SetSortingOver(m_currentScreen.GetHighestSortingOrder() + 1);

					if (m_currentScreen.HasCollided)
					{
						m_collisionSwitch = !m_collisionSwitch;
					}

					LogScreenCollision(m_currentScreen.name, screen.name);
				}
				else
				{
					m_currentScreen.SetSortingOver(screen.GetHighestSortingOrder() + 1);

					LogScreenCollision(screen.name, m_currentScreen.name);
				}

				screen.HasCollided = true;
				m_currentScreen.HasCollided = true;
				m_collisionSwitch = !m_collisionSwitch;
			}
		}
	}

	private void LogScreenCollision(string screen1, string screen2)
	{
		// Editor-only warning with Unity's "(Clone)" suffix stripped from both names; the second
		// name is always the screen that was moved forward.
		if (Application.isEditor)
		{
			screen1 = screen1.Replace("(Clone)", string.Empty);
			screen2 = screen2.Replace("(Clone)", string.Empty);
			Debug.LogWarning("Screen collision detected between: <b>" + screen1 + "</b> and <b>" + screen2 + "</b>\n"
							 + "To avoid collision set the <b>Canvas Sort Order</b> in the prefab.\n"
							 + "Screens that can transition to one another should have\ndifferent sorting orders. Shifting " + screen2 + " forward.\n");
		}
	}

	private void ToggleGameRendering(ZalnoviaScreenBase screen)
	{
		// Applies the screen's DisableGameRendering and DisableCameraTouch flags to the race
		// camera, but only while a RaceManager with a camera controller exists.
		if (RaceManager.HasInstance && RaceManager.CameraController)
		{
			RaceManager.CameraController.CameraEnabled = !screen.DisableGameRendering;
			RaceManager.CameraController.TouchDisabled = screen.DisableCameraTouch;
		}
	}

	public static bool TryParse<T>(string id, ref T result) where T : struct, IConvertible
	{
		// Enum.IsDefined with a string matches exact, case-sensitive names only, so numeric
		// strings or other casing return false and leave result unchanged.
		if (Enum.IsDefined(typeof(T), id))
		{
			result = (T)Enum.Parse(typeof(T), id);
			return true;
		}
		return false;
	}

	public static int EnumToResourceIndex(ScreenNames enumName)
	{
		// Indices pack the three enums end to end, each without its None; the mapping is
		// one-to-one only when each enum's values run 0 for None, then 1, 2, 3 without gaps. Here
		// screen value 1 maps to 0.
		if (enumName == ScreenNames.None)
		{
			return -1;
		}

		return (int)enumName - 1;
	}

	public static int EnumToResourceIndex(PopupNames enumName)
	{
		// Popups follow the screens: with a 4-value ScreenNames (None plus three), popup value 1
		// maps to 1 + 4 - 2 = 3, right after screen indices 0..2.
		CheckEnums();

		if (enumName == PopupNames.None)
		{
			return -1;
		}

		return (int)enumName + m_screenEnumSize - 2;
	}

	public static int EnumToResourceIndex(OverlayNames enumName)
	{
		if (enumName == OverlayNames.None)
		{
			return -1;
		}

		// Overlays follow the popups: with 4 screen and 3 popup values, overlay value 1 maps to 1
		// + 4 + 3 - 3 = 5, right after popup indices 3..4.
		CheckEnums();

		return (int)enumName + m_screenEnumSize + m_popupEnumSize - 3;
	}

	public static Enum ResourceIndexToEnum(int resourceIndex)
	{
		// Inverts EnumToResourceIndex by range: with sizes 4, 3 and 2, indices 0..2 are screens
		// (index + 1), 3..4 popups (index - 2), 5 an overlay (index - 4). A negative or too-large
		// index gives ScreenNames.None.
		CheckEnums();

		if (resourceIndex < 0)
		{
			return ScreenNames.None;
		}
		else if (resourceIndex < (m_screenEnumSize - 1))
		{
			return (ScreenNames)(resourceIndex + 1);
		}
		else if (resourceIndex < (m_screenEnumSize + m_popupEnumSize - 2))
		{
			return (PopupNames)(resourceIndex - m_screenEnumSize + 2);
		}
		else if (resourceIndex < (m_screenEnumSize + m_popupEnumSize + m_overlayEnumSize - 3))
		{
			return (OverlayNames)(resourceIndex - m_screenEnumSize - m_popupEnumSize + 3);
		}

		return ScreenNames.None;
	}

	public static bool IsScreen(int resourceIndex)
	{
		// Uses the same ranges as ResourceIndexToEnum; PrefabLoaded relies on IsPopup and
		// IsOverlay to classify each new instance.
		CheckEnums();

		return (resourceIndex >= 0) && (resourceIndex < m_screenEnumSize - 1);
	}

	public static bool IsPopup(int resourceIndex)
	{
		CheckEnums();

		return (resourceIndex >= (m_screenEnumSize - 1) && resourceIndex < (m_screenEnumSize + m_popupEnumSize - 2));
    }

	public static bool IsOverlay(int resourceIndex)
	{
		CheckEnums();

		return (resourceIndex >= (m_screenEnumSize + m_popupEnumSize - 2) && resourceIndex < (m_screenEnumSize + m_popupEnumSize + m_overlayEnumSize - 3));
	}

	// Event
	public static void GoToScreen(ScreenNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, target);
	}

	// Event
	public static void GoToScreen(ScreenNames target, ZalnoviaScreenData data)
	{
		// Packs the [target, data] array form that OnGoToScreen unpacks; the data reaches the
		// screen through RefreshContent.
		object[] param = { target, data };

		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, param);
	}

	// Event
	public static void OpenPopup(PopupNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, target);
	}

	// Event
	public static void OpenPopup(PopupNames target, ZalnoviaPopupData data)
	{
		// Packs the [target, data] array form that OnOpenPopup unpacks.
		object[] param = { target, data };

		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, param);
	}

	// Event
	public static void OpenOverlay(OverlayNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, target);
	}

	public bool IsPopupOpen(PopupNames popupName)
	{
		// An index never requested reads as closed; one whose load has been requested but is not
		// yet instantiated reads as open, so a popup on its way counts.
		int popupIndex = EnumToResourceIndex(popupName);
		if (m_dict.ContainsKey(popupIndex) == false)
		{
			return false;
		}
		return (m_dict[popupIndex].Instance == null && m_dict[popupIndex].LoadRequested == true) || 
		(m_dict[popupIndex].Instance.IsOpen);
	}

	public bool IsOverlayOpen(OverlayNames overlayName)
	{
		// Same rule as IsPopupOpen: a requested overlay still loading counts as open.
		int overlayIndex = EnumToResourceIndex(overlayName);
		if (m_dict.ContainsKey(overlayIndex) == false)
		{
			return false;
		}
		return (m_dict[overlayIndex].Instance == null && m_dict[overlayIndex].LoadRequested == true) || 
		(m_dict[overlayIndex].Instance.IsOpen);
	}

	public bool IsAnyPopupOpen()
	{
		// Scans the inspector popup list with the IsPopupOpen rule, so a popup still loading
		// counts as open.
		for(int i = 0 ; i < m_popups.Length; i++)
		{
			if((m_popups[i].Instance == null && m_popups[i].LoadRequested == true) ||
				(m_popups[i].Instance != null && m_popups[i].Instance.IsOpen == true))
			{
				return true;
			}
		}
		return false;
	}

	public void CloseAllPopups()
	{
		// Checks every PopupNames value, None included; None maps to -1, which is never a key, so
		// it is skipped. Closing goes through the ClosePopup event, which acts only on loaded
		// instances.
		foreach (PopupNames value in Enum.GetValues(typeof(PopupNames)))
		{
			if (IsPopupOpen(value))
			{
				ClosePopup(value);
			}
		}
	}

	// Event
	public static void ClosePopup(PopupNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ClosePopup, target);
	}

	// Event
	public static void CloseOverlay(OverlayNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, target);
	}


	#region methods

	protected virtual void DisplaySettings()
	{
		// Called once from Start, before the preload coroutine begins; subclasses may override it
		// with other timing and frame-rate settings.
		Time.maximumDeltaTime = 0.0667f;	// Sets the MAXIMUM time the game will "wait" for the graphics rendering pipeline to catch up (or "help" catch up) before it attempts to draw the next frame. This "wait" has the potential to slow down the game's running speed, so sometimes its nice to have a max amount of "help" you will allow the graphics pipeline to catch up.
		QualitySettings.vSyncCount = 1;		// Is not set to '0', then more than 1 Vsync must pass before the next frame is drawn.  (Vsync = vertical refresh rate of your monitor, so it must be '1' if you are using Vsync and animations will look janky.)
		Application.targetFrameRate = 30;
	}

	protected virtual void OnScreenCreated(ZalnoviaScreenBase screen)
	{
		// Called by PrefabLoaded after each instance is set up and opened or hidden; the default
		// announces it with a ScreenCreated event.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ScreenCreated, screen);
	}

	#endregion
	#endregion //Methods
}
