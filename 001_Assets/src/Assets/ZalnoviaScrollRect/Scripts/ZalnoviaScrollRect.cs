using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The Zalnovia Scroll Rect is an endlessly looping Scroll Rect plugin for Unity's UI System.
/// Because its job is to extend Unity's Scroll View the design closely mirrors Unity's built-in Scroll Rect both visually and in code.
/// By entering the exact same data Unity's Scroll View uses for its content, viewport, etc. Zalnovia Scroll Rect can be added to your hierarchy with minimal effort.
/// This component can be both horizontal and vertical.
/// The two biggest pitfalls to watch out for when use this are 1) The size of the item cell/prefab and 2) The size of the viewport.
/// If the viewport is too small the scroll rect will log a warning and refuse to build. Zalnovia Scroll Rect works best with items that are both uniformly sized and aligned.
/// However it can still handle scenarios where this is not the case such as with the included expansion and variable entry sizing. In addition to the
/// automatic scaling. For advanced scrolling control, please view the documentation on the provided methods and the comments in the source code.
/// </summary>
public class ZalnoviaScrollRect : UIBehaviour
{
  #region Enumerations

  /// <summary>
  /// This enum determines whether the Scroller will be Horizontal or Vertical at runtime.
  /// Note that during development we need to modify the Pivot, Anchors, and Alignment.
  /// It is a best practice to be consistent and not changed once development is complete.
  /// Instead, if you need to swap the Type of the scroller you can do so by editing the alignment, anchors, etc.
  /// in the Scroll Rect, Content, and Viewport. This approach will provide the best results.
  /// </summary>
  public enum ScrollerType
  {
    /// <summary>
    /// This will create a Horizontal (Right and Left scrollable) type of scroller.
    /// </summary>
    Horizontal = 0,

    /// <summary>
    /// This will create a Vertical (Up and Down scrollable) type of scroller.
    /// </summary>
    Vertical = 1
  }

  /// <summary>
  /// This enum determines how an item is scaled inside of the scroller.
  /// </summary>
  public enum ItemScalingMode
  {
    /// <summary>
    /// This will ignore any items scaling to fit and will leave them at the original size as they were in the prefab.
    /// </summary>
    None = 0,

    /// <summary>
    /// This will scale items using both their height and width (but will maintain the aspect ratio) to fit across the scroller.
    /// </summary>
    KeepAspectRatio = 1,

    /// <summary>
    /// This will scale horizontal scrollers on their width or vertical scrollers on their height to fit across the scroller
    /// while breaking their aspect ratio (square items -> rectangles).
    /// </summary>
    BreakAspectRatio = 2,

    /// <summary>
    /// This will scale the item using a unified scale value in all axes. Unlike KeepAspectRatio scaling which changes the item size
    /// property, this only modifies its scale value while keeping the size unchanged.
    /// </summary>
    Scale = 3
  }

  /// <summary>
  /// When the deck is too short to fill the viewport this specifies how the content is aligned.
  /// </summary>
  public enum ShortAlignment
  {
    /// <summary>
    /// When the deck is too small to fill the viewport the content stays aligned to the left or top.
    /// </summary>
    LeftOrTop = 0,

    /// <summary>
    /// When the deck is too small to fill the viewport the content is aligned to the center.
    /// </summary>
    Middle = 1,

    /// <summary>
    /// When the deck is too small to fill the viewport the content is aligned to the right or bottom.
    /// </summary>
    RightOrBottom = 2
  }

  #endregion

  #region Private Constant Fields

  /// <summary>
  /// The Mouse Scrollwheel axis is used for scrolling. This is set in the Unity Project Settings.
  /// </summary>
  private const string k_scrollWheelAxis = "Mouse ScrollWheel";

  /// <summary>
  /// This is the minimum size that the viewport can be (measured along the scrolling axis).
  /// </summary>
  private const float k_minViewportSize = 5.0f;

  /// <summary>
  /// This is the smallest allowed value for the number of items to fit across the scroller.
  /// </summary>
  private const float k_smallestFit = 0.1f;

  /// <summary>
  /// This is the largest allowed value for the number of items to fit across the scroller.
  /// </summary>
  private const float k_largestFit = 100.0f;

  /// <summary>
  /// This is the smallest allowed size for a scaled item.
  /// </summary>
  private const float k_smallestItem = 5.0f;

  /// <summary>
  /// The content can be moved forwards and backwards inside of the scroller.
  /// Once the distance from zero reaches (Positive or Negative) the rezero threshold we internally correct the position of the content
  /// and the items to maintain accuracy.
  /// </summary>
  private const float k_rezeroThreshold = 32768.0f;

  #endregion

  #region Serialized Fields

  /// <summary>
  /// Whether the scroller scrolls horizontally or vertically.
  /// </summary>
  [SerializeField]
  private ScrollerType m_type;

  /// <summary>
  /// Whether the deck wraps around endlessly from the last item back to the first.
  /// </summary>
  [SerializeField]
  private bool m_isLooped;

  /// <summary>
  /// This is the amount of spacing in pixels between item cells.
  /// </summary>
  [SerializeField]
  private float m_spacing = 10.0f;

  /// <summary>
  /// This is the amount of padding in pixels between the ends of the deck and the edges of the viewport.
  /// </summary>
  [SerializeField]
  private float m_padding = 10.0f;

  /// <summary>
  /// This is the number of items that the deck contains.
  /// </summary>
  [SerializeField]
  private int m_numberOfItems = 10;

  /// <summary>
  /// This determines how many items will be allowed to fit across the scroller when item scaling is used.
  /// </summary>
  [SerializeField]
  private float m_scaleItemsToFit = 3.5f;

  /// <summary>
  /// This is the item number that will be focused when the scroller is enabled.
  /// Remember that this value is one-based, inspector value where 1 indicates the first item (index zero).
  /// </summary>
  [SerializeField]
  private float m_startingFocus = 1.0f;

  /// <summary>
  /// This determines how items will be scaled at runtime to fit across the scroller.
  /// </summary>
  [SerializeField]
  private ItemScalingMode m_itemScalingMode;

  /// <summary>
  /// The prefab that will be used as our item template. This object must have a valid Zalnovia Scroller Item component
  /// (or something derived from it). Item cells will be repositioned and bound to data items. They will also be activated
  /// and deactivated as we reach the Min/Max boundaries.
  /// </summary>
  [SerializeField]
  private ZalnoviaScrollerItem m_itemTemplate;

  /// <summary>
  /// The components (viewport, mask and content) that make up the scroller.
  /// </summary>
  [SerializeField]
  private ScrollerComponentsBlock m_components = new ScrollerComponentsBlock();

  /// <summary>
  /// The following is a collection of advanced options for the scroller.
  /// </summary>
  [SerializeField]
  private ScrollerAdvancedBlock m_advanced = new ScrollerAdvancedBlock();

  #endregion

  #region Private Fields

  /// <summary>
  /// This is a handy flag that we can use throughout the code to verify whether our type is horizontal or vertical.
  /// It is set during setup.
  /// </summary>
  private bool m_isHorizontal = true;

  /// <summary>
  /// This is the scale factor that will be applied to the width of item cells (RectTransform.sizeDelta.x).
  /// </summary>
  private float m_sizeDeltaX = 1.0f;

  /// <summary>
  /// This is the scale factor that will be applied to the height of item cells (RectTransform.sizeDelta.y).
  /// </summary>
  private float m_sizeDeltaY = 1.0f;

  /// <summary>
  /// This is the scale value that will be applied to items (RectTransform.localScale).
  /// </summary>
  private float m_scale = 1.0f;

  /// <summary>
  /// If an item is selected this will be set to its index. Otherwise it will be -1.
  /// </summary>
  private int m_selectedIndex = -1;

  /// <summary>
  /// This is the world position when the mouse was last checked during a drag.
  /// </summary>
  private Vector3 m_lastMousePosition = Vector3.zero;

  /// <summary>
  /// This is a collection of all Zalnovia Scroller items that we are maintaining (item cells).
  /// These are cloned using the template prefab.
  /// </summary>
  private List<ZalnoviaScrollerItem> m_itemList = new List<ZalnoviaScrollerItem>();

  /// <summary>
  /// This is the anchored position of the items when the scroller is first built.
  /// This keeps the items aligned along the sides of the viewport.
  /// </summary>
  private Vector2 m_anchoredPosition = Vector2.zero;

  /// <summary>
  /// This is the canvas group of the content, used to stop it blocking raycasts while dragging and autoscrolling.
  /// </summary>
  private CanvasGroup m_contentGroup;

  /// <summary>
  /// This flag determines whether the Zalnovia Scroller has been built yet.
  /// </summary>
  private bool m_isSetup;

  /// <summary>
  /// This flag is used as a shortcut to determine whether we have a valid graphic object to reference.
  /// </summary>
  private bool m_hasGraphic;

  /// <summary>
  /// This is the graphic that we use to determine whether we are receiving a valid raycast.
  /// </summary>
  private Graphic m_graphic;

  /// <summary>
  /// This flag is set by focus controlled movement so that the bounds are clamped instead of using the normal movement type.
  /// </summary>
  private bool m_isFocusMovement;

  /// <summary>
  /// This is the cached number of item cells.
  /// </summary>
  private int m_itemCount;

  /// <summary>
  /// This is the cached width of our item after all scaling is considered.
  /// </summary>
  private float m_itemWidth;

  /// <summary>
  /// This is the cached height of our item after all scaling is considered.
  /// </summary>
  private float m_itemHeight;

  /// <summary>
  /// This flag is used to determine whether or not we are dragging the content.
  /// </summary>
  private bool m_isDragging;

  /// <summary>
  /// This is a flag set if the viewport was too small to build the scroller.
  /// </summary>
  private bool m_hasBadViewport;

  /// <summary>
  /// This flag is set when the scroller must be rebuilt once it is enabled again.
  /// </summary>
  private bool m_rebuildOnAwake;

  /// <summary>
  /// This is a flag set when the deck has fewer items than there are item cells.
  /// </summary>
  private bool m_isShort;

  /// <summary>
  /// This is a cached value of the size of the viewport along the scrolling axis.
  /// If the value changes during runtime we rebuild the scroller.
  /// </summary>
  private float m_viewportSize;

  /// <summary>
  /// The content will not stop on a dime, but will instead roll and coast to a stop once mouse or touch input is stopped.
  /// This tracks how fast the scroller is moving.
  /// </summary>
  private float m_scrollSpeed;

  /// <summary>
  /// This is the index of the first item when the deck was last rebuilt.
  /// </summary>
  private int m_lastSafeIndex = 0;

  /// <summary>
  /// When elasticity is enabled and the user scrolls past the end, this is the force that
  /// returns the content to its original position.
  /// </summary>
  private float m_elasticForce;

  /// <summary>
  /// This is the total distance dragged since the current drag started.
  /// </summary>
  private float m_totalDragDistance;

  /// <summary>
  /// In order to keep the scrollwheel responsive we have a timeout where inertia is not applied.
  /// </summary>
  private float m_scrollWheelTimer;

  /// <summary>
  /// This is a coroutine object used to setup or rebuild the scroller outside of the Start method.
  /// </summary>
  private IEnumerator m_coroutine;

  /// <summary>
  /// This is the item that is currently expanding and must be kept inside the viewport.
  /// </summary>
  private ZalnoviaScrollerItem m_expandingItem;

  /// <summary>
  /// This flag is set while there is an expanding item.
  /// </summary>
  private bool m_hasExpandingItem;

  /// <summary>
  /// This is the time when the expand event has ended and the Zalnovia Scrollrect no longer
  /// has to take an extra step to guarantee that the expanded item is fully visible.
  /// </summary>
  private float m_expansionTimer;

