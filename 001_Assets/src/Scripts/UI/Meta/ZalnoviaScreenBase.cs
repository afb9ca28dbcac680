using System.Collections.Generic;
using UnityEngine;

/// <summary>	
/// Base behaviour for all meta-UI screens	
/// </summary>	
[RequireComponent(typeof(ZalnoviaAnimatedUI))]
[RequireComponent(typeof(ScreenEventCollector))]
[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(AudioEventRouter))]
public class ZalnoviaScreenBase : MonoBehaviour, IScreenEventListener, IRapidActionListener, IScreenTransitionListener, ICloneAndDeprecate
{
    #region Constants	
    /// <summary>
    /// These must match the trigger names in the Animator controller used by ZalnoviaAnimatedUI.
    /// </summary>
    protected const string k_transitionIn = "TransitionIn";
    protected const string k_transitionOut = "TransitionOut";
    #endregion

    #region Variables and Properties	
    [SerializeField]
    private Canvas[] m_canvases;
    [HideInInspector]
    [SerializeField]
    private ScreenAnimationNamesClass m_animationType = new ScreenAnimationNamesClass(ScreenAnimationNames.Default);
    [HideInInspector]
    [SerializeField]
    private RuntimeAnimatorController m_customController;

    [HideInInspector]
    [SerializeField]
    private bool m_flickerCanvases;

    [HideInInspector]
    [SerializeField]
    private BackActionTypeClass m_backActionType = new BackActionTypeClass(BackActionType.Default);
    [HideInInspector]
    [SerializeField]
    private ScreenNamesClass m_backButtonScreen = new ScreenNamesClass();
    [HideInInspector]
    [SerializeField]
    private PopupNamesClass m_backButtonPopup = new PopupNamesClass();
    [HideInInspector]
    [SerializeField]
    private ScreenNamesClass m_backButtonFallback = new ScreenNamesClass();

    [SerializeField]
    private bool m_setOverlays;
    [SerializeField]
    private OverlayNamesClass[] m_overlays = new OverlayNamesClass[2];
    [SerializeField]
    private OptionalOverlayNamesClass[] m_optionalOverlays = new OptionalOverlayNamesClass[2];

    [SerializeField]
    private List<ScreenTransitionListener> m_listeners = new List<ScreenTransitionListener>();
    [HideInInspector]
    [SerializeField]
    private bool m_disableGameRendering;
    [HideInInspector]
    [SerializeField]
    private bool m_disableCameraTouch;

    private ZalnoviaAnimatedUI m_animManager;
    private bool m_isPopup;
    private bool m_isOverlay;
    private bool m_hasCalledOpen = false;
    private PopupNames m_popupName;
    private ScreenNames m_screenName;
    private ScreenNames m_source;
    private ZalnoviaScreenBase m_sourceObj;
    /// <summary>
    /// Screens count as open until closed, which is what lets Start open them by itself.
    /// </summary>
    private bool m_isOpen = true;
    private CanvasGroup m_canvasGroup;
    private bool m_hasCollided;
    private bool m_ignoreRaycastBack = false;
    private bool m_hasListeners = false;
    private int m_defaultSorting;
    private ZalnoviaRectMask2D[] m_rectMasks;

    [HideInInspector]
    [SerializeField]
    private bool m_justAdded = true;              //  used by editor script to add the correct event collider

    protected List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

    /// <summary>
    /// Whether this screen is a popup
    /// </summary>
    public bool IsPopup
    {
        get { return m_isPopup; }
        set { m_isPopup = value; }
    }

    /// <summary>	
    /// Whether this screen is an overlay	
    /// </summary>	
    public bool IsOverlay
    {
        get { return m_isOverlay; }
        set { m_isOverlay = value; }
    }

    /// <summary>
    /// Whether the screen is in an open state
    /// </summary>
    public bool IsOpen
    {
        get { return m_isOpen; }
    }

    /// <summary>
    /// True if this screen should set overlays when it open
    /// </summary>
    public bool DoesSetOverlays
    { get { return m_setOverlays; } set { m_setOverlays = value; } }

    /// <summary>	
    /// Animation type identifier	
    /// </summary>	
    public ScreenAnimationNames AnimationType
    {
        get { return m_animationType.Value; }
        set { m_animationType.Value = value; }
    }

