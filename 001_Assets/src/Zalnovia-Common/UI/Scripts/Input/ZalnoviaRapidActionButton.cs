/*
 * Turns pointer presses, mapped keyboard keys and touch pressure into action calls on a parent
 * ScreenEventCollector, or sends screen and popup navigation through the global EventRouter. The
 * pointer handlers and UpdateInput all lead into SetPressed, which plays sounds and starts or ends
 * the action. Update runs only in play mode. Each frame it repeats cooldown actions while the
 * button is held, fills the optional gauge, samples pressure, polls keys and then picks an
 * animator state. Awake caches the flags m_hasAnim, m_hasGauge and m_hasParentScreen once; later
 * only the CooldownGauge setter and OnTransformParentChanged refresh them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System.Collections.Generic;

/// <summary>
/// Awake fetches UISleepMonoUpdate and sets its TargetScript, so this requirement makes sure that
/// lookup finds a component.
/// </summary>
[RequireComponent(typeof(UISleepMonoUpdate))]
[RequireComponent(typeof(RectTransform))]
public class ZalnoviaRapidActionButton : ZalnoviaEventTrigger, ICloneAndDeprecate
{
	/////////////////////////////
	///  Const Strings Start  ///
	const string k_normalTrigger = "Normal";
	const string k_disabledTrigger = "Disabled";
	const string k_pressedTrigger = "Pressed";
	const string k_cooldownTrigger = "Cooldown";
	const string k_clickTrigger = "OnClick";
	const string k_disabledClickTrigger = "OnDisabledClick";
	/// <summary>
	/// Name of the animator float that UpdatePressure writes normalized pressure into when a blend
	/// tree is used.
	/// </summary>
	const string k_pressureParameter = "Pressure";
	///  Const Strings End  ///
	///////////////////////////

	/////////////////////////////////////////
	///  Animated Button Config Params!!  ///
	[HideInInspector][SerializeField][Tooltip("If this flag is set then the animator will get a \"Cooldown\" trigger.")]
	bool m_useCooldownState = false;
	/// <summary>
	/// The gauge is driven only when this flag is set and m_cooldownGauge is assigned.
	/// </summary>
	[HideInInspector][SerializeField]
	bool m_useCooldownGauge = false;
	[HideInInspector][SerializeField]
	Image m_cooldownGauge = null;
	[HideInInspector][SerializeField]
	ScreenEventCollector m_parentScreen = null;
	[HideInInspector][SerializeField]
	RuntimeAnimatorController m_customController = null;
	[HideInInspector][SerializeField]
	bool m_isPressureSensitive = false;
	/// <summary>
	/// Lower end of the pressure range. With m_maxPressure at 2 and this at 0, a raw pressure of 1
	/// maps to a blend value of 0.5.
	/// </summary>
	[HideInInspector][SerializeField][Range(0.0f, 5.0f)]
	float m_minPressure = 0.0f;

	/// <summary>
	/// The button counts as key-pressed while any one of these keys is held.
	/// </summary>
	[SerializeField]
	KeyCode[] m_keyMappings;
	///  END  ///
	/////////////

	/////////////////////////
	///  Private Members  ///
	CanvasGroup m_canvasGroup = null;
	bool m_isCoolingDown = false;
	bool m_isPressed = false;
	bool m_hasAnim = false;
	bool m_hasGauge = false;
	/// <summary>
	/// Scaled Time.time at which the next repeat may fire. The button counts as cooling down while
	/// Time.time is at or below it, so a timeScale of zero freezes the cooldown.
	/// </summary>
	float m_nextTrigger = 0.0f;
	float m_nextPressureUpdate = 0.0f;
	/// <summary>
	/// Unscaled time of the last enable. OnStateChange uses it to skip the pressed animation during
	/// the fade-in window.
	/// </summary>
	float m_enableTime = 0.0f;
	/// <summary>
	/// UpdateState ignores all state changes until this unscaled time. SetPressed sets it after a
	/// navigation or popup event, so the current animator state is held for the fade-in duration.
	/// </summary>
	float m_noStateChangeUntil = 0.0f;
	bool m_hasParentScreen = false ;
	/// <summary>
	/// Whether a mapped key was held on the last UpdateInput pass. A change in it produces the fake
	/// pointer down or up.
	/// </summary>
	bool m_isKeyPressed = false ;
	RectTransform m_rectTransform = null ;
	ZalnoviaAnimatedUI m_animManager = null ;
	/// END ///
	///////////

	/// XML Params
    [HideInInspector]
    [SerializeField]
	bool m_interactable = true;

    [HideInInspector]
    [SerializeField]
    RapidActionTypeClass m_actionType = new RapidActionTypeClass();

	/// Tooltips ///
    [HideInInspector]
    [SerializeField][Tooltip("If this is set to a value above zero then the action will tigger every N seconds so long as the button is held down.")]
	float m_cooldownTime = 0.5f;
    [HideInInspector]
    [SerializeField]
    ButtonAnimationNamesClass m_animationType = new ButtonAnimationNamesClass(ButtonAnimationNames.Default);

	/// Sounds ///
    [HideInInspector]
    [SerializeField]
    SoundClipNamesClass m_buttonDownSound = new SoundClipNamesClass(SoundClipNames.None);
    [HideInInspector]
    [SerializeField]
    SoundClipNamesClass m_buttonUpSound = new SoundClipNamesClass(SoundClipNames.None);
    [HideInInspector]
    [SerializeField]
    SoundClipNamesClass m_triggerSound = new SoundClipNamesClass(SoundClipNames.None);
    [HideInInspector]
    [SerializeField]
    SoundClipNamesClass m_disabledSound = new SoundClipNamesClass(SoundClipNames.None);

	/// Custom Actions ///
    [HideInInspector]
    [SerializeField]
	string m_customActionString = "custom1";

	/// Pressure ///
    [HideInInspector]
    [SerializeField]
    bool m_useBlendTree = true;
    /// <summary>
    /// Keep this above m_minPressure, because the normalization divides by their difference.
    /// </summary>
    [HideInInspector]
    [SerializeField][Range(0.0f, 5.0f)]
	float m_maxPressure = 2.0f;
    /// <summary>
    /// Minimum interval between pressure samples. At 0.016 that is about one sample per frame at 60
    /// Hz.
    /// </summary>
    [HideInInspector]
    [SerializeField][Range(0.016f, 0.25f)]
	float m_sampleTime = 0.016f;

	/// Go To Screen///
    [HideInInspector]
    [SerializeField]
    ScreenNamesClass m_targetScreen = new ScreenNamesClass();

	/// Open Popup///
    [HideInInspector]
    [SerializeField]
    PopupNamesClass m_targetPopup = new PopupNamesClass();
    ///////////////////////

	///////////////////////
	///  Custom States  ///

	public enum RapidActionButtonState
	{
		None = -1,
		Normal,
		Pressed,
		Disabled,
		Cooldown
	}
	/// <summary>
	/// Starts at None, so the first UpdateState always sees a difference and applies an animator
	/// state.
	/// </summary>
	RapidActionButtonState m_currentState = RapidActionButtonState.None ;

	///  Custom States  ///
	////////////////////////

	/// XML Param
	[HideInInspector][SerializeField]//<<DO NOT REMOVE
	bool m_justAdded = true;

	public bool WasJustAdded
	{
		get { return m_justAdded; }
		set { m_justAdded = value; }
	}

	/////////////////
	///  Getters  ///

	public CanvasGroup CanvasGroup
	{
		// Fetched lazily and cached on first access; it is null if the object has no CanvasGroup.
		get
		{
			if ( m_canvasGroup == null )
			{
				m_canvasGroup = GetComponent<CanvasGroup>() ;
			}
			return m_canvasGroup;
		}
	}

	public bool Interactable
	{
		get { return m_interactable; }
		set { m_interactable = value; }
	}

	public RapidActionType ActionType
	{
		get { return m_actionType.Value; }
		set { m_actionType.Value = value ; }
	}

	public bool HasParentScreen
	{
		get { return m_parentScreen != null; }
	}

	public ButtonAnimationNames ButtonAnimationType
	{
		get { return m_animationType.Value; }
		set { m_animationType.Value = value ; }
	}

	public float CooldownTime
	{
		get { return m_cooldownTime; }
		set { m_cooldownTime = value; }
	}

	public bool UseCooldownGauge
	{
		get { return m_useCooldownGauge; }
	}

	public string CustomAction
	{
		get { return m_customActionString; }
		set { m_customActionString = value ; }
	}

	public Image CooldownGauge
	{
		get { return m_cooldownGauge; }
		// Keeps the cached m_hasGauge in step, so Update starts or stops driving the new gauge.
		set
		{
			m_cooldownGauge = value;
			m_hasGauge = m_cooldownGauge != null;
		}
	}

	///  Getters  ///
	/////////////////

	///////////////////////////////
	///  Animated Button Events ///

	void Awake()
	{
		m_rectTransform = GetComponent<RectTransform>();
		m_hasParentScreen = m_parentScreen != null;
		m_animManager = GetComponent<ZalnoviaAnimatedUI>();
		m_hasAnim = m_animManager != null;
		m_hasGauge = m_cooldownGauge != null;

		// The Animator is touched only when a ZalnoviaAnimatedUI is present. Default clears its
		// controller, Custom installs m_customController, and any other value leaves it unchanged.
		if ( m_hasAnim )
		{
			switch( m_animationType.Value )
			{
				case ButtonAnimationNames.Default:
                    GetComponent<Animator>().runtimeAnimatorController = null ;
					break;

				case ButtonAnimationNames.Custom:
                    GetComponent<Animator>().runtimeAnimatorController = m_customController ;
					break;
			}
		}

		GetComponent<UISleepMonoUpdate>().TargetScript = this;
	}

	void OnEnable()
	{
		m_enableTime = Time.unscaledTime;
	}

	void Update()
	{
		// Guards the whole update so nothing fires outside play mode.
		if ( Application.isPlaying )
		{
			if ( ActionHasCooldown() )
			{
				m_isCoolingDown = Time.time <= m_nextTrigger ;

				// Repeating while held needs a parent screen to receive RapidAction and a positive
				// cooldown.
				if ( m_hasParentScreen && m_isPressed && m_cooldownTime > 0 )
				{
					//Carry touch action out every N seconds where N == cooldownTime
					CheckNextTrigger() ;
				}

				if ( m_hasGauge  && m_useCooldownGauge )
				{
					if ( m_isCoolingDown )
					{
						// Fill is the remaining fraction of the cooldown. For example, with a
						// cooldown of 0.5 and 0.2 seconds left, fillAmount is 0.4.
						m_cooldownGauge.fillAmount = Mathf.Clamp01( (m_nextTrigger - Time.time) / m_cooldownTime ) ;
						if ( !m_cooldownGauge.enabled )
						{
							m_cooldownGauge.enabled = true ;
						}
					}
					else if ( m_cooldownGauge.enabled )
					{
						m_cooldownGauge.enabled = false ;
					}
				}
			}

			if ( m_isPressed )
			{
				// Releases a press whose pointer-up was never received, once neither a mapped key
				// nor the left mouse button is still held.
				if ( !m_isKeyPressed && !Input.GetMouseButton(0) )
				{
					//The mouse button has been released, make sure the parent screen knows even though we lost the touch
					SetPressed( false ) ;
				}
			}

            if ( m_isPressed || m_isKeyPressed )
			{
				if ( m_isPressureSensitive )
				{
					UpdatePressure() ;
				}
			}

			// UpdateState runs last, so it sees this frame's m_isPressed and m_isCoolingDown.
			UpdateInput() ;
			UpdateState() ;
		}

	}

	/// <summary>
	/// For every action except GoToScreen, drops the cached screen and searches the new ancestors,
	/// then refreshes the cached flag.
	/// </summary>
	void OnTransformParentChanged()
	{
		//If this object has been moved it may need to find a new parent screen...
		if (ActionRequiresParentScreen())
		{
			m_parentScreen = null ;
			FindParentScreen();
			m_hasParentScreen = m_parentScreen != null;
		}
	}

	///  Animated Button Events ///
	///////////////////////////////

	//////////////////////////////////////
	///  Unity UI Event System Events  ///

	public override void OnPointerDown(PointerEventData eventData)
	{
		// A non-interactable button plays the disabled sound and trigger instead of pressing. The
		// base handler runs in both cases.
		if (m_interactable)
		{
			if ( GestureController.CanPressButton( 0.0f, m_advanced.m_allowMultitouch ) )
			{
				SetPressed( true );
			}
		}
		else
		{
			PlaySound( m_disabledSound.Value ) ;

			if ( m_hasAnim )
			{
				m_animManager.SetTrigger( k_disabledClickTrigger, null );
			}
		}
		base.OnPointerDown( eventData ) ;
	}

	public override void OnPointerExit( PointerEventData eventData )
	{
		// Sliding the pointer off the button ends the press.
		SetPressed( false ) ;
		base.OnPointerExit( eventData ) ;
	}

	public override void OnPointerEnter( PointerEventData eventData )
	{
		//Auto-healing in case a pointer up event is not received!
		if ( m_interactable && Input.GetMouseButton( 0 ) && GestureController.CanDrag )
		{
			// Re-presses when the pointer comes back over the button with the left mouse still
			// held and dragging allowed.
			SetPressed( true );
		}
		base.OnPointerEnter( eventData );
	}

	public override void OnPointerUp( PointerEventData eventData )
	{
		SetPressed( false ) ;
		base.OnPointerUp( eventData ) ;
	}

	/// END  ///
	////////////

	///////////////////////
	///  Input Handling ///

	void UpdateInput()
	{
		//This whole thing is a bit of a hack, shoehorning button press functionality that implements IPointerDown, IPointerUp onto a new Unity input scheme.
		//The reason we do this is because Unity's new input scheme complains about the 'Required Button Input' component on the StartScreen and InGameUI backgrounds blocking UI input.
		if ( m_interactable )
		{
			bool bKeyPress = false ;
			for( int i = 0; i < m_keyMappings.Length; ++i )
			{
				if( Input.GetKey( m_keyMappings[ i ] ) )
				{
					bKeyPress = true ;
					break;
				}
			}

			//Only invoke OnPointerDown() or OnPointerUp() if the pressed state has changed from the last frame.
			if (m_isKeyPressed != bKeyPress || (!m_isPressed && bKeyPress != false))
			{
				// Also entered when a key is still held but m_isPressed was cleared, for example
				// by a pointer exit. The next frame then presses again.
				m_isKeyPressed = bKeyPress;
				if (EventSystem.current != null)
				{
					// A synthetic pointer at the button's world position lets the normal pointer
					// handlers run for key input.
					PointerEventData fakePointerData = new PointerEventData(EventSystem.current);
					fakePointerData.position = transform.position;

					if( bKeyPress )
					{
						//Raycast the Unity UI system to emulate pressing down on the control
						bool isSubModule = false;
						// The press goes through only if the topmost raycast hit is this object or
						// one of its direct children.
						List<RaycastResult> UIGraphicsHit = new List<RaycastResult>();
						EventSystem.current.RaycastAll( fakePointerData, UIGraphicsHit ) ;
						if ( UIGraphicsHit.Count > 0 )
						{
							if (UIGraphicsHit[0].gameObject.transform == transform)
							{
								OnPointerDown(fakePointerData);
								isSubModule = true;
							}
							else if (UIGraphicsHit[0].gameObject.transform.parent == transform)
							{
								OnPointerDown(fakePointerData);
								isSubModule = true;
							}
						}

						// If the pivot point missed, tries again at the position offset by the
						// rect's local center.
						if ( isSubModule == false )
						{
							fakePointerData.position = transform.position
								+ new Vector3(m_rectTransform.rect.center.x, m_rectTransform.rect.center.y, 0) ;
							EventSystem.current.RaycastAll( fakePointerData, UIGraphicsHit ) ;
							if ( UIGraphicsHit.Count > 0 )
							{
								if (UIGraphicsHit[0].gameObject.transform == transform)
								{
									OnPointerDown(fakePointerData);
								}
								else if (UIGraphicsHit[0].gameObject.transform.parent == transform)
								{
									OnPointerDown(fakePointerData);
								}
							}
						}
					}
					else
					{
						// Releasing the key goes through OnPointerUp, which calls
						// SetPressed(false).
						OnPointerUp( fakePointerData ) ;
					}
				}
			}
		}
		else
		{
			// Clearing this while disabled means a key still held at re-enable counts as a new
			// press.
			m_isKeyPressed = false;
		}
	}

	void UpdateState()
	{
		// The state is chosen by priority: Disabled, then Cooldown (only when m_useCooldownState
		// is set), then Pressed, then Normal.
		if ( Time.unscaledTime > m_noStateChangeUntil )
		{
			RapidActionButtonState wantedState = RapidActionButtonState.None ;

			if ( !m_interactable )
			{
				wantedState = RapidActionButtonState.Disabled ;
			}
			else if ( m_isCoolingDown && m_useCooldownState )
			{
				wantedState = RapidActionButtonState.Cooldown ;
			}
			else if ( m_isPressed )
			{
				wantedState = RapidActionButtonState.Pressed ;
			}
			else
			{
				wantedState = RapidActionButtonState.Normal ;
			}

			if ( wantedState != m_currentState )
			{
				OnStateChange( wantedState ) ;
			}
		}
	}

	void UpdatePressure()
	{
		if (Time.unscaledTime >= m_nextPressureUpdate)
		{
			m_nextPressureUpdate = Time.unscaledTime + m_sampleTime;

			// Stays 1.0 when the device has no pressure support or there are no touches.
			float pressure = 1.0f;
			if( Input.touchPressureSupported )
			{
				int numTouches = Input.touchCount;
				int pressureTouchId = -1;
				float distMagnitude = System.Single.MaxValue;
				// Picks the touch nearest the rect's position, comparing squared distances.
				for( int i = 0; i < numTouches; ++i )
				{
					Touch theTouch = Input.GetTouch(i);
					Vector2 distVector = theTouch.position - new Vector2( m_rectTransform.position.x, m_rectTransform.position.y ) ;
					float thisMagnitude = distVector.sqrMagnitude;
					if (thisMagnitude < distMagnitude)
					{
						distMagnitude = thisMagnitude;
						pressureTouchId = i;
					}
				}

				if ( pressureTouchId >= 0)
				{
					pressure = Input.GetTouch(pressureTouchId).pressure;
				}
			}

			if ( m_useBlendTree && m_hasAnim )
			{
				// Maps pressure into 0..1. With min 0.5, max 2 and pressure 1.25, the value is
				// 0.5.
				m_animManager.SetFloat( k_pressureParameter, Mathf.Clamp01( (pressure - m_minPressure)/(m_maxPressure - m_minPressure) ) );
			}

			//Pass pressure onto parent screen
			if ( m_hasParentScreen )
			{
				// The parent screen gets the raw, unnormalized pressure.
				m_parentScreen.RapidActionPressure( m_actionType.Value, pressure, m_customActionString, gameObject );
			}
		}
	}

	protected virtual void OnStateChange(RapidActionButtonState state)
	{
		if ( m_hasAnim )
		{
			switch ( state )
			{
				case RapidActionButtonState.Normal:
					// Clears any queued Pressed trigger, so it cannot fire after the button
					// returns to Normal.
					m_animManager.ResetTrigger( k_pressedTrigger ) ;
					m_animManager.SetTrigger( k_normalTrigger, null );
					break;

				case RapidActionButtonState.Pressed:
					// A press within the fade-in time after enabling jumps straight to the end of
					// the pressed animation.
					if ( Time.unscaledTime - m_enableTime < ZalnoviaUIAnimations.FadeInDuration_0_25 )
					{
						m_animManager.FastForward( k_pressedTrigger ) ;
					}
					else
					{
						m_animManager.SetTrigger( k_pressedTrigger, null );
					}
					break;

				case RapidActionButtonState.Disabled:
					m_animManager.SetTrigger( k_disabledTrigger, null );
					break;

				case RapidActionButtonState.Cooldown:
					m_animManager.SetTrigger( k_cooldownTrigger, null );
					break;
			}
		}

		// Recorded even without an animator, so UpdateState doesn't call this again each frame.
		m_currentState = state ;
	}

	void CheckNextTrigger()
	{
		// Strictly greater. With a cooldown of 0.5 and a fire at t=1.0, the next fire is on the
		// first frame after t=1.5. A press during a cooldown fires nothing at once.
		if (Time.time > m_nextTrigger)
		{
			m_nextTrigger = Time.time + m_cooldownTime;
			PlaySound( m_triggerSound.Value ) ;
			if ( m_hasAnim )
			{
				m_animManager.SetTrigger( k_clickTrigger, null );
			}
			// Only Custom actions pass their custom string; all other types pass null.
			string custom = m_actionType.Value == RapidActionType.Custom ? m_customActionString : null ;
			m_parentScreen.RapidAction( m_actionType.Value, custom, gameObject ) ;
		}
	}

	void PlaySound( SoundClipNames soundClipName )
	{
		// None means no sound, so no event is routed.
		if ( soundClipName != SoundClipNames.None )
		{
			EventRouter.Global.RouteEvent( ZalnoviaAudioEventCode.PlayOneShotSound, soundClipName );
		}
	}

	void SetPressed(bool isPressed)
	{
		// The flag is set even when the button is not interactable; only the release branch checks
		// m_interactable.
		m_isPressed = isPressed ;
		string custom = m_actionType.Value == RapidActionType.Custom ? m_customActionString : null ;
		if ( isPressed )
		{
			PlaySound( m_buttonDownSound.Value ) ;

			//For "nav" items we want instant response!
			switch( m_actionType.Value )
			{
				// Navigation goes straight to the EventRouter on press and needs no parent screen.
				case RapidActionType.GoToScreen:
					if ( m_targetScreen.Value != ScreenNames.None )
					{
						EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.GoToScreen, m_targetScreen.Value );
						m_noStateChangeUntil = Time.unscaledTime + ZalnoviaUIAnimations.FadeInDuration_0_25 ;
					}
					break ;

				case RapidActionType.OpenPopup:
					if ( m_targetPopup.Value != PopupNames.None )
					{
						EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.OpenPopup, m_targetPopup.Value );
						m_noStateChangeUntil = Time.unscaledTime + ZalnoviaUIAnimations.FadeInDuration_0_25 ;
					}
					break ;

				default:
					// The action runs only if RapidActionStart returns true. Cooldown types go
					// through CheckNextTrigger; all others fire once right away.
					if ( m_hasParentScreen && m_parentScreen.RapidActionStart( m_actionType.Value, custom, gameObject ) )
					{
						if ( ActionHasCooldown() )
						{
							CheckNextTrigger() ;
						}
						else
						{
							if ( m_hasAnim )
							{
								m_animManager.SetTrigger( k_clickTrigger, null );
							}
							m_parentScreen.RapidAction( m_actionType.Value, custom, gameObject ) ;
						}
					}
					break ;
			}
		}
		else if ( m_interactable )
		{
			// Release sound and RapidActionEnd happen only while the button is interactable.
			PlaySound( m_buttonUpSound.Value ) ;

			if ( m_hasParentScreen )
			{
				m_parentScreen.RapidActionEnd( m_actionType.Value, custom, gameObject ) ;
			}
		}
	}

	public void FindParentScreen()
	{
		// Fills the screen only when none is cached, searching this object and its ancestors.
		if ( m_parentScreen == null && ActionRequiresParentScreen() )
		{
			m_parentScreen = GetComponentInParent<ScreenEventCollector>() ;
		}
	}

	public virtual bool ActionRequiresParentScreen()
	{
		// Only GoToScreen works without a parent screen; OpenPopup still requires one.
		switch( m_actionType.Value )
		{
			case RapidActionType.GoToScreen:
				return false ;
		}
		return true ;
	}


	public virtual bool ActionHasCooldown()
	{
		// Only these four action types repeat and use the cooldown gauge.
		switch( m_actionType.Value )
		{
			case RapidActionType.Primary:
			case RapidActionType.Secondary:
			case RapidActionType.Jump:
			case RapidActionType.Custom:
				return true ;
		}
		return false ;
	}

	///  Input Handling ///
	///////////////////////

	public void SetEnable( bool enable, float alpha = 1.0f )
	{
		// Alpha only changes how the button looks; m_interactable alone gates input.
		m_interactable = enable;
		CanvasGroup.alpha = alpha ;
	}

	/// <summary>
	/// Forwards the given string unchanged to the global EventRouter.
	/// </summary>
	public void SendEvent( string evt )
	{
		EventRouter.Global.RouteEvent( evt ) ;
	}
}