  /// <summary>
  /// This is the index of the target item when autoscrolling.
  /// </summary>
  private float m_autoScrollTarget;

  /// <summary>
  /// During the autoscroll routine we will save pointer to the actual target.
  /// </summary>
  private ZalnoviaScrollerItem m_targetItem;

  /// <summary>
  /// This flag is set during the autoscroll routine once the target item has been found.
  /// </summary>
  private bool m_hasTargetItem;

  /// <summary>
  /// This is a simple boolean flag that controls whether we are auto-scrolling to some item.
  /// </summary>
  private bool m_isAutoScrolling;

  /// <summary>
  /// This is a flag that indicates that the content has reached its minimum bound.
  /// </summary>
  private bool m_hitMinBounds;

  /// <summary>
  /// This is a flag that indicates that the content has reached its maximum bound.
  /// </summary>
  private bool m_hitMaxBounds;

  /// <summary>
  /// This is a quick shortcut to tell us that an RectTransform override was set for the hit zone.
  /// </summary>
  private bool m_doesOverrideHitZone;

  /// <summary>
  /// The view index that is passed on to every item.
  /// </summary>
  private int m_itemViewIndex;

  #endregion

  #region Public Properties

  /// <summary>
  /// This is a public property that sets the number of items in the deck and updates the item cells accordingly.
  /// </summary>
  public int ItemCount
  {
    get { return m_numberOfItems; }
    set
    {
      m_numberOfItems = value;
      // Only hides, shows and realigns existing cells. The number of cells stays the same.
      CheckItemCount();
    }
  }

  /// <summary>
  /// This is a public property that determines whether the scroller is using a mask.
  /// </summary>
  public bool IsMasked
  {
    get { return m_isMasked; }
    set
    {
      m_isMasked = value;
      // Reparents the content when the flag no longer matches.
      CheckMask();
    }
  }

  /// <summary>
  /// This is the game object of the content that holds the items.
  /// </summary>
  public UnityEngine.GameObject Content { get { return m_components.m_content.gameObject; } }

  /// <summary>
  /// This is the Zalnovia Scroller Item prefab. When you first build the scroller this contains the template
  /// that will be cloned.
  /// </summary>
  public ZalnoviaScrollerItem ItemTemplate
  {
    get { return m_itemTemplate; }
    set { m_itemTemplate = value; }
  }

  /// <summary>
  /// This is the currently selected item index.
  /// </summary>
  public int SelectedIndex
  {
    get { return m_selectedIndex; }
    set
    {
      // Setting the current value again does nothing.
      if(value != m_selectedIndex)
      {
        // Selecting builds the scroller first if needed.
        Setup();
        for(int i = 0; i < m_itemCount; i++)
        {
          if(m_itemList[i].Index == value)
          {
            m_itemList[i].Select(true, true);
            break;
          }
        }
        OnItemSelected(value);
      }
    }
  }

  /// <summary>
  /// The view index is not used by the scroller itself; it is passed on to every item so that developers can track
  /// the position of their data independently of the item index.
  /// </summary>
  public int ItemViewIndex
  {
    get { return m_itemViewIndex; }
    set
    {
      m_itemViewIndex = value;
      // Every cell gets the value, including hidden ones.
      for(int i = 0; i < m_itemList.Count; i++)
      {
        m_itemList[i].ViewIndex = m_itemViewIndex;
      }
    }
  }

  #endregion

  #region Unity Methods

  /// <summary>
  /// This method kicks off the initial setup and checks for a valid template.
  /// </summary>
  protected override void Start()
  {
    //We need to validate the inspector values and start the main update loop.
    ValidateAndStart();
    base.Start();
    // The SelectedIndex setter calls Setup, so a starting selection builds the scroller right away
    // even when setup at end of frame is chosen. The delayed Setup then does nothing.
    if(m_advanced.m_selectedIndex >= 0)
      SelectedIndex = m_advanced.m_selectedIndex;
  }

  /// <summary>
  /// The main update loop.  We apply forces every update loop to keep the scroller moving or decelerating.
  /// </summary>
  private void Update()
  {
    // Nothing runs before setup, without a canvas, or for short decks.
    if(Application.isPlaying && m_isSetup && m_graphic != null && m_graphic.canvas != null && !m_isShort)
    {
      //If the application loses focus we want to disengage scrolling.
      if(!Application.isFocused || m_isDragging && !GestureController.CanDrag)
      {
        // Also ends a drag when GestureController.CanDrag turns false mid-drag.
        StopDrag();
      }
      //Update our input.
      UpdateInput();
      //Check drag and focus motion, prioritizing drag (manual) motion.
      UpdateDrag();
      //Moving along, inertia, deceleration, the whole shebang :).
      UpdateForces();
      //Check to see if any of our items need to be pushed (with new indexes) to the other side of the deck.
      if(m_components.m_content.hasChanged)
      {
        //Make sure we reset the change flag before we run the wrapping check.
        m_components.m_content.hasChanged = false;
        // Drag, Translate and anchoredPosition writes set hasChanged, so wrapping is checked only
        // on frames where the content moved.
        CheckWrapping();
      }
      //If we have an expanding item on our hands we especially want to guarantee that it stays on-screen.
      if(m_hasExpandingItem && !m_isDragging)
      {
        // Keeping the expanding item in view yields to a manual drag.
        CheckExpandingItemBounds();
      }
      //We want to keep items and the content canvas inside of the scroller.
      CheckBounds();
    }
  }

  /// <summary>
  /// This method autoscrolls to the given item.
  /// The autoscroll target is constrained between zero and the last item before we start autoscrolling.
  /// </summary>
  /// <param name="focus">The deck item to autoscroll towards.</param>
  public void AutoScroll(float focus)
  {
    Setup();
    // Constrain target between zero and the total number of items.
    if(focus < 0.0f)
      focus = 0.0f;
    else if(focus > m_numberOfItems - 1)
      focus = m_numberOfItems - 1;
    // Save the autoscroll target as the current destination, then start the autoscroll routine.
    m_autoScrollTarget = focus;
    StartAutoScroll();
  }

  /// <summary>
  /// This method autoscrolls to a position given as a fraction of the deck.
  /// </summary>
  /// <param name="position">The position percentage [0..1] to autoscroll towards.</param>
  public void AutoScrollNormalized(float position)
  {
    // Scales to an item index and shifts by one: with 10 items, 0.5 gives 4 and 1 gives 9. Results
    // below zero are clamped to 0 in AutoScroll.
    AutoScroll(position * m_numberOfItems - 1f);
  }

  /// <summary>
  /// The user can call this method to position the scroller so that a specific item is focused.
  /// Like scrolling this method calls setup if the scroller hasn't been built yet.
  /// Float focus points that are integers with no fractional part focus on a specific item while any decimal values shift the item
  /// focus proportionately towards the next item.
  /// </summary>
  /// <param name="focus">The deck item to focus on.</param>
  public void Snap(float focus)
  {
    Setup();
    //Constrain focus between zero and just shy of the end.
    if(focus < 0.0f)
      focus = 0.0f;
    else if(focus > m_numberOfItems - 0.5f)
      focus = m_numberOfItems - 0.5f;

    //Break out the focus item and any fractional offset to accommodate for.
    int focusItem = Mathf.FloorToInt(focus);
    // Because focus was capped at n - 0.5, the whole part is never past the last index: 10 items
    // allow at most 9.5, giving item 9 with a recess of 0.5.
    float focusRecess = focus - focusItem;

    //Rebuild the deck.
    List<ZalnoviaScrollerItem> unclipped, backClipped, frontClipped;
    unclipped = new List<ZalnoviaScrollerItem>() { m_itemList[0] };
    backClipped = new List<ZalnoviaScrollerItem>();
    frontClipped = new List<ZalnoviaScrollerItem>();
    SetItemIndex(m_itemList[0], focusItem);
    m_itemList[0].RectTransform.anchoredPosition = m_anchoredPosition;
    // Half of the remaining cells, rounded down: 9 cells give l = 4.
    int l = Mathf.FloorToInt((m_itemCount - 1) * 0.5f);
    for(int i = 1; i < l + 1; i++)
      backClipped.Add(m_itemList[i]);
    for(int i = l + 1; i < m_itemCount; i++)
      frontClipped.Add(m_itemList[i]);
    // The lists are passed in swapped positions. Cells 1..l go in front of the focused cell with
    // falling indexes, and the rest go after it with rising indexes. In a non-looped deck,
    // RebuildScroller moves any that would get an out-of-range index to the other end.
    RebuildScroller(unclipped, frontClipped, backClipped);

    //Position the content so that the focused item is in place.
    float contentOffset = 0.0f;
    // Item zero stays at the start edge instead of being centred. Returning here skips the focus
    // flag, so the normal movement type applies.
    if(focusItem == 0)
    {
      m_components.m_content.anchoredPosition = m_anchoredPosition;
      return;
    }
    else
    {
      if(m_isHorizontal)
      {
        // Puts the point at (0.5 + recess) of the item's width on the viewport centre. An 800
        // viewport with a 100 wide item and recess 0.25 gives 400 - 75 = 325.
        contentOffset = (m_components.m_viewport.rect.width / 2.0f) - (unclipped[0].RectTransform.rect.width * (0.5f + focusRecess));

        m_components.m_content.anchoredPosition = new Vector2(contentOffset, m_anchoredPosition.y);
      }
      else
      {
        // Vertical mirror of the above, measured down from the top: a 600 viewport with a 100 high
        // item and no recess gives -300 + 50 = -250, so the item's centre lands at -300.
        contentOffset = (-m_components.m_viewport.rect.height / 2.0f) + (unclipped[0].RectTransform.rect.height * (0.5f + focusRecess));

        m_components.m_content.anchoredPosition = new Vector2(m_anchoredPosition.x, contentOffset);
      }
    }

    // While set, CheckBounds uses Clamped movement, so the snapped position cannot spring back
    // elastically. StartDrag and autoscrolling clear it.
    m_isFocusMovement = true;
  }

  /// <summary>
  /// The user can call this method to position the scroller at a position given as a fraction of the deck.
  /// </summary>
  /// <param name="position">The position percentage [0..1] to focus on.</param>
  public void SnapNormalized(float position)
  {
    // Same mapping as AutoScrollNormalized: with 10 items, 1 gives 9 and 0 gives -1, which Snap
    // clamps to 0.
    Snap(position * m_numberOfItems - 1);
  }

  /// <summary>
  /// Snaps the scroller back to the starting focus item.
  /// </summary>
  public void ResetPosition()
  {
    // The starting focus is one-based in the inspector, so 1 means index 0.
    Snap(m_startingFocus - 1);
  }

  /// <summary>
  /// The developer can call this method to change the components of the scroller at runtime.
  /// </summary>
  /// <param name="components"></param>
  public void SetComponents(ScrollerComponentsBlock components)
  {
    // Only the references are swapped. Nothing is rebuilt or reparented.
    m_components = components;
  }

  /// <summary>
  /// This method refreshes the content by resetting all of the items to their current indices.
  /// This can be helpful if the user is modifying some underlying data source.
  /// </summary>
  public void RefreshContent()
  {
    // Before setup there are no cells to refresh.
    if(m_isSetup)
    {
      for(int i = 0; i < m_itemCount; i++)
        SetItemIndex(m_itemList[i], m_itemList[i].Index);
    }
  }
  #endregion

  #region Unity GUI Methods

  /// <summary>
  /// When the application focus changes we flag that our viewport size has changed and check whether the scroller needs to be rebuilt.
  /// </summary>
  /// <param name="hasFocus">Whether the application has gained or lost focus.</param>
  protected void OnApplicationFocus(bool hasFocus)
  {
    // Zeroing the cached size makes any real size differ, so every focus change schedules a
    // rebuild. The bad viewport flag lets the check run even before setup.
    m_hasBadViewport = true;
    m_viewportSize = 0.0f;
    OnRectTransformDimensionsChange();
  }