    /// <summary>
    /// If the screen is a popup, this should reflect which popup it is.
    /// </summary>
    public PopupNames PopupName
    { get { return m_popupName; } set { m_popupName = value; } }

    /// <summary>	
    /// The screen that this screen represents	
    /// </summary>	
    public ScreenNames ScreenName
    { get { return m_screenName; } set { m_screenName = value; } }

    /// <summary>	
    /// Which screen opened this screen	
    /// </summary>	
    public ScreenNames Source
    {
        get
        {
            // With neither a source name nor a source object, this reports the serialized
            // back-button fallback instead of None. OnBackButton's PreviousScreen check reads this
            // property, so the fallback alone is enough to allow going back.
            return (m_source == ScreenNames.None && m_sourceObj == null) ? m_backButtonFallback.Value : m_source;
        }
        set { m_source = value; }
    }

    /// <summary>	
    /// The source ZalnoviaScreens object	
    /// </summary>	
    public ZalnoviaScreenBase SourceObj
    { get { return m_sourceObj; } set { m_sourceObj = value; } }

    /// <summary>	
    /// The main canvas or canvases to show, hide or enable, animate, etc	
    /// </summary>	
    public Canvas[] Canvases
    { get { return m_canvases; } }

    public bool HasCollided
    { get { return m_hasCollided; } set { m_hasCollided = value; } }

    /// <summary>
    /// The identifier of what to refresh the overlays to when this screen opens
    /// </summary>
    public OverlayNamesClass[] Overlays
    { get { return m_overlays; } set { m_overlays = value; } }

    public OptionalOverlayNamesClass[] OptionalOverlays
    { get { return m_optionalOverlays; } set { m_optionalOverlays = value; } }

    /// <summary>
    /// If true, will create new canvases from each canvas supplied when transitioned in.
    /// This can fix issues with layout transitions and masking.
    /// </summary>
    public bool FlickerCanvases { get { return m_flickerCanvases; } set { m_flickerCanvases = value; } }
    /// <summary>
    /// The sorting order of the canvases when this screen opens. Useful for screens that don't use a consitent
    /// canvas such as overlays.  Only used if the coupled canvases only allow for sorting values that specific
    /// screen parts.
    /// </summary>
    public int DefaultSorting
    { get { return m_defaultSorting; } set { m_defaultSorting = value; } }

    /// <summary>
    /// The action that performed when the OnBackButton function is called.
    /// </summary>
    public BackActionType BackAction
    { get { return m_backActionType.Value; } set { m_backActionType.Value = value; } }

    /// <summary>
    /// The screen to go to when back is pressed
    /// </summary>
    public ScreenNames BackButtonScreen
    { get { return m_backButtonScreen.Value; } set { m_backButtonScreen.Value = value; } }

    /// <summary>
    /// The popup to open when back is pressed
    /// </summary>
    public PopupNames BackButtonPopup
    { get { return m_backButtonPopup.Value; } set { m_backButtonPopup.Value = value; } }

    /// <summary>
    /// Whether this screen implies that some part of the world needs to be hidden when open.
    /// Used for application performance when particular UI will completely cover the world.
    /// Example: Lootboxes covering the universe during the intro.
    /// </summary>
    public bool DisableGameRendering
    { get { return m_disableGameRendering; } }

    public bool DisableCameraTouch
    { get { return m_disableCameraTouch; } }

    /// <summary>
    /// If true, causes UpdateScreen to not trigger a OnBackButton if a raycast hit. 
    /// This is used in conjuction with the navigator RaycastSend event. If ZalnoviaBackbutton
    /// screen receives this event and raycast, then it can process OnBackButton events or ignore
    /// based on the situation. 
    /// </summary>
    public bool IgnoreRaycastBack { 
        // Overlays always report true, whatever was assigned.
        get { return m_ignoreRaycastBack || m_isOverlay; } 
        set { m_ignoreRaycastBack = value; } 
    }

    /// <summary>
    /// Whether the ZalnoviaScreen prefab/gameobject/instance was just added to a screen. 
    /// This is an editor path hack.  If the screen was just added, then we should add 
    /// it to the screen manager.
    /// </summary>
    public bool WasJustAdded { 
        get{return m_justAdded;}
        set { m_justAdded = value; }
    }
    #endregion