  /// <summary>
  /// When the canvas is disabled we disable the scroller, and when it is enabled we want to stop any drag and potentially rebuild
  /// if our viewport didn't update while the canvas was turned off. We also want to make sure that our graphic
  /// didn't change during that time.
  /// </summary>
  protected override void OnCanvasHierarchyChanged()
  {
    //We need to make sure that we have a valid graphic on the scroller.
    if(Application.isPlaying && Application.isFocused && m_hasGraphic)
    {
      //If the graphic has gone we want to check whether it needs to be picked up again.
      if(m_graphic == null)
      {
        // A destroyed graphic is looked up again. Without one, the rest of the handling is
        // skipped.
        m_graphic = GetComponentInChildren<Graphic>();
        m_hasGraphic = m_graphic != null;
        if(!m_hasGraphic)
        {
          base.OnCanvasHierarchyChanged();
          return;
        }
      }

      //If the canvas is disabled disable the component as well.
      if(m_graphic.isActiveAndEnabled)
        enabled = m_graphic.canvas.enabled;

      //Stop the drag just in case, and check rebuild the scroller on canvas changes when enabled.
      if(!enabled)
        StopDrag();
      else if(m_rebuildOnAwake)
      {
        // The flag is cleared before the size check, so one enable gives at most one rebuild.
        m_rebuildOnAwake = false;
        OnRectTransformDimensionsChange();
      }

      //If we are enabled and setup check our reset on enable prefs.
      if(m_isSetup && enabled && m_advanced.m_resetFocusOnEnable)
        ResetPosition();

      // Cells are re-bound to their current indexes after every canvas change, even when nothing
      // was rebuilt.
      RefreshContent();
    }

    base.OnCanvasHierarchyChanged();
  }

  /// <summary>
  /// When the size of the viewport changes at runtime the scroller needs to be rebuilt. This happens
  /// on the next frame once we know the dimensions of the RectTransform, or once the scroller is enabled again.
  /// </summary>
  protected override void OnRectTransformDimensionsChange()
  {
    //If our RectTransform changes we need to see if the viewport also changed and if so rebuild our deck.
    if(m_isSetup || m_hasBadViewport)
    {
      //Detect if the viewport has changed.
      float vps = m_isHorizontal ? m_components.m_viewport.rect.width : m_components.m_viewport.rect.height;
      // Sizes are compared exactly, so any change at all triggers a rebuild.
      if(vps != m_viewportSize)
      {
        if(isActiveAndEnabled)
        {
          //Stop the coroutine if it is currently running.
          if(m_coroutine != null)
            StopCoroutine(m_coroutine);
          //Create and assign the rebuild coroutine.
          m_coroutine = RebuildNextFrame();
          StartCoroutine(m_coroutine);
        }
        else
        {
          // Coroutines cannot start on an inactive object, so the rebuild waits for
          // OnCanvasHierarchyChanged.
          m_rebuildOnAwake = true;
        }
      }
    }
    base.OnRectTransformDimensionsChange();
  }

  /// <summary>
  /// If a setup or rebuild is pending when the scroller is disabled we stop it and rebuild once enabled again.
  /// </summary>
  protected override void OnDisable()
  {
    // A pending setup or rebuild is stopped and turned into the rebuild flag for when the scroller
    // is enabled again.
    if(!m_rebuildOnAwake && m_coroutine != null)
    {
      m_rebuildOnAwake = true;
      StopCoroutine(m_coroutine);
    }
    base.OnDisable();
  }

  /// <summary>
  /// We need to make sure that the list of items and a few other references are cleared up when we destroy the scroller.
  /// </summary>
  protected override void OnDestroy()
  {
    m_expandingItem = null;
    m_targetItem = null;

    m_hasExpandingItem = false;
    m_hasTargetItem = false;

    m_itemList.Clear();

    base.OnDestroy();
  }
  #endregion

  #region GUI

  /// <summary>
  /// This method stores an index inside of the item and updates its selection state.
  /// </summary>
  /// <param name="index">The index value for this item.</param>
  private void SetItemIndex(ZalnoviaScrollerItem item, int index)
  {
    item.Index = index;
    // With nothing selected (-1), selection states are left untouched.
    if(m_selectedIndex >= 0)
    {
      if(index == m_selectedIndex)
      {
        item.Select(true, true);
      }
      else if(item.IsSelected)
      {
        item.Select(false, true);
      }
    }
  }
  #endregion

  #region Deferred Methods

  /// <summary>
  /// Validates the template and starts the setup, either immediately or at the end of the frame.
  /// </summary>
  private void ValidateAndStart()
  {
    if(Application.isPlaying)
    {
      //We need a valid template to build our scroller.
      if(m_itemTemplate != null)
      {
        if(m_advanced.m_setupAtEndOfFrame)
          DelayedSetup();
        else
          Setup();
      }
      else
      {
        //Search recursively for a valid template.
        Debug.LogError("No item template was set for Zalnovia Scroll Rect searching for a valid template!\nSearching is expensive! It is much better to assign the template in the Zalnovia Scroll Rect directly.\n" + gameObject.FullPath());
        m_itemTemplate = GetComponentInChildren<ZalnoviaScrollerItem>();

        //If we find a valid template continue with building the scroller with it.
        if(m_itemTemplate != null)
        {
          if(m_advanced.m_setupAtEndOfFrame)
            DelayedSetup();
          else
            Setup();
        }
        // If we can't find a valid template we cannot continue.
        else
        {
          Debug.LogError("No valid template found!\n" + gameObject.FullPath());
          m_isSetup = false;
          enabled = false;
        }
      }
    }
  }

  /// <summary>
  /// This method is used to detect whether raycasts occur on this scroller.
  /// </summary>
  /// <returns>Whether or not we received and valided a hit on this scroller's content area.</returns>
  private bool DoesRaycastHitThisCanvas()
  {
    // The first raycast hit must share this canvas's sorting order. Inside the area, an empty hit
    // list also counts as a hit.
    EventSystem current = EventSystem.current;
    Vector2 position = MousePosition;
    //Use the override hit-zone if given.
    RectTransform referenceArea = !m_doesOverrideHitZone ? m_components.m_viewport : m_advanced.m_overrideHitZone;
    //If the current system and hit area are valid check for a hit.
    if(RectTransformUtility.RectangleContainsScreenPoint(referenceArea, position) && current != null && m_hasGraphic)
    {
      //Do a raycast at the mouse position to see what is underneath.
      List<RaycastResult> raycastResultList = new List<RaycastResult>();
      // Raycasts take screen coordinates, so the raw mouse position is used here instead of
      // MousePosition.
      PointerEventData data = new PointerEventData(current) { position = Input.mousePosition };
      current.RaycastAll(data, raycastResultList);

      if(raycastResultList.Count > 0)
      {
        try
        {
          if(m_graphic.canvas != null)
          {
            //If the first hit has the same sorting order as our canvas then the hit is ours.
            if(raycastResultList[0].sortingOrder == m_graphic.canvas.sortingOrder)
              return true;
          }
        }
        catch(System.NullReferenceException e)
        {
          Debug.LogWarning("NullReferenceException caught in ZalnoviaScrollRect!\n" + e.Message);
          return false;
        }
      }
      else
        return true;
    }
    return false;
  }

  /// <summary>
  /// Setup happens at the end of the frame. This is useful because layout components may change sizes during the first frames.
  /// </summary>
  private void DelayedSetup()
  {
    if(m_coroutine != null)
      StopCoroutine(m_coroutine);
    m_coroutine = SetupNextFrame();
    StartCoroutine(m_coroutine);
  }

  /// <summary>
  /// Builds the scroller: caches the components, prepares the template and creates the item cells.
  /// </summary>
  private void Setup()
  {
    if(!m_isSetup)
    {
      m_isHorizontal = m_type == ScrollerType.Horizontal;

      //Validate that the viewport is large enough.
      m_viewportSize = !m_isHorizontal ? m_components.m_viewport.rect.height : m_components.m_viewport.rect.width;
      // The override is read only at setup. Changing it later has no effect until the next
      // rebuild.
      m_doesOverrideHitZone = m_advanced.m_overrideHitZone != null;
      // Viewports of 5 or less along the scroll axis leave the scroller unbuilt and flag it for a
      // later size check.
      if(m_viewportSize > k_minViewportSize)
      {
        m_isSetup = true;
        m_hasBadViewport = false;

        //Cache the content group to disable raycasts during dragging and autoscrolling.
        m_contentGroup = m_components.m_content.GetComponent<CanvasGroup>();
        //Find and cache a Graphic Component.  The graphic is used for raycasting detection.
        m_graphic = gameObject.GetComponentInChildren<Graphic>();
        m_hasGraphic = m_graphic != null;

        InitTemplate();
        // ResetPosition needs the cell list, so it has to run after the cells exist. A starting
        // focus of 1 is skipped because CreateItems already leaves index 0 first.
        CreateItems();

        //This line must go after we have a list to use.
        if(m_startingFocus > 1.0f)
          ResetPosition();
      }
      else
      {
        m_hasBadViewport = true;
        Debug.LogWarning("Unable to build Scroll Rect because the viewport is too small!");
      }
    }
  }

  /// <summary>
  /// Prepares the item template and the content for scrolling and calculates the number of item cells.
  /// </summary>
  private void InitTemplate()
  {
    if(m_itemTemplate == null)
      return;

    RectTransform rt = m_itemTemplate.GetComponent<RectTransform>();

    // The template size and position are read before its anchors and pivot are changed below.
    m_itemWidth = rt.rect.width;
    m_itemHeight = rt.rect.height;
    m_anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y);

    ApplyItemScaling();

    //Calculate the necessary pivot point allow the scroller to scroll appropriately.
    Vector2 pivot = new Vector2(!m_isHorizontal ? 0.5f : 0.0f, !m_isHorizontal ? 1.0f : 0.5f);

    //Position the content in the top-left corner for vertical and center-left corner for horizontal.
    m_components.m_content.anchorMin = !m_isHorizontal ? new Vector2(0.0f, 1.0f) : new Vector2(0.0f, 0.0f);
    m_components.m_content.anchorMax = !m_isHorizontal ? new Vector2(1.0f, 1.0f) : new Vector2(0.0f, 1.0f);
    // Horizontal content pivots at left-centre and vertical at top-centre, so positive motion runs
    // away from the start edge.
    m_components.m_content.pivot = pivot;
    // Content stretches across the cross axis and takes the viewport's length along the scroll
    // axis.
    m_components.m_content.sizeDelta = !m_isHorizontal ? new Vector2(0.0f, m_components.m_viewport.rect.height) : new Vector2(m_components.m_viewport.rect.width, 0.0f);
    // Vertical offsets are negative because y grows upwards from the top anchor.
    m_components.m_content.anchoredPosition = !m_isHorizontal ? new Vector2(0.0f, -m_padding) : new Vector2(m_padding, 0.0f);

    if(m_isHorizontal)
    {
      //Handy code sample: http://answers.unity3d.com/questions/907243/unity-46-ui-scaling-panel-size-based-on-sprites-w.html
      rt.anchorMin = new Vector2(0, rt.anchorMin.y);
      // Clones are instantiated afterwards, so they inherit these start-edge anchors and pivot.
      rt.anchorMax = new Vector2(0, rt.anchorMax.y);
      rt.pivot = new Vector2(0, rt.pivot.y);

      // Only the scroll-axis offset is zeroed. The cross-axis offset from the template is kept for
      // every cell.
      m_anchoredPosition.x = 0.0f;
    }
    else
    {
      rt.anchorMin = new Vector2(rt.anchorMin.x, 1);
      rt.anchorMax = new Vector2(rt.anchorMax.x, 1);
      rt.pivot = new Vector2(rt.pivot.x, 1);

      m_anchoredPosition.y = 0.0f;
    }
    // Cells cover the viewport plus a buffer on each side. Each cell is counted with twice the
    // spacing: an 800 viewport with 100 wide items and spacing 10 gives round(800 / 120) = 7, plus
    // 2 * 1 buffer = 9 cells.
    m_itemCount = m_advanced.m_itemBuffer * 2 + Mathf.RoundToInt((!m_isHorizontal ? m_components.m_viewport.rect.height / (m_itemHeight + (m_spacing * 2.0f))
      : m_components.m_viewport.rect.width / (m_itemWidth + (m_spacing * 2.0f))));
    // At least three cells are kept so the deck always has a cell on each side of the first one.
    if(m_itemCount < 3)
      m_itemCount = 3;
  }

  /// <summary>
  /// Calculates the scaling of the items from the viewport size and the requested scaling mode.
  /// </summary>
  private void ApplyItemScaling()
  {
    if(m_itemScalingMode != ItemScalingMode.None)
    {
      //Enforce a sensible scale.
      if(m_scaleItemsToFit < k_smallestFit)
      {
        // Changing the mode field here turns scaling off for every later build of this component,
        // not only the current one.
        Debug.LogWarning("Target item scale too small! <b>" + m_scaleItemsToFit.ToString("#0.0") + " < " + k_smallestFit + "</b>\nItem scaling disabled!");
        m_itemScalingMode = ItemScalingMode.None;
      }
      else if(m_scaleItemsToFit > k_largestFit)
      {
        Debug.LogWarning("Target item scale too large! <b>" + m_scaleItemsToFit + " > " + k_largestFit + "</b>\nItem scaling disabled!");
        m_itemScalingMode = ItemScalingMode.None;
      }

      // Target length of one item along the scroll axis: an 800 viewport fitting 3.5 items with
      // spacing 10 gives 800 / 3.5 - 10 = 218.57.
      float targetWidthOrHeight = (m_viewportSize / m_scaleItemsToFit) - m_spacing;

      //If the scaling mode is still valid make sure items aren't too small as well.
      if(m_itemScalingMode != ItemScalingMode.None && targetWidthOrHeight < k_smallestItem)
      {
        // E.g. a 100 viewport fitting 10 items with spacing 10 leaves 100 / 10 - 10 = 0, below the
        // 5 pixel minimum.
        Debug.LogWarning("Unable to fit items due to item spacing!\nItem scaling disabled!");
        m_itemScalingMode = ItemScalingMode.None;
      }

      //Apply the requested scaling mode.
      switch(m_itemScalingMode)
      {
        case ItemScalingMode.KeepAspectRatio:

          if(m_isHorizontal)
          {
            // Factor from the template size to the target, e.g. 218.57 / 100 = 2.19. Both axes
            // share it, so the aspect ratio holds.
            m_sizeDeltaX = targetWidthOrHeight / m_itemWidth;
            m_sizeDeltaY = m_sizeDeltaX;
          }
          else
          {
            m_sizeDeltaY = targetWidthOrHeight / m_itemHeight;
            m_sizeDeltaX = m_sizeDeltaY;
          }
          break;

        case ItemScalingMode.BreakAspectRatio:

          // Only the scrolling axis is resized. The other factor stays at 1.
          if(m_isHorizontal)
            m_sizeDeltaX = targetWidthOrHeight / m_itemWidth;
          else
            m_sizeDeltaY = targetWidthOrHeight / m_itemHeight;
          break;

        case ItemScalingMode.Scale:

          // Scale mode leaves sizeDelta alone and puts the whole factor into localScale.
          if(m_isHorizontal)
            m_scale = targetWidthOrHeight / m_itemWidth;
          else
            m_scale = targetWidthOrHeight / m_itemHeight;
          break;
      }
    }

    // After scaling update the cached item size.
    m_itemWidth *= m_sizeDeltaX * m_scale;
    // The cached size includes both the sizeDelta factors and the uniform scale. Only one of them
    // differs from 1 in any mode, so 100 * 2.19 * 1 = 218.57. The clip distances in CheckWrapping
    // use these cached values.
    m_itemHeight *= m_sizeDeltaY * m_scale;
  }

  /// <summary>
  /// This method creates the clones which will be bound to our data items.
  /// If the number of items for the data does not exceed the number of clones they will be disabled and hidden.
  /// </summary>
  private void CreateItems()
  {
    if(m_itemTemplate == null)
      return;

    GameObject item = m_itemTemplate.gameObject;
    List<ZalnoviaScrollerItem> unclipped, backClipped, frontClipped;
    unclipped = new List<ZalnoviaScrollerItem>();
    backClipped = new List<ZalnoviaScrollerItem>();
    frontClipped = new List<ZalnoviaScrollerItem>();
    for(int i = 0; i < m_itemCount; i++)
    {
      // Cache all of the common components for each item.
      GameObject go = Instantiate<GameObject>(item, m_components.m_content);
      RectTransform rt = go.GetComponent<RectTransform>();
      ZalnoviaScrollerItem si = go.GetComponent<ZalnoviaScrollerItem>();
      go.name = string.Format("{0} - Item {1}", gameObject.name, i);

      // Apply some size scaling to the item template if requested.
      if(m_itemScalingMode != ItemScalingMode.None)
      {
        // Clones are resized one by one. The template itself keeps its original size.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x * m_sizeDeltaX, rt.sizeDelta.y * m_sizeDeltaY);
        rt.localScale = new Vector3(m_scale, m_scale, m_scale);
      }

      si.SetDimensionChangedCallback(OnItemDimensionsChanged);
      si.SetExpandCallback(OnItemExpaned);
      si.SetSelectCallback(OnItemSelected);

      // Cells start with consecutive indexes 0 to count - 1 before the rebuild lays them out.
      SetItemIndex(si, i);

      //Position each item.
      if(i == 0)
      {
        rt.anchoredPosition = m_anchoredPosition;
        unclipped.Add(si);
      }
      else
        backClipped.Add(si);
    }

    //Peform a deck rebuild to give items their start position.
    RebuildScroller(unclipped, backClipped, frontClipped);

    //Check how the item count compares to the total scroller size.
    CheckItemCount();

    //Template items are ONLY templates. They should never be seen or scrolled.
    item.SetActive(false);
  }

  /// <summary>
  /// This method prepares the scroller for dragging and records the start position.
  /// </summary>
  private void StartDrag()
  {
    //Prevent dragging while auto-scrolling.
    if(m_isAutoScrolling)
      return;
    //Reset drag distance and save the mouse position.
    m_totalDragDistance = 0.0f;
    m_lastMousePosition = MousePosition;
    m_isDragging = true;
    // A manual drag ends the clamping from Snap.
    m_isFocusMovement = false;
  }

  /// <summary>
  /// This method cancels active dragging and reenables interactions with the content.
  /// </summary>
  private void StopDrag()
  {
    // Also runs when no drag is active but the content still ignores clicks, so a cancelled drag
    // always restores raycasts, except during autoscroll.
    if(m_isDragging || (m_contentGroup != null && !m_contentGroup.blocksRaycasts))
    {
      if(!m_isAutoScrolling && m_contentGroup != null)
        m_contentGroup.blocksRaycasts = true;
      m_isDragging = false;
    }
  }

  /// <summary>
  /// Prepares auto-scrolling.  Flags are reset to ensure that only the autoscroll process is driving the scroller.
  /// </summary>
  private void StartAutoScroll()
  {
    // The content stops taking clicks for the whole autoscroll.
    m_isAutoScrolling = true;
    m_isDragging = false;
    m_isFocusMovement = false;
    m_hasTargetItem = false;
    if(m_contentGroup != null)
      m_contentGroup.blocksRaycasts = false;
    m_targetItem = null;
  }

  /// <summary>
  /// <para>Stops and cleans up the autoscroll process.</para>
  /// <para>The content can be interacted with again, focus flags are reset, and scroll speed is zeroed out.</para>
  /// </summary>
  private void StopAutoScroll()
  {
    m_isAutoScrolling = false;
    m_isDragging = false;
    m_isFocusMovement = false;
    m_hasTargetItem = false;
    if(m_contentGroup != null)
      m_contentGroup.blocksRaycasts = true;
    m_targetItem = null;
    // Zeroing the speed keeps inertia from coasting on after the target is reached.
    m_scrollSpeed = 0.0f;
  }

  /// <summary>
  /// This is the method that detects user input.
  /// </summary>
  private void UpdateInput()
  {
    if(Input.GetMouseButtonDown(0))
    {
      // Check that the input occured on this scroller.
      if(DoesRaycastHitThisCanvas())
        StartDrag();
    }

    // Scroll with a Mouse Scrollwheel if one is supplied.
    float axis = Input.GetAxis(k_scrollWheelAxis);
    if(Mathf.Abs(axis) > 0.0f && !m_isAutoScrolling)
    {
      //Make sure that we have scrolled into our content (or that we are still moving from a previous scroll).
      Vector2 localPostion = MousePosition;
      RectTransform referenceArea = !m_doesOverrideHitZone ? m_components.m_viewport : m_advanced.m_overrideHitZone;
      // A scroller still moving faster than 1 keeps taking wheel input even when the pointer has
      // left the hit area.
      if(Mathf.Abs(m_scrollSpeed) > 1.0f || RectTransformUtility.RectangleContainsScreenPoint(referenceArea, localPostion))
      {
        //Reset the deceleration timer and apply the wheel motion directly.
        m_scrollWheelTimer = Time.unscaledTime + k_smallestFit;
        // For 0.1 seconds after a wheel tick (the timer reuses k_smallestFit) UpdateForces applies
        // no inertia motion. The wheel delta below moves the content directly instead. Vertical is
        // negated so wheel-up scrolls toward the top.
        if(m_isHorizontal)
          Drag(axis * m_advanced.m_scrollWheelSensitivity);
        else
          Drag(-axis * m_advanced.m_scrollWheelSensitivity);
      }
    }

    if(Input.GetMouseButtonUp(0))
      StopDrag();
  }

  /// <summary>
  /// This method handles any updates that occur during the dragging process and Autoscroll.
  /// </summary>
  private void UpdateDrag()
  {
    // Prevent dragging while autoscrolling towards a target.
    if(m_isAutoScrolling)
    {
      UpdateAutoScroll();
      return;
    }

    // Get the current mouse position and keep track of how far the mouse has traveled along with the current scroll speed.
    if(m_isDragging)
    {
      Vector3 mp = MousePosition;
      Vector3 delta = mp - m_lastMousePosition;
      m_lastMousePosition = mp;
      float drag = (m_isHorizontal ? delta.x : delta.y) * m_advanced.m_scrollSensitivity;
      // Speed in units per second from this frame's motion: 12 in 0.016 s gives 750. This is what
      // inertia coasts on after release.
      m_scrollSpeed = drag / Time.unscaledDeltaTime;
      // Once the accumulated drag passes the threshold (40 by default), the content stops taking
      // clicks until StopDrag restores them.
      m_totalDragDistance += Mathf.Abs(drag);

      // Allow buttons to be pressed normally in places where the player only touches the scroller, but scroll the content if they pull it a long way.
      if(m_contentGroup != null && m_contentGroup.blocksRaycasts && m_totalDragDistance > m_advanced.m_dragDisableThreshold)
        m_contentGroup.blocksRaycasts = false;

      Drag(drag);
    }
  }

  /// <summary>
  /// This method handles autoscrolling to a specific item within the deck.
  /// </summary>
  private void UpdateAutoScroll()
  {
    //Determine a direction to scroll in, and at the end apply the appropriate forces.
    bool shouldStop = false;
    float scrollDirection = 0.0f;

    int index = Mathf.FloorToInt(m_autoScrollTarget);
    // The first two branches apply only while the cell list is in ascending order (last index
    // above first), meaning the deck does not wrap inside the visible cells.
    float scrollForce = m_advanced.m_autoscroll.m_autoscrollForce;
    // If the first item's index is higher than the target then we need to scroll in the negative direction; and indexes may loop.
    if(m_itemList[0].Index > index && m_itemList[m_itemCount-1].Index > m_itemList[0].Index)
    {
      if(m_isHorizontal)
        scrollDirection = 1;
      else
        scrollDirection = -1;
      // Indexes can loop around the ends. Detect this and reverse the scroll direction when it occurs.
      if(m_isLooped)
      {
        int lastIndex = m_itemList[m_itemCount-1].Index;
        // Compares the direct distance with the distance around the wrap. With 100 items, a target
        // of 5 and a last index of 95: 90 > 100 - 95 + 5 = 10, so the direction flips and the
        // scroll goes through the wrap.
        if(lastIndex - index > m_numberOfItems - lastIndex + index)
          scrollDirection *= -1;
      }
      float distance = Mathf.Abs(m_itemList[0].Index * 1f - m_autoScrollTarget);
      // Targets further than the threshold from the deck jump there with Snap instead of
      // scrolling. A threshold of 0 never teleports.
      if(distance > m_advanced.m_autoscroll.m_autoscrollTeleportThresh && m_advanced.m_autoscroll.m_autoscrollTeleportThresh > 0)
      {
        StopAutoScroll();
        Snap(m_autoScrollTarget);
        return;
      }
    }
    // If the last item's index is lower than the target then we need to scroll in the positive direction; and the index may loop.
    else if(m_itemList[m_itemCount-1].Index < index && m_itemList[0].Index < m_itemList[m_itemCount-1].Index)
    {
      if(m_isHorizontal)
        scrollDirection = -1;
      else
        scrollDirection = 1;
      // Indexes can loop around the ends. Detect this and reverse the scroll direction when it occurs.
      if(m_isLooped)
      {
        int lastIndex = m_itemList[m_itemCount-1].Index;
        // E.g. with 100 items, a target of 95 and a last index of 8: 87 > 8 + 100 - 95 = 13, so
        // the scroll runs backwards through index 0.
        if(index - lastIndex > lastIndex + m_numberOfItems - index)
          scrollDirection *= -1;
      }
      float distance = Mathf.Abs(m_itemList[m_itemCount-1].Index * 1f - m_autoScrollTarget);
      if(distance > m_advanced.m_autoscroll.m_autoscrollTeleportThresh && m_advanced.m_autoscroll.m_autoscrollTeleportThresh > 0)
      {
        StopAutoScroll();
        Snap(m_autoScrollTarget);
        return;
      }
    }
    //Otherwise the target may be among the current items.
    else
    {
      //If we are changing our target item.
      if(m_hasTargetItem && index != m_targetItem.Index)
      {
        // The target changed while scrolling, so the cached item is dropped and searched for
        // again.
        m_hasTargetItem = false;
        m_targetItem = null;
      }

      //First try and find the target item.
      if(!m_hasTargetItem)
      {
        for(int i = 0; i < m_itemCount; i++)
        {
          if(m_itemList[i].Index == index)
          {
            m_targetItem = m_itemList[i];
            m_hasTargetItem = true;
            break;
          }
        }
      }

      //If we havent't found the item yet we need to guess at the scroll direction.
      if(!m_hasTargetItem)
      {
        if(m_isLooped)
        {
          if(m_isHorizontal)
            scrollDirection = -1;
          else
            scrollDirection = 1;
          // The target is not among the cells and the visible indexes wrap, so the direction is
          // guessed from whether the target lies in the upper half of the deck.
          if(index > m_numberOfItems / 2)
            scrollDirection *= -1;
        }
        else
        {
          Debug.LogError("Unable to reach autoscroll target!");
          StopAutoScroll();
          return;
        }
      }

      //When we have found the item we want to scroll to we can fine tune how we approach it.
      if(m_hasTargetItem)
      {
        RectTransform targetRT = m_targetItem.RectTransform;
        float viewportSurfaceBound = 0.0f;
        float viewportTargetBound = 0.0f;

        if(m_isHorizontal)
        {
          viewportSurfaceBound = m_components.m_viewport.rect.width * 0.5f;
          viewportTargetBound = targetRT.localScale.x + targetRT.anchoredPosition.x + m_components.m_content.anchoredPosition.x + targetRT.rect.width * 0.5f;
        }
        else
        {
          viewportSurfaceBound = -m_components.m_viewport.rect.height * 0.5f;
          viewportTargetBound = (targetRT.anchoredPosition.y) + m_components.m_content.anchoredPosition.y - targetRT.rect.height * 0.5f;
        }

        // We want to determine the total scroll distance, then decelerate towards our destination.
        float distance = viewportSurfaceBound - viewportTargetBound;
        // Force fades linearly inside the near limit: 50 pixels from the target with a limit of
        // 100 gives 0.5. The force is halved and the speed loses 0.2 * 0.5 = 10% this frame.
        float cutoffForceStep = Mathf.Clamp01(Mathf.Abs(distance / m_advanced.m_autoscroll.m_autoscrollNearLimit));
        scrollForce *= cutoffForceStep;
        m_scrollSpeed -= m_scrollSpeed * m_advanced.m_autoscroll.m_autoscrollNearDamping * (1 - cutoffForceStep);

        // Determine which direction to scroll in.
        scrollDirection = Mathf.Sign(distance);

        // We need to stop moving once we have gotten close enough to our destination.
        if(Mathf.Abs(distance) < 1.0f && Mathf.Abs(m_scrollSpeed) < 1.0f)
          shouldStop = true;
      }
    }

    //Check whether we have already tried to scroll past the end.
    m_scrollSpeed += scrollForce * scrollDirection * Time.unscaledDeltaTime;
    // The bound flags come from the previous frame's CheckBounds, because Update runs UpdateDrag
    // before CheckBounds. Pushing further into an end that is already hit ends the autoscroll.
    if(m_isHorizontal)
    {
      if(scrollDirection <= 0f && m_hitMaxBounds)
        shouldStop = true;
      else if(scrollDirection > 0f && m_hitMinBounds)
        shouldStop = true;
    }
    else
    {
      if(scrollDirection > 0f && m_hitMaxBounds)
        shouldStop = true;
      else if(scrollDirection <= 0f && m_hitMinBounds)
        shouldStop = true;
    }

    //Apply the final motion.
    float drag = m_scrollSpeed * Time.unscaledDeltaTime;
    // The speed is integrated from the force each frame, so approach speed grows until the near
    // limit damps it.
    Drag(drag);

    //If we have reached our destination finish off the auto-scrolling sequence.
    if(shouldStop)
      StopAutoScroll();
  }

  /// <summary>
  /// This method is called after drag inputs are processed.  This is where inertia and elasticity are applied.
  /// </summary>
  private void UpdateForces()
  {
    //If we have inertia then we need to coast until we are standing still.
    if(m_advanced.m_inertia && !m_isDragging)
    {
      //Decelerate if we are still moving.
      float absSpeed = Mathf.Abs(m_scrollSpeed);
      float absElastic = Mathf.Abs(m_elasticForce);
      // Below 1 pixel per second of speed and elastic force the content counts as at rest and no
      // motion is applied.
      if(absSpeed > 1.0f || absElastic > 1.0f)
      {
        //Decelerate.
        float speed = m_scrollSpeed - m_scrollSpeed * m_advanced.m_decelerationRate * 0.25f;
        //Never let deceleration reverse the direction.
        if(m_scrollSpeed > 0)
        {
          if(speed <= 0)
            speed = 0;
        }
        else
        {
          if(speed >= 0)
            speed = 0;
        }
        // Each frame keeps 1 - 0.135 * 0.25 of the speed, e.g. 1000 becomes 966.25. The decay is
        // per frame, so it depends on frame rate. The clamp above stops a large rate from
        // reversing the direction.
        m_scrollSpeed = speed;
        //Don't apply the motion while the scroll wheel timer is running.
        if(Time.unscaledTime > m_scrollWheelTimer)
        {
          // The elastic force from the last CheckBounds is added to the coasting speed here.
          // Without inertia, or while dragging, it is never applied.
          float drag = (m_scrollSpeed + m_elasticForce) * Time.unscaledDeltaTime;
          Drag(drag);
        }
      }
    }
  }
  #endregion

  #region Interactions

  /// <summary>
  /// Moves the content along the scrolling axis.
  /// </summary>
  /// <param name="amount"></param>
  private void Drag(float amount)
  {
    // This calls the content transform's own Translate, not the plane-distance scaled Translate
    // method below.
    Vector3 delta = !m_isHorizontal ? new Vector3(0.0f, amount, 0.0f) : new Vector3(amount, 0.0f, 0.0f);
    m_components.m_content.Translate(delta);
  }

  /// <summary>
  /// This method moves the content, scaling the motion by the canvas plane distance when the canvas uses a camera.
  /// </summary>
  /// <param name="delta">The distance to move from the current position.</param>
  private void Translate(Vector3 delta)
  {
    // For camera canvases the delta is divided by the plane distance: with a plane distance of 100
    // a correction of 20 becomes 0.2.
    if(m_hasGraphic && m_graphic.canvas != null && m_graphic.canvas.worldCamera != null)
      delta *= 1.0f / m_graphic.canvas.planeDistance;
    m_components.m_content.Translate(delta);
  }

  /// <summary>
  /// This property represents the current mouse position, converted into world space when the canvas uses a camera.
  /// </summary>
  private Vector3 MousePosition
  {
    get
    {
      Vector3 position = Input.mousePosition;

      if(m_hasGraphic && m_graphic.canvas != null && m_graphic.canvas.worldCamera != null)
      {
        // Setting z to the plane distance makes ScreenToWorldPoint land on the canvas plane.
        position.z = m_graphic.canvas.planeDistance;
        position = m_graphic.canvas.worldCamera.ScreenToWorldPoint(position);
      }
      return position;
    }
  }

  /// <summary>
  /// This method keeps the content within its bounds according to the movement type, computes the elastic force,
  /// and rezeroes the content once it has moved too far.
  /// </summary>
  private void CheckBounds()
  {
    //Reset bounds flags and compute elastic forces.
    m_hitMinBounds = false;
    m_hitMaxBounds = false;
    ScrollRect.MovementType movementType = m_advanced.m_movementType;
    // Focus movement from Snap always clamps, whatever movement type is set.
    if(m_isFocusMovement)
      movementType = ScrollRect.MovementType.Clamped;
    m_elasticForce = 0.0f;
    // Bounds only exist for non-looped, restricted decks that have cells.
    if(!m_isLooped && movementType != ScrollRect.MovementType.Unrestricted && m_itemList.Count > 0)
    {
      ZalnoviaScrollerItem sct = m_itemList[0];
      RectTransform sctRect = sct.RectTransform;
      // The start bound is checked only while the first cell shows index 0.
      if(sct.Index <= 0)
      {
        if(m_isHorizontal)
        {
          // Left edge of the first cell relative to the viewport: pivot-relative xMin 0, cell at 0
          // and content at 30 give 30. With padding 10, diff is -20.
          float pos = ((sctRect.rect.xMin * sctRect.localScale.x) + sctRect.anchoredPosition.x + m_components.m_content.anchoredPosition.x);
          float diff = m_padding - pos;
          if(pos > m_padding)
          {
            m_hitMinBounds = true;
            if(movementType == ScrollRect.MovementType.Clamped)
            {
              Translate(new Vector3(diff, 0.0f, 0.0f));
              m_scrollSpeed = 0.0f;
            }
            else if(movementType == ScrollRect.MovementType.Elastic)
            {
              // Overshoot beyond the elastic buffer is cut back hard. Inside it, the spring force
              // is diff times the constant: -20 * 10 = -200.
              if(diff < -m_advanced.m_elasticBuffer)
              {
                Translate(new Vector3(diff + m_advanced.m_elasticBuffer, 0.0f, 0.0f));
                m_scrollSpeed = 0.0f;
              }
              m_elasticForce = m_advanced.m_elasticConstant * diff;
            }
          }
        }
        else
        {
          float pos = ((sctRect.rect.yMax * sctRect.localScale.y) + sctRect.anchoredPosition.y + m_components.m_content.anchoredPosition.y);
          // Vertical mirror of the start check: the top edge must stay at or above -padding.
          float diff = -m_padding - pos;
          if(pos < -m_padding)
          {
            m_hitMinBounds = true;
            if(movementType == ScrollRect.MovementType.Clamped)
            {
              Translate(new Vector3(0.0f, diff, 0.0f));
              m_scrollSpeed = 0.0f;
            }
            else if(movementType == ScrollRect.MovementType.Elastic)
            {
              if(diff > m_advanced.m_elasticBuffer)
              {
                Translate(new Vector3(0.0f, diff - m_advanced.m_elasticBuffer, 0.0f));
                m_scrollSpeed = 0.0f;
              }
              m_elasticForce = m_advanced.m_elasticConstant * diff;
            }
          }
        }
      }

      sct = m_itemList[m_itemCount - 1];
      // With more cells than items the last item's cell sits at position numberOfItems - 1, not at
      // the end of the list.
      if(m_itemCount > m_numberOfItems)
        sct = m_itemList[m_numberOfItems - 1];
      sctRect = sct.RectTransform;
      // The end bound applies only while cells do not exceed items plus the buffer. Otherwise the
      // whole deck fits and is pinned below.
      if(m_itemCount <= m_numberOfItems + m_advanced.m_itemBuffer)
      {
        if(sct.Index >= m_numberOfItems - 1)
        {
          if(m_isHorizontal)
          {
            float pos = (sctRect.rect.xMax * sctRect.localScale.x) + sctRect.anchoredPosition.x + m_components.m_content.anchoredPosition.x;
            // The right edge of the last item must reach the viewport width less padding.
            float len = m_components.m_viewport.rect.width - m_padding;
            float diff = len - pos;
            if(pos < len)
            {
              m_hitMaxBounds = true;
              if(movementType == ScrollRect.MovementType.Clamped)
              {
                Translate(new Vector3(diff, 0.0f, 0.0f));
                m_scrollSpeed = 0.0f;
              }
              else if(movementType == ScrollRect.MovementType.Elastic)
              {
                if(diff > m_advanced.m_elasticBuffer)
                {
                  Translate(new Vector3(diff - m_advanced.m_elasticBuffer, 0.0f, 0.0f));
                  m_scrollSpeed = 0.0f;
                }
                m_elasticForce = m_advanced.m_elasticConstant * diff;
              }
            }
          }
          else
          {
            float pos = ((sctRect.rect.yMin * sctRect.localScale.y) + sctRect.anchoredPosition.y + m_components.m_content.anchoredPosition.y);
            float len = -m_components.m_viewport.rect.height + m_padding;
            float diff = len - pos;
            if(pos > len)
            {
              m_hitMaxBounds = true;
              if(movementType == ScrollRect.MovementType.Clamped)
              {
                Translate(new Vector3(0.0f, diff, 0.0f));
                m_scrollSpeed = 0.0f;
              }
              else if(movementType == ScrollRect.MovementType.Elastic)
              {
                if(diff < -m_advanced.m_elasticBuffer)
                {
                  Translate(new Vector3(0.0f, diff + m_advanced.m_elasticBuffer, 0.0f));
                  m_scrollSpeed = 0.0f;
                }
                m_elasticForce = m_advanced.m_elasticConstant * diff;
              }
            }
          }
        }
      }
      else
      {
        //Flag both ends when showing all of the items.
        m_hitMinBounds = true;
        // All items are shown, so both ends count as reached, which stops any autoscroll in either
        // direction.
        m_hitMaxBounds = true;

        //Snap to the index zero location.
        if(m_isHorizontal)
          m_components.m_content.anchoredPosition = new Vector2(m_padding, 0.0f);
        else
          m_components.m_content.anchoredPosition = new Vector2(0.0f, -m_padding);
        //Cease all inertia.
        m_scrollSpeed = 0.0f;
      }
    }

    // Rezeroing is skipped while autoscrolling.
    if(!m_isAutoScrolling)
    {
      // The content can slide infinitely in either direction, so to avoid precision loss it is rezeroed once it gets too far away.
      if(m_isHorizontal)
      {
        // E.g. content at 32800 moves by -32768 to 32 while every cell moves by +32768, so nothing
        // shifts on screen and the content coordinates stay small.
        if(m_components.m_content.anchoredPosition.x > k_rezeroThreshold)
          RezeroTranslate(new Vector3(-k_rezeroThreshold, 0.0f, 0.0f));
        else if(m_components.m_content.anchoredPosition.x < -k_rezeroThreshold)
          RezeroTranslate(new Vector3(k_rezeroThreshold, 0.0f, 0.0f));
      }
      else
      {
        if(m_components.m_content.anchoredPosition.y > k_rezeroThreshold)
          RezeroTranslate(new Vector3(0.0f, -k_rezeroThreshold, 0.0f));
        else if(m_components.m_content.anchoredPosition.y < -k_rezeroThreshold)
          RezeroTranslate(new Vector3(0.0f, k_rezeroThreshold, 0.0f));
      }
    }
  }

  /// <summary>
  /// This method detects when a wrap needs to occur and then also performs cycling once we detect that we are out of bounds.
  /// </summary>
  private void CheckWrapping()
  {
    ZalnoviaScrollerItem item = null;
    RectTransform itemRect = null;

    //Prepare collections to hold items that need to be repositioned between the front, unclipped, and back segments of the deck.
    List<ZalnoviaScrollerItem> backClipped = new List<ZalnoviaScrollerItem>();
    List<ZalnoviaScrollerItem> frontClipped = new List<ZalnoviaScrollerItem>();
    List<ZalnoviaScrollerItem> unclipped = new List<ZalnoviaScrollerItem>();

    //Set a flag if a rebuild becomes necessary.
    bool needsRebuild = false;

    //Start by copying all of the items into the unclipped collection.
    for(int i = 0; i < m_itemCount; i++)
      unclipped.Add(m_itemList[i]);

    //Consider the horizontal case.
    if(m_isHorizontal)
    {
      // This is the point on the left hand side past which we want to clip items.
      float backClip = -(m_itemWidth * (m_advanced.m_itemBuffer - 0.5f)) - (m_spacing * m_advanced.m_itemBuffer);
      // This is the point on the right hand side past which we want to clip items.
      float frontClip = m_components.m_viewport.rect.width + (m_itemWidth * (m_advanced.m_itemBuffer - 0.5f));
      // Clip lines lie half an item beyond the buffer: with buffer 1, width 100 and spacing 10,
      // backClip = -50 - 10 = -60 and frontClip = viewport width + 50.
      for(int i = 0; i < unclipped.Count; i++)
      {
        item = unclipped[i];
        itemRect = item.RectTransform;
        // In both branches posX holds the cell's low edge and posY its high edge along the scroll
        // axis.
        float posX = itemRect.rect.xMin * itemRect.localScale.x + itemRect.anchoredPosition.x + m_components.m_content.anchoredPosition.x;
        float posY = itemRect.rect.xMax * itemRect.localScale.x + itemRect.anchoredPosition.x + m_components.m_content.anchoredPosition.x;
        //Include a scroll speed check so that we don't get stuck shifting items back and forth.
        if(m_scrollSpeed <= 0.0f && posY < backClip)
        {
          // Cells are clipped only in the direction of motion. A non-looped deck stops recycling
          // once the last index is already present.
          if(m_isLooped || unclipped[unclipped.Count - 1].Index < m_numberOfItems - 1)
          {
            unclipped.RemoveAt(i);
            backClipped.Add(item);
            needsRebuild = true;
            // Removal shifts the list, so the same position is read again.
            i--;
            // A cell moved to the back is not checked against the front clip as well.
            continue;
          }
        }
        // -0f equals 0, so this is the same as a non-negative speed check.
        if(m_scrollSpeed >= -0f && posX > frontClip)
        {
          if(m_isLooped || unclipped[0].Index > 0)
          {
            unclipped.RemoveAt(i);
            frontClipped.Add(item);
            needsRebuild = true;
            i--;
          }
        }
      }
    }
    //Consider the vertical case.
    else
    {
      // This is the point on the bottom past which we want to clip items.
      float backClip = -m_components.m_viewport.rect.height - (m_itemHeight * (m_advanced.m_itemBuffer - 0.5f)) - (m_spacing * m_advanced.m_itemBuffer);
      // This is the point on the top past which we want to clip items.
      float frontClip = (m_itemHeight * (m_advanced.m_itemBuffer - 0.5f)) + (m_spacing * m_advanced.m_itemBuffer);
      // Vertically a 600 viewport with 100 high items, buffer 1 and spacing 10 gives backClip =
      // -600 - 50 - 10 = -660 and frontClip = 50 + 10 = 60.
      for(int i = 0; i < unclipped.Count; i++)
      {
        item = unclipped[i];
        itemRect = item.RectTransform;
        float posX = itemRect.rect.yMin * itemRect.localScale.y + itemRect.anchoredPosition.y + m_components.m_content.anchoredPosition.y;
        float posY = itemRect.rect.yMax * itemRect.localScale.y + itemRect.anchoredPosition.y + m_components.m_content.anchoredPosition.y;
        //Include a scroll speed check so that we don't get stuck shifting items back and forth.
        if(m_scrollSpeed <= 0.0f && posY < backClip)
        {
          // Vertically, cells that fall below the bottom go to the front list, which
          // RebuildScroller places above the first cell.
          if(m_isLooped || unclipped[0].Index > 0)
          {
            unclipped.RemoveAt(i);
            frontClipped.Add(item);
            needsRebuild = true;
            i--;
            continue;
          }
        }
        if(m_scrollSpeed >= 0f && posX > frontClip)
        {
          if(m_isLooped || unclipped[unclipped.Count - 1].Index < m_numberOfItems - 1)
          {
            unclipped.RemoveAt(i);
            backClipped.Add(item);
            needsRebuild = true;
            i--;
          }
        }
      }
    }

    // We need to perform a rebuild only if something was moved around in the deck, and the deck still contains items.
    if(needsRebuild)
    {
      // If every cell was clipped at once, as after a large jump, no anchor cell is left, so the
      // deck is rebuilt from the last safe index.
      if(unclipped.Count > 0)
        RebuildScroller(unclipped, backClipped, frontClipped);
      else
        ResetToLastSafeIndex();
    }
  }

  /// <summary>
  /// This method moves the content and the items by opposite amounts so that nothing changes on screen.
  /// </summary>
  /// <param name="correction">The shift to correct the content and items by.</param>
  private void RezeroTranslate(Vector3 correction)
  {
    //Move the content by the correction and the items by its opposite.
    m_components.m_content.Translate(correction);
    for(int i = 0; i < m_itemCount; i++)
      m_itemList[i].RectTransform.Translate(-correction);
  }

  /// <summary>
  /// This is a method for restoring the deck to a normal viewing position starting at the last safe index.
  /// </summary>
  private void ResetToLastSafeIndex()
  {
    // The content returns to zero, not to the padding offset used elsewhere.
    m_components.m_content.anchoredPosition = Vector2.zero;

    List<ZalnoviaScrollerItem> unclipped = new List<ZalnoviaScrollerItem>();
    List<ZalnoviaScrollerItem> backClipped = new List<ZalnoviaScrollerItem>();
    List<ZalnoviaScrollerItem> frontClipped = new List<ZalnoviaScrollerItem>();

    for(int i = 0; i < m_itemCount; i++)
    {
      ZalnoviaScrollerItem item = m_itemList[i];
      RectTransform rt = item.RectTransform;
      SetItemIndex(item, m_lastSafeIndex + i);

      //Position each item.
      if(i == 0)
      {
        rt.anchoredPosition = m_anchoredPosition;
        unclipped.Add(item);
      }
      else
        backClipped.Add(item);
    }

    //Peform a deck rebuild to give items their start position.
    RebuildScroller(unclipped, frontClipped, backClipped);
  }

  /// <summary>
  /// This method is at the core of the scroller movement.  The item list is kept sorted from first to last, and clipped items
  /// are moved to the other end of the list and repositioned.
  /// </summary>
  /// <param name="unclipped">The list of all unclipped items.</param>
  /// <param name="backClipped">Items that will be placed after the last unclipped item.</param>
  /// <param name="frontClipped">Items that will be placed before the first unclipped item.</param>
  private void RebuildScroller(List<ZalnoviaScrollerItem> unclipped, List<ZalnoviaScrollerItem> backClipped, List<ZalnoviaScrollerItem> frontClipped)
  {
    int i = 0;
    if(!m_isLooped)
    {
      //Sanity check indexes.
      for(i = 0; i < frontClipped.Count; i++)
      {
        // Without looping, front cells that would get a negative index go to the back instead.
        // With a first index of 0, every front cell moves.
        if(unclipped[0].Index - i - 1 < 0)
        {
          backClipped.Add(frontClipped[i]);
          frontClipped.RemoveAt(i);
          i--;
        }
      }

      for(int w = 0; w < backClipped.Count; w++)
      {
        // E.g. 10 items, last index 8 and three back cells: only one can take index 9, and the
        // others move to the front list.
        if(unclipped[unclipped.Count - 1].Index + w + 1 >= m_numberOfItems)
        {
          frontClipped.Add(backClipped[w]);
          backClipped.RemoveAt(w);
          w--;
        }
      }
    }

    //Move each front clipped item to the first slot.
    int frontCount = frontClipped.Count;
    // Each front cell is inserted before the current first cell with index first - 1, one at a
    // time, so the indexes fall in order.
    for(int k = 0; k < frontCount; k++)
    {
      RectTransform first = frontClipped[0].RectTransform;
      RectTransform current = unclipped[0].RectTransform;
      // Looped decks wrap below zero, e.g. index -1 becomes 9 with 10 items. Non-looped decks use
      // 0, which is expected only when there are more cells than items.
      int bIndex = unclipped[0].Index - 1;
      if(bIndex < 0)
      {
        if(m_isLooped)
          bIndex += m_numberOfItems;
        else
        {
          if(m_numberOfItems >= m_itemCount)
            Debug.LogError("Bad index detected!");
          bIndex = 0;
        }
      }
      SetItemIndex(frontClipped[0], bIndex);
      // Cell pivots are on the start edge, so a cell placed in front moves back by its own scaled
      // size plus spacing.
      if(m_isHorizontal)
        first.anchoredPosition = new Vector2(current.anchoredPosition.x - first.rect.width * first.localScale.x - m_spacing, m_anchoredPosition.y);
      else
        first.anchoredPosition = new Vector2(m_anchoredPosition.x, current.anchoredPosition.y + first.rect.height * first.localScale.y + m_spacing);
      unclipped.Insert(0, frontClipped[0]);
      frontClipped.RemoveAt(0);
    }

    //Move each back clipped item to the last slot.
    int backCount = backClipped.Count;
    for(int k = 0; k < backCount; k++)
    {
      RectTransform first = backClipped[0].RectTransform;
      RectTransform current = unclipped[unclipped.Count - 1].RectTransform;
      // Back cells get last + 1, wrapping past the end in looped decks: 9 + 1 becomes 0 with 10
      // items.
      int fIndex = unclipped[unclipped.Count - 1].Index + 1;
      if(fIndex >= m_numberOfItems)
      {
        if(m_isLooped)
          fIndex -= m_numberOfItems;
        else
        {
          Debug.LogError("Bad index detected!");
          fIndex = m_numberOfItems - 1;
        }
      }
      SetItemIndex(backClipped[0], fIndex);
      // A cell placed behind moves forward by the previous last cell's size, scaled by the placed
      // cell's scale. All clones share the same scale.
      if(m_isHorizontal)
        first.anchoredPosition = new Vector2(current.anchoredPosition.x + (current.rect.width * first.localScale.x) + m_spacing, m_anchoredPosition.y);
      else
        first.anchoredPosition = new Vector2(m_anchoredPosition.x, current.anchoredPosition.y - current.rect.height * first.localScale.y - m_spacing);

      unclipped.Add(backClipped[0]);
      backClipped.RemoveAt(0);
    }

    // The passed unclipped list becomes the live cell list, so callers must not reuse it
    // afterwards.
    m_itemList = unclipped;
    // The first index is kept so ResetToLastSafeIndex can rebuild from here.
    m_lastSafeIndex = m_itemList[0].Index;
  }

  /// <summary>
  /// In the event that the clone count is larger than the deck itself we need to disable clones and reposition the remaining items.
  /// </summary>
  private void CheckItemCount()
  {
    // The count is taken from the existing cells. Changing ItemCount never creates or destroys
    // cells.
    m_itemCount = m_itemList.Count;
    for(int i = 0; i < m_itemCount; i++)
    {
      // Surplus cells are hidden by list position: 5 items with 9 cells hide positions 5 to 8.
      if(i >= m_numberOfItems)
        m_itemList[i].gameObject.SetActive(false);
      else if(!m_itemList[i].gameObject.activeSelf)
        m_itemList[i].gameObject.SetActive(true);
    }

    // The deck is short when there are fewer items than cells. Update then skips input, forces and
    // wrapping entirely.
    m_isShort = m_numberOfItems < m_itemCount;

    if(m_isShort)
    {
      m_components.m_content.anchoredPosition = !m_isHorizontal ? new Vector2(0.0f, -m_padding) : new Vector2(m_padding, 0.0f);

      //Lay out the items in order starting from the first index.
      float refactor = 0.0f;
      float size = 0f;
      for(int i = 0; i < m_itemList.Count; i++)
      {
        // Short decks are re-indexed by list position, so the hidden surplus cells are always the
        // last ones.
        m_itemList[i].Index = i;
        m_itemList[i].RectTransform.anchoredPosition = !m_isHorizontal ? new Vector2(m_anchoredPosition.x, refactor) : new Vector2(refactor, m_anchoredPosition.y);
        // Running offset along the scroll axis using unscaled rect sizes: three items 100 wide
        // with spacing 10 sit at x = 0, 110 and 220, and the offset ends at 330. Vertical decks
        // run the same way with negative values.
        refactor = m_isHorizontal ? m_itemList[i].RectTransform.anchoredPosition.x + m_itemList[i].RectTransform.rect.width + m_spacing : m_itemList[i].RectTransform.anchoredPosition.y - m_itemList[i].RectTransform.rect.height - m_spacing;
        // Only active cells extend the measured length, which drops the trailing spacing. The
        // example above gives 330 - 10 = 320, or -330 + 10 = -320 vertically.
        if(m_itemList[i].gameObject.activeSelf)
          size = refactor - (!m_isHorizontal ? -m_spacing : m_spacing);
      }

      //If the items don't fit within the viewport the deck is not short after all.
      if(size > m_viewportSize - m_padding || size < -m_viewportSize + m_padding)
      {
        // The laid-out deck would reach past the viewport less padding (790 for an 800 viewport
        // with padding 10), so it scrolls normally and the cell count becomes the item count.
        m_isShort = false;
        m_itemCount = m_numberOfItems;
      }

      //Apply the short alignment.
      if(m_isShort)
      {
        switch(m_advanced.m_shortAlignment)
        {
          case ShortAlignment.LeftOrTop:
            break;

          case ShortAlignment.Middle:

            // Horizontally the deck is centred: a 320 wide deck in an 800 viewport gives x = 400 -
            // 160 = 240.
            m_components.m_content.anchoredPosition = !m_isHorizontal ? new Vector2(0.0f, (size / 2.0f) - (m_viewportSize / 2.0f)) : new Vector2(-(size / 2.0f) + (m_viewportSize / 2.0f), 0.0f);
            break;

          case ShortAlignment.RightOrBottom:

            // Horizontally the deck ends at the far padding: 800 - 10 - 320 = 470.
            m_components.m_content.anchoredPosition = !m_isHorizontal ? new Vector2(0.0f, size - m_viewportSize + m_padding) : new Vector2(-size + m_viewportSize - m_padding, 0.0f);
            break;
        }
      }
    }
  }

  /// <summary>
  /// While an item is expanding we keep moving the content so that the item stays inside the viewport.
  /// Once the expansion time has passed the item is released.
  /// </summary>
  private void CheckExpandingItemBounds()
  {
    // Once the expansion time has passed, the item is no longer kept in view.
    if(Time.unscaledTime > m_expansionTimer)
    {
      m_expandingItem = null;
      m_hasExpandingItem = false;
    }
    else
    {
      RectTransform rt = m_expandingItem.RectTransform;
      if(m_isHorizontal)
      {
        float minBound = 0.0f;
        float maxBound = m_components.m_viewport.rect.width;
        float itemMin = rt.rect.xMin * rt.localScale.x + rt.anchoredPosition.x + m_components.m_content.anchoredPosition.x;
        float itemMax = rt.rect.xMax * rt.localScale.x + rt.anchoredPosition.x + m_components.m_content.anchoredPosition.x;
        // The content moves only by the overshoot. The start edge wins if the item is larger than
        // the viewport.
        if(itemMin < minBound)
          Drag(minBound - itemMin);
        else if(itemMax > maxBound)
          Drag(maxBound - itemMax);
      }
      else
      {
        float minBound = -m_components.m_viewport.rect.height;
        float maxBound = 0.0f;
        float itemMin = rt.rect.yMin * rt.localScale.y + rt.anchoredPosition.y + m_components.m_content.anchoredPosition.y;
        float itemMax = rt.rect.yMax * rt.localScale.y + rt.anchoredPosition.y + m_components.m_content.anchoredPosition.y;
        if(itemMin < minBound)
          Drag(minBound - itemMin);
        else if(itemMax > maxBound)
          Drag(maxBound - itemMax);
      }
    }
  }
  #endregion

  #region Item Callbacks

  /// <summary>
  /// When an item changes size we reposition all items after it
  /// (below in vertical mode or right in horizontal mode) to accomodate for the changed height or width.
  /// </summary>
  /// <param name="item">The item that has its dimensions changed.</param>
  private void OnItemDimensionsChanged(ZalnoviaScrollerItem item)
  {
    //Find where this item is in the list.
    int index = -1;
    // The last cell is excluded because it has no following cell to move.
    for(int i = 0; i < m_itemCount - 1; i++)
    {
      if(m_itemList[i] == item)
      {
        index = i;
        break;
      }
    }

    //If we got a valid index move all following items to accommodate for its new size.
    if(index >= 0)
    {
      RectTransform current = item.RectTransform;
      RectTransform next = m_itemList[index + 1].RectTransform;
      RectTransform previous = null;
      if(m_isHorizontal)
        for(int i = index + 1; i < m_itemCount; i++)
        {
          previous = m_itemList[i - 1].RectTransform;
          // Following cells are laid out from the unscaled rect width plus spacing.
          m_itemList[i].RectTransform.anchoredPosition = new Vector2(previous.anchoredPosition.x + previous.rect.width + m_spacing, m_anchoredPosition.y);
        }
      else
        for(int i = index + 1; i < m_itemCount; i++)
        {
          previous = m_itemList[i - 1].RectTransform;
          m_itemList[i].RectTransform.anchoredPosition = new Vector2(m_anchoredPosition.x, previous.anchoredPosition.y - previous.rect.height - m_spacing);
        }
    }
  }

  /// <summary>
  /// When an item expands we collapse all other items (unless multiple expansions are allowed),
  /// and register the expanding item for its timer-updated bounds check.
  /// </summary>
  /// <param name="item">The expanding item.</param>
  private void OnItemExpaned(ZalnoviaScrollerItem item)
  {
    for(int i = 0; i < m_itemCount; i++)
    {
      if(m_itemList[i] != item)
      {
        // Other items collapse only when multiple expansions are off.
        if(!m_advanced.m_allowMultipleExpaned)
          m_itemList[i].Expand(false);
      }
      //Detect whether an expansion time is set and enable it if so.
      else if(m_advanced.m_itemExpansionTime > 0.0f)
      {
        // The bounds tracking only runs when an expansion time above zero is set.
        m_expandingItem = m_itemList[i];
        m_hasExpandingItem = true;
        m_expansionTimer = Time.unscaledTime + m_advanced.m_itemExpansionTime;
      }
    }
  }

  /// <summary>
  /// When a new item index is selected we need to deselect all other items.
  /// </summary>
  /// <param name="index">The selected item's index.</param>
  private void OnItemSelected(int index)
  {
    // The stored index is set first. If no cell carries it yet, it stays selected, and
    // SetItemIndex selects the cell once it takes that index.
    m_selectedIndex = index;
    for(int i = 0; i < m_itemCount; i++)
    {
      //Deselect all other items.
      if(m_itemList[i].Index != index)
      {
        // Every other cell is deselected. If the matching cell reports itself unselected, the
        // selection is cleared to -1.
        m_itemList[i].Select(false, true);
      }
      //Clear the selection if the target item is not selected.
      else if(!m_itemList[i].IsSelected)
        m_selectedIndex = -1;
    }
  }
  #endregion

  #region Masking

  [SerializeField]
  private bool m_isMasked;

  /// <summary>
  /// This method moves the content between the mask and the viewport and enables or disables the mask accordingly.
  /// </summary>
  private void CheckMask()
  {
    // Nothing happens unless content, mask and viewport are all assigned.
    if(m_components.m_content != null && m_components.m_maskRect != null && m_components.m_viewport != null)
      //The IsMasked flag doesn't match the current parenting we need to invert our content's parent settings.
      if((m_isMasked && m_components.m_content.parent != m_components.m_maskRect) || (!m_isMasked && m_components.m_content.parent == m_components.m_maskRect))
      {
        m_components.m_content.SetParent(m_isMasked ? m_components.m_maskRect : m_components.m_viewport);
        // A RectMask2D is preferred. A Mask is toggled only when no RectMask2D is present.
        RectMask2D MaskRect2D = m_components.m_maskRect.GetComponent<RectMask2D>();
        if(MaskRect2D != null)
          MaskRect2D.enabled = m_isMasked;
        else
        {
          var Mask = m_components.m_maskRect.GetComponent<Mask>();
          if(Mask != null) Mask.enabled = m_isMasked;
        }
      }
  }
  #endregion

  #region Coroutines

  /// <summary>
  /// This is the coroutine that is used if a developer enables the wait until end of frame setting.
  /// </summary>
  private IEnumerator SetupNextFrame()
  {
    // Waiting for the end of the frame lets layout components settle the viewport size before it
    // is measured.
    yield return new WaitForEndOfFrame();
    Setup();
  }

  /// <summary>
  /// The rebuild next frame coroutine destroys the items and builds the scroller again after the viewport changed.
  /// </summary>
  private IEnumerator RebuildNextFrame()
  {
    // Clearing the setup flag at once idles Update and lets the later Setup run again.
    m_isSetup = false;

    m_expandingItem = null;
    m_hasExpandingItem = false;

    m_scrollSpeed = 0.0f;
    m_elasticForce = 0.0f;

    // Waiting for the end of the frame lets layout settle before cells are measured again.
    yield return new WaitForEndOfFrame();
    Debug.LogWarning(gameObject.FullPath() + "\nScroll Rect Dimensions have changed! Destroying and resetting the item list.\nThis is expensive! Size changes should be done before the Scroll Rect is enabled.");
    //Destroy and clear items.
    int N = m_itemList.Count;
    for(int i = 0; i < N; i++)
    {
      // Always removes the head entry, N times. Object.Destroy takes effect only at the end of the
      // frame.
      Object.Destroy(m_itemList[0].gameObject);
      m_itemList.RemoveAt(0);
    }
    m_itemList.Clear();

    // Setup measures the viewport again and recreates the cells.
    Setup();
  }
  #endregion

  /// <summary>
  /// The components that make up the scroller.
  /// </summary>
  [System.Serializable]
  public class ScrollerComponentsBlock
  {
    /// <summary>
    /// This is the visible area of the scroller.
    /// </summary>
    public RectTransform m_viewport;

    /// <summary>
    /// This is the mask object that the content is parented to while the scroller is masked.
    /// </summary>
    public RectTransform m_maskRect;

    /// <summary>
    /// This is the content that holds our spawned items. We translate this object to scroll.
    /// </summary>
    public RectTransform m_content;

    /// <summary>
    /// Creates an empty block.
    /// </summary>
    public ScrollerComponentsBlock()
    {
    }

    /// <summary>
    /// A second constructor allowing us to build a block based on the passed in values.
    /// </summary>
    /// <param name="viewport">The viewport RectTransform.</param>
    /// <param name="mask">The mask RectTransform.</param>
    /// <param name="content">The content RectTransform.</param>
    public ScrollerComponentsBlock(RectTransform viewport, RectTransform mask, RectTransform content)
    {
      m_viewport = viewport;
      m_maskRect = mask;
      m_content = content;
    }
  }

  /// <summary>
  /// <para>This is a collection of settings that are intended for advanced users.</para>
  /// </summary>
  [System.Serializable]
  public class ScrollerAdvancedBlock
  {
    /// <summary>The index of the item to focus on when built.</summary>
    public float m_startPosition;

    /// <summary>
    /// If this is enabled the scroller is reset to its starting focus when it is enabled again.
    /// </summary>
    public bool m_resetFocusOnEnable;

    /// <summary>Do we support multiple items being expanded at the same time?</summary>
    public bool m_allowMultipleExpaned;

    /// <summary>
    /// An optional area that is used instead of the viewport to detect drags and scroll wheel input.
    /// </summary>
    public RectTransform m_overrideHitZone;

    /// <summary>
    /// When the deck is too short to fill the viewport this setting determines how the content is aligned.
    /// </summary>
    public ShortAlignment m_shortAlignment;

    /// <summary>
    /// This is the number of items that are kept outside of the viewport on either side.
    /// </summary>
    [Range(1, 10)]
    [Tooltip("This is the number of items drawn outside of the scroll rect on either side. Increasing this number makes the scroller more expensive to draw but gives you more frames to dynamically load content before an item becomes visible. NOTE: You may also want to set a higher item padding if you are using dynamically resized items")]
    public int m_itemBuffer = 1;

    /// <summary>
    /// This setting determines how far the scroller needs to be dragged before the content stops blocking raycasts.
    /// </summary>
    [Tooltip("Once the scroller has been dragged this distance the content canvas group will stop blocking raycasts. This is in order to prevent users from accidentally activating buttons when they try to scroll. Buttons become enabled again when the scroller is released.")]
    [Range(1, 250)]
    public float m_dragDisableThreshold = 40.0f;

    /// <summary>
    /// This is the movement type that the scroller uses. It is a copy of the Scroll Rect's Movement Type property.
    /// Clamped will prevent the content from moving past its ends.  Elastic will let the content move past its ends but pull it back.
    /// Unrestricted will allow the content to be placed anywhere.
    /// </summary>
    public ScrollRect.MovementType m_movementType = ScrollRect.MovementType.Elastic;

    /// <summary>
    /// This is the distance the scroller will allow you to elastically scroll past its ends.
    /// </summary>
    public float m_elasticBuffer = 150.0f;

    /// <summary>
    /// This is the factor that turns the distance past an end into the elastic force that pulls the content back.
    /// </summary>
    public float m_elasticConstant = 10.0f;

    /// <summary>
    /// If inertia is enabled the content keeps moving after a drag and coasts to a stop.
    /// </summary>
    public bool m_inertia = true;

    /// <summary>
    /// This is a scaling factor applied to the decelerating motion of the scroll view.  Setting it low makes the trailoff longer.  Setting it high makes it stop faster.
    /// </summary>
    public float m_decelerationRate = 0.135f;

    /// <summary>This is a sensitivity modifier for dragging the scroll view.</summary>
    public float m_scrollSensitivity = 1.0f;

    /// <summary>
    /// This is the mouse wheel scrolling sensitivity.
    /// </summary>
    public float m_scrollWheelSensitivity = 20.0f;

    /// <summary>
    /// Whether the scroller is built at the end of the first frame instead of in Start.
    /// </summary>
    [Tooltip("Enabling this flag will make the startup slightly slower but it can fix common issues caused by Content Size Fitters and other scripts that might change the dimensions of the scroll area on awake.")]
    public bool m_setupAtEndOfFrame = true;

    /// <summary>
    /// This is how long the scroll rect keeps an expanding item fully within the viewport.
    /// </summary>
    [Tooltip("This is the amount of time that the scroll rect will auto-scroll to ensure that an expanding item remains fully within the viewport.")]
    public float m_itemExpansionTime = 0.5f;

    /// <summary>
    /// The index of the item that is selected when the scroller starts. A negative value selects nothing.
    /// </summary>
    public int m_selectedIndex = -1;

    /// <summary>
    /// The settings that control autoscrolling.
    /// </summary>
    public AutoscrollBlock m_autoscroll = new AutoscrollBlock();
  }

  /// <summary>
  /// The Autoscroll block stores options that are used to control how we scroll when autoscrolling.
  /// </summary>
  [System.Serializable]
  public class AutoscrollBlock
  {
    /// <summary>
    /// The force used to accelerate towards the autoscroll target.
    /// </summary>
    [Tooltip("This determines how quickly the scroller accelerates and moves towards the target. This forces decreases once we are \"Near\" to the target")]
    [Range(100.0f, 100000.0f)]
    public float m_autoscrollForce = 5000.0f;

    /// <summary>
    /// If we are this close the scroller is considered "Near" and we apply extra damping to coast to a stop at this point instead of shooting past it.
    /// </summary>
    [Tooltip("If we are less than this number of pixels away then we consider ourselves \"Near\" the target.")]
    [Range(10.0f, 400.0f)]
    public float m_autoscrollNearLimit = 100.0f;

    /// <summary>
    /// The extra damping applied to the scroll speed when we are near the target.
    /// </summary>
    [Tooltip("If we are \"Near\" the target then this extra damping force is applied to the scroll speed.")]
    [Range(0.05f, 1.0f)]
    public float m_autoscrollNearDamping = 0.2f;

    /// <summary>
    /// If the autoscroll target is at least this many items away the scroller snaps to it instead. Zero disables snapping.
    /// </summary>
    [Tooltip("If an autoscroll target is this distance (or greater) from either end of the item buffer then the scroller will snap the focus to that point. Setting this value to zero disables the snapping.")]
    [Range(0, 400)]
    public int m_autoscrollTeleportThresh = 100;
  }
}