    #region Overridable Methods	
    protected virtual void Awake()
    {
        // This flag gates every listener loop in the transition callbacks. It is recomputed here
        // and in RefreshContent, Register and Deregister, so edits to m_listeners made elsewhere
        // are only seen after one of those runs.
        m_hasListeners = m_listeners.Count > 0;
        m_animManager = GetComponent<ZalnoviaAnimatedUI>();
        m_canvasGroup = GetComponent<CanvasGroup>();
        if (m_animManager != null)
        {
            // Only Custom and Default touch the controller. Other animation types keep whatever
            // the Animator already has.
            switch (m_animationType.Value)
            {
                case ScreenAnimationNames.Custom:
                    GetComponent<Animator>().runtimeAnimatorController = m_customController;
                    break;
                case ScreenAnimationNames.Default:
                    GetComponent<Animator>().runtimeAnimatorController = null;
                    break;
            }
            // Both the animated UI and its Animator start disabled here.
            m_animManager.enabled = false;
            m_animManager.GetComponent<Animator>().enabled = false;
        }
        // An empty list is filled from all child canvases, inactive ones included.
        if (m_canvases == null || m_canvases.Length == 0)
        {
            FindCanvases();    
        }

        // Find rectmask components
        m_rectMasks = GetComponentsInChildren<ZalnoviaRectMask2D>();

        // When a UI camera exists, every canvas is forced into camera space on that camera.
        if (UICameraController.HasInstance)
        {
            foreach (Canvas canvas in m_canvases)
            {
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = UICameraController.Camera;
            }
        }
    }

    protected virtual void Start()
    {
        // A screen still open at Start opens itself, unless Open or OpenImmediate already ran.
        // Content is refreshed first so listeners have data before the transition callbacks fire.
        if (m_isOpen && !m_hasCalledOpen)
        {
            RefreshContent(null);
            OpenImmediate(true);
        }
    }

    protected virtual void OnDestroy()
    {
        ClearEventSubscriptions();
    }

    public void FindCanvases()
    {
        m_canvases = GetComponentsInChildren<Canvas>(true);
    }

    /// <summary>	
    /// Instantly opens the screen	
    /// </summary>	
    public virtual void OpenImmediate(bool transitionCallbacks = false)
    {
        // Start calls this with callbacks on while m_isOpen is still at its default of true, so
        // alpha, raycast blocking and canvases are left as they are. Only a closed screen, or a
        // call without callbacks, forces the visible state on.
        if (!m_isOpen || !transitionCallbacks)
        {
            m_isOpen = true;
            m_canvasGroup.alpha = 1.0f;
            m_canvasGroup.blocksRaycasts = true;
            EnableCanvas(true);
        }

        // Popups and overlays never announce ScreenOpened and only count as opened when callbacks
        // are requested.
        if (!m_isPopup && !m_isOverlay)
        {
            m_hasCalledOpen = true;
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ScreenOpened, this);
        }

        RefreshOverlays(true);

        // Both callbacks fire back to back, with no animation in between.
        if (transitionCallbacks)
        {
            m_hasCalledOpen = true;
            OnWillTransitionIn();
            OnHasTransitionedIn();
        }
    }

    /// <summary>
    /// Instantly close the screen
    /// </summary>
    public virtual void CloseImmediate(bool transitionCallbacks = false)
    {
        // Canvases go off at once, but Close still fires OnWillTransitionOut and the out trigger
        // when the screen was open. On an already closed screen, only the canvases change.
        EnableCanvas(false);
        Close();
    }

    /// <summary>
    /// Enables or disables all canvases of this screen and the screen behaviour itself.
    /// </summary>
    public void EnableCanvas(bool state)
    {
        for (int i = 0; i < m_canvases.Length; ++i)
        {
            if (m_canvases[i] != null)
            {
                m_canvases[i].enabled = state;
            }
        }
        // The behaviour itself is toggled together with its canvases, so its Update-style
        // callbacks stop while the screen is hidden.
        enabled = state;
    }

    /// <summary>
    /// Sets the lowest sorting order amongst the canvases to <param name="sortingOrder"></param>. 
    /// This is a convenience property for determining where overlays should come
    /// sit in the hierarchy when opening.
    /// </summary>
    public void SetSortingOver(int sortingOrder)
    {
        // All canvases shift by the same amount, so their spacing is kept. Example: orders 3, 5, 8
        // with sortingOrder 10 become 10, 12, 15. An empty array leaves minOrder at MaxValue, and
        // nothing changes.
        int minOrder = int.MaxValue;
        for (int i = 0; i < m_canvases.Length; ++i)
        {
            if (m_canvases[i].sortingOrder < minOrder)
            {
                minOrder = m_canvases[i].sortingOrder;
            }
        }
        if (minOrder < int.MaxValue)
        {
            for (int i = 0; i < m_canvases.Length; ++i)
            {
                m_canvases[i].sortingOrder += -minOrder + sortingOrder;
            }
        }
    }

    public int GetHighestSortingOrder()
    {
        int maxOrder = int.MinValue;
        for (int i = 0; i < m_canvases.Length; ++i)
        {
            if (m_canvases[i].sortingOrder > maxOrder)
            {
                maxOrder = m_canvases[i].sortingOrder;
            }
        }
        // With no canvases, 0 is returned instead of int.MinValue.
        return (maxOrder == int.MinValue) ? 0 : maxOrder;
    }

    public int GetLowestSortingOrder()
    {
        int minOrder = int.MaxValue;
        for (int i = 0; i < m_canvases.Length; ++i)
        {
            if (m_canvases[i].sortingOrder < minOrder)
            {
                minOrder = m_canvases[i].sortingOrder;
            }
        }
        // With no canvases, 0 is returned instead of int.MaxValue.
        return (minOrder == int.MaxValue) ? 0 : minOrder;
    }

    /// <summary>	
    /// Opens the screen over time with animations, if	
    /// </summary>	
    public virtual void Open()
    {
        // The body runs on a screen's first Open even though m_isOpen starts true. After that it
        // runs only when the screen is closed, so repeated Open calls on an open screen skip the
        // transition.
        if (!m_isOpen || !m_hasCalledOpen)
        {
            m_hasCalledOpen = true;
            m_isOpen = true;
            if (m_canvasGroup != null)
            {
                m_canvasGroup.blocksRaycasts = true;
            }


            if (!m_isPopup && !m_isOverlay)
            {
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ScreenOpened, this);
            }

            OnWillTransitionIn();

            if (m_animManager != null)
            {
                m_animManager.ResetTrigger(k_transitionOut);
                // The opposite trigger is reset first so a pending out-transition cannot play
                // after this in-transition. OnHasTransitionedIn arrives through this callback, not
                // directly.
                m_animManager.SetTrigger(k_transitionIn, OnHasTransitionedIn);
            }

            // Canvases are enabled after OnWillTransitionIn has run.
            EnableCanvas(true);
            RefreshOverlays(false);
        }

        // This runs on every Open call, even when the screen was already open. Overlays always get
        // the disable and enable cycle, whatever m_flickerCanvases says.
        if (m_flickerCanvases || m_isOverlay)            {

            EnableCanvas(false);
            EnableCanvas(true);
        }
    }

    /// <summary>	
    /// Closes the screen over time with animations, if	
    /// </summary>	
    public virtual void Close()
    {
        // Closing an already closed screen does nothing. RequireComponent guarantees the canvas
        // group and animated UI used below.
        if (m_isOpen)
        {
            m_isOpen = false;
            OnWillTransitionOut();
            // Input stops at once, while the canvases stay enabled until OnHasTransitionedOut so
            // the out animation can still be seen.
            m_canvasGroup.blocksRaycasts = false;
            m_animManager.ResetTrigger(k_transitionIn);
            m_animManager.SetTrigger(k_transitionOut, OnHasTransitionedOut);
        }
    }

    /// <summary>	
    /// Called when the main back button is hit	
    /// </summary>	
    public virtual void OnBackButton()
    {
        if (m_isOpen)
        {
            BackActionType actionType = m_backActionType.Value;

            // Popup wins over overlay: a screen flagged as both closes like a popup. A plain
            // screen goes to the previous screen.
            if (m_backActionType.Value == BackActionType.Default)
            {
                actionType = m_isPopup ?
                    BackActionType.Close :
                        m_isOverlay ?
                            BackActionType.RaycastSendBack : BackActionType.PreviousScreen;
            }

            switch (actionType)
            {
                case BackActionType.Close:
                    Close();
                    break;
                case BackActionType.GoToScreen:
                    // With None set, the back button does nothing for this action.
                    if (m_backButtonScreen.Value != ScreenNames.None)
                    {
                        object payload = CreateScreenPayload(m_backButtonScreen.Value, null);
                        EventPayloadGoToScreen goEvent = new EventPayloadGoToScreen(m_backButtonScreen.Value, payload, false);
                        // Overlays stay open when they send the player to another screen. Here the
                        // screen closes before GoToScreen is routed, which is the reverse of the
                        // order in GoToScreenWithPayload.
                        if(m_isOverlay == false)
                        {
                            Close(); 
                        }
                        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, goEvent);
                    }
                    break;
                case BackActionType.OpenPopup:
                    if (m_backButtonPopup.Value != PopupNames.None)
                    {
                        object payload = CreatePopupPayload(m_backButtonPopup.Value, null);
                        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, new object[] { m_backButtonPopup.Value, payload });
                    }
                    break;
                case BackActionType.PreviousScreen:
                    // A Source of None with no source object makes the back button do nothing.
                    if (Source != ScreenNames.None || m_sourceObj != null)
                    {
                        Close();
                        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
                    }
                    break;
                case BackActionType.RaycastSendBack:
                    // The flag is set before RaycastAndBack is routed and is not cleared anywhere
                    // in this class.
                    m_ignoreRaycastBack = true;
                    EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RaycastAndBack);
                    break;
            }
        }
    }

    /// <summary>	
    /// Basic confirmation action	
    /// </summary>	
    public virtual void Confirm(GameObject source = null)
    {
        // Only popups close here; full screens ignore Confirm unless a subclass overrides it.
        if (m_isPopup)
        {
            Close();
        }
    }

    /// <summary>	
    /// Basic cancel action	
    /// </summary>	
    public virtual void Cancel(GameObject source = null)
    {
        // Only popups close here; full screens ignore Cancel unless a subclass overrides it.
        if (m_isPopup)
        {
            Close();
        }
    }

    /// <summary>	
    /// Go backwards, to previous values	
    /// </summary>	
    public virtual void Prev(GameObject source = null)
    { }

    /// <summary>	
    /// Go forwards, to next values	
    /// </summary>	
    public virtual void Next(GameObject source = null)
    { }

    /// <summary>	
    /// Called when the UI wants to send to a new screen	
    /// </summary>	
    /// <param name="target">The screen identifier for the target screen</param>	
    public virtual void GoToScreen(ScreenNames target, object payload)
    {
        GoToScreenWithPayload(target, payload);
    }

    public virtual void GoToScreen(ScreenNames target, GameObject source = null)
    {
        //  convenience method that uses the CreatePayload 	
        object payload = CreateScreenPayload(target, source);
        GoToScreenWithPayload(target, payload);
    }

    public virtual void OpenPopup(PopupNames target, object payload)
    {
        OpenPopupWithPayload(target, payload);
    }

    public virtual void OpenPopup(PopupNames target, ZalnoviaPopupData payload)
    {
        ZalnoviaScreenManager.OpenPopup(target, payload);
    }

    /// <summary>	
    /// Convenience method for opening popups off screen	
    /// </summary>	
    public virtual void OpenPopup(PopupNames target, GameObject source = null)
    {
        object payload = CreatePopupPayload(target, source);
        OpenPopupWithPayload(target, payload);
    }

    /// <summary>
    /// Convenience method for opening overlays off screen
    /// </summary>
    /// <param name="target"></param>
    public virtual void OpenOverlay(OverlayNames target, bool immediate = false)
    {
        object payload = CreateOverlayPayload(target, null);
        OpenOverlayWithPayload(target, payload, immediate);
    }

    /// <summary>	
    /// Called when some element within the screen is selected for something	
    /// </summary>	
    public virtual void Select(int index, GameObject source = null)
    {
    }

    /// <summary>	
    /// Called when the selection on a screen	
    /// </summary>	
    public virtual void Deselect(int index, GameObject source = null)
    {
    }

    /// <summary>
    /// For when an input action type wants to 'start'
    /// </summary>
    /// <param name="action"></param>
    /// <param name="custom"></param>
    /// <param name="source"></param>
    /// <returns></returns>
    public virtual bool RapidActionStart(RapidActionType action, string custom, GameObject source)
    {
        return true;
    }

    public virtual void RapidActionEnd(RapidActionType action, string custom, GameObject source)
    { }

    public virtual void RapidAction(RapidActionType action, string custom, GameObject source)
    {
    }

    public virtual void RapidActionPressure(RapidActionType action, float pressure, string custom, GameObject source)
    {

    }

    public virtual void RefreshContent(object payload)
    {
        // The flag is recomputed because the list may have been filled in the inspector or changed
        // since Awake.
        m_hasListeners = m_listeners.Count > 0;
        if (m_hasListeners)
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null)
                {
                    m_listeners[i].RefreshContent(payload);
                }
            }
        }
    }

    public virtual void OnWillTransitionIn()
    { 
        if (m_hasListeners)
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null)
                {
                    m_listeners[i].OnWillTransitionIn();
                }
            }
        }

        // Rect masks are on only while the screen is shown: enabled here and disabled after
        // transitioning out.
        if (m_rectMasks != null)
        {
            for (int i = 0; i < m_rectMasks.Length; ++i)
            {
                m_rectMasks[i].enabled = true;
            }
        }
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OnWillTransitionIn);
    }

    public virtual void OnHasTransitionedIn()
    {
        if (m_hasListeners)
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null)
                {
                    m_listeners[i].OnHasTransitionedIn();
                }
            }
        }
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OnHasTransitionedIn);
    }

    public virtual void OnWillTransitionOut()
    {
        if (m_hasListeners)
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null)
                {
                    m_listeners[i].OnWillTransitionOut();
                }
            }
        }

        // Subscriptions made through SubscribeToEvent are dropped when closing starts, not when it
        // finishes. Handlers stop during the out animation, and a subclass must subscribe again on
        // each open.
        ClearEventSubscriptions();
    }

    public virtual void OnHasTransitionedOut()
    {
        // Canvases and the animator are shut down before listeners hear about the finished
        // transition.
        EnableCanvas(false);
        m_animManager.SleepAnimator();
        if (m_hasListeners)
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null)
                {
                    m_listeners[i].OnHasTransitionedOut();
                }
            }
        }

        if (m_rectMasks != null)
        {
            for (int i = 0; i < m_rectMasks.Length; ++i)
            {
                m_rectMasks[i].enabled = false;
            }
        }
    }

    protected virtual object CreateScreenPayload(ScreenNames target, GameObject source)
    {
        // do nothing
        return null;
    }

    protected virtual object CreatePopupPayload(PopupNames target, GameObject source)
    {
        // do nothing
        return null;
    }

    protected virtual object CreateOverlayPayload(OverlayNames target, GameObject source)
    {
        // Overlays receive this screen's name as payload, so they can tell which screen opened
        // them.
        return m_screenName;
    }

    public virtual void Register(ScreenTransitionListener listener)
    {
        // Duplicates are ignored, so each listener gets each callback once.
        if (!m_listeners.Contains(listener))
        {
            m_listeners.Add(listener);
        }
        m_hasListeners = m_listeners.Count > 0;
    }
    public virtual void Deregister(ScreenTransitionListener listener)
    {
        m_listeners.Remove(listener);
        m_hasListeners = m_listeners.Count > 0;
    }

    /// <summary>
    /// Called when overlays for this screen have finished constructing.
    /// </summary>
    protected virtual void OnOverlaysRefreshed()
    { }

    private void RefreshOverlays(bool immediate = false)
    {
        // Only full screens drive overlays. Popups, overlays, and screens with m_setOverlays off
        // skip this, but OnOverlaysRefreshed is still called for them.
        if (m_setOverlays && !m_isOverlay && !m_isPopup)
        {
            List<OverlayNamesClass> toOpen = new List<OverlayNamesClass>();
            List<OverlayNames> toClose = new List<OverlayNames>();
            if (m_optionalOverlays != null && m_optionalOverlays.Length > 0)
            {
                for (int i = 0; i < m_optionalOverlays.Length; ++i)
                {
                    // None entries are skipped, so unused slots in the default two-element arrays
                    // cost nothing.
                    if (m_optionalOverlays[i].Value != OverlayNames.None)
                    {
                        switch (m_optionalOverlays[i].State)
                        {
                            case OptionalOverlayNamesClass.StateName.Active:
                                toOpen.Add(m_optionalOverlays[i]);
                                break;
                            // One-shot states fall back to None after a single refresh, so they
                            // apply to the next opening only. The reset is written to the
                            // serialized entry.
                            case OptionalOverlayNamesClass.StateName.ActiveOneShot:
                                toOpen.Add(m_optionalOverlays[i]);
                                m_optionalOverlays[i].State = OptionalOverlayNamesClass.StateName.None;
                                break;
                            case OptionalOverlayNamesClass.StateName.Disabled:
                                toClose.Add(m_optionalOverlays[i].Value);
                                break;
                            case OptionalOverlayNamesClass.StateName.DisabledOneShot:
                                toClose.Add(m_optionalOverlays[i].Value);
                                m_optionalOverlays[i].State = OptionalOverlayNamesClass.StateName.None;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            if (m_overlays != null && m_overlays.Length > 0)
            {
                for (int i = 0; i < m_overlays.Length; ++i)
                {
                    // A Disabled or DisabledOneShot optional entry hides a fixed overlay with the
                    // same name. An Active optional entry that repeats a fixed overlay is added
                    // twice, so that overlay is opened twice.
                    if (m_overlays[i].Value != OverlayNames.None && !toClose.Contains(m_overlays[i].Value))
                    {
                        toOpen.Add(m_overlays[i]);
                    }
                }
            }

            // An empty result still sends one None entry, so OpenOverlay(None) is routed and
            // CloseUnusedOverlays never gets an empty array.
            if (toOpen.Count == 0)
            {
                OverlayNamesClass none = new OverlayNamesClass();
                none.Value = OverlayNames.None;
                toOpen.Add(none);
            }

            for (int i = 0; i < toOpen.Count; ++i)
            {
                OpenOverlay(toOpen[i].Value, immediate: immediate);
            }

            // Listeners get every overlay that was just opened, including the None placeholder.
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseUnusedOverlays, toOpen.ToArray());
        }
        OnOverlaysRefreshed();
    }

    private void GoToScreenWithPayload(ScreenNames target, object payload)
    {
        EventPayloadGoToScreen goEvent = new EventPayloadGoToScreen(target, payload, true);
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, goEvent);
        // The event is routed before this screen closes, and overlays never close themselves here.
        if(m_isOverlay == false)
        {
            Close(); 
        }
    }

    private void OpenPopupWithPayload(PopupNames target, object payload)
    {
        object[] actionParam = new object[]
        {
            target,
            payload
        };
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, actionParam);
    }

    private void OpenOverlayWithPayload(OverlayNames target, object payload, bool immediate = false)
    {
        object[] actionParam = new object[] { target, payload, immediate };
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, actionParam);
    }
    #endregion

    private void ClearEventSubscriptions()
    {
        // Each subscription is disposed before the list is cleared. Calling this twice is
        // harmless, because the second call finds an empty list.
        int count = m_eventSubscriptions.Count;
        for (int i = 0; i < count; i++)
        {
            m_eventSubscriptions[i].Dispose();
        }
        m_eventSubscriptions.Clear();
    }

    #region Helpers
    protected void SubscribeToEvent(EventRouter.Handler0 handler, System.Enum key)
    {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(handler, key));
    }

    protected void SubscribeToEvent(EventRouter.Handler1 handler, System.Enum key)
    {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(handler, key));
    }

    protected void SubscribeToEvent(EventRouter.Handler2 handler, System.Enum key)
    {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(handler, key));
    }

    protected void SubscribeToEvent(EventRouter.HandlerString2 handler, string eventString)
    {
        // A null or empty event string is skipped silently, and no subscription is recorded.
        if (!string.IsNullOrEmpty(eventString))
        {
            m_eventSubscriptions.Add(EventRouter.Global.Subscribe(handler, eventString));
        }
    }
    #endregion
}
