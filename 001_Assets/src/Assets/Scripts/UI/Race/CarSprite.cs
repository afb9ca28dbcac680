/*
 * Keeps a car's race sprite, optional rank label and selection highlight in step with the car it
 * is bound to. SetCar stores the car, hides the visuals, colours the sprite by team and subscribes
 * this instance to a static event, so ShowAll toggles every bound instance at once. Each frame,
 * Update recomputes the draw order from rank and role, and in race mode it refreshes the rank text
 * and highlight. SetCar must run first, because those paths read the car without a null check.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using QuaroLia;

[RequireComponent(typeof(ClientCar))]
public class CarSprite : MonoBehaviour
{
    [SerializeField] protected SpriteRenderer  m_raceSprite;
    [SerializeField] protected ZalnoviaImage      m_selectedHighlight;

    [Header("Rank")]
    [SerializeField] protected GameObject      m_rankParent;
    [SerializeField] protected ZalnoviaText       m_rankText;

    // Private members
    private ClientCar m_clientCar;
    private Vector3 m_rankRotation;
    /// <summary>
    /// Shared by all instances; subscribing ShowSprites binds the two-argument overload, so each
    /// call carries a yaw.
    /// </summary>
    private static Action<bool, float> onToggleAll;

    // Properties
    public bool isVisible { get { return m_raceSprite.enabled; } }

    // --------------------------------------------------------------- Unity Hooks

    private void Awake()
    {
    }

    public void SetCar(ClientCar clientCar)
    {
        m_clientCar = clientCar;

        if (m_rankParent != null)
        {
            m_rankParent.SetActive(true);
        }

        m_rankRotation = new Vector3(90, 0, 0);

        ShowSprites(false);
        setSpriteColor();

        // double subscription guard
        onToggleAll -= ShowSprites;
        onToggleAll += ShowSprites;
    }

    private void OnDestroy()
    {
        // Removes this instance from the static event so a destroyed component is no longer
        // invoked.
        onToggleAll -= ShowSprites;
    }
    
    public void ShowSprites( bool show )
    {
        // A safety car stays hidden while the race says it is off the track, whatever show asks
        // for.
        if (m_clientCar != null && Game.Race != null && m_clientCar.IsSafetyCar && !Game.Race.IsSafetyCarOnTrack)
        {
            show = false;
        }

        m_raceSprite.enabled = show;
        
        if (m_rankText != null)
        {
            m_rankText.enabled = show;
        }

        if (m_selectedHighlight != null)
        {
            m_selectedHighlight.enabled = show;
        }
    }

    public void ShowSprites( bool show, float yaw )
    {
        ShowSprites(show);

        // C# keeps the sign of %, so a yaw of 270 gives 90 and a yaw of -90 stays -90.
        if (m_rankText != null && m_rankText.canvas != null)
        {
            // amend view angle to align with HUD
            m_rankRotation.y = yaw % 180;
            
            // fix rotation to avoid doing it in update loop
            m_rankText.canvas.transform.eulerAngles = m_rankRotation;
        }

    }
    
    public void Update()
    {
        setSpriteOrder();

        if( Game.RaceMode == RaceMode.Race )
        {
            if (m_selectedHighlight != null)
            {
                // The highlight shows only on a local player's car whose driver index is the
                // selected one.
                m_selectedHighlight.gameObject.SetActive(m_clientCar.IsLocalPlayer && m_clientCar.DriverIndex == RaceManager.SelectedDriver);
            }
        
            if (m_rankText != null)
            {
                m_rankText.text = m_clientCar.RaceRank.ToString("N0");
            }
        }
    }

    /// <summary>
    /// Put the sprite of the leading car at the front of all others
    /// and rank the other cars accordingly.
    /// </summary>
    private void setSpriteOrder()
    {
        // no op
        if (Game.RaceMode == RaceMode.None) { return; }
        
        int numCars = Game.Race.Track.NumCars;
        // With 10 cars, rank 1 gives 18 and rank 10 gives 0. Local cars add 30 and rivals add 20.
        // Even steps leave the odd slot for the rank text, which is drawn at CarOrder + 1.
        int CarOrder = (numCars - m_clientCar.RaceRank) * 2;

        if (m_clientCar.IsLocalPlayer)
        {
            CarOrder += numCars * 3;
        }

        if (m_clientCar.IsRival)
        {
            CarOrder += numCars * 2;
        }

        m_raceSprite.sortingOrder = CarOrder;

        if (m_rankText != null)
        {
            m_rankText.canvas.sortingOrder = (CarOrder + 1);
        }
    }

    // -------------------------------------------------------------------------

    private void setSpriteColor()
    {
        m_raceSprite.color = Game.Palette.TeamColor(m_clientCar);

        if (m_rankText != null)
        {
            // Light team colours get black text and dark ones get white, so the rank stays
            // readable.
            if (m_raceSprite.color.grayscale > 0.5f)
            {
                m_rankText.color = Color.black;
            }
            else
            {
                m_rankText.color = Color.white;
            }
        }
    }

    public static void ShowAll(bool show, float yaw = 0.0f)
    {
        if (onToggleAll != null)
        {
            onToggleAll.Invoke(show, yaw);
        }
    }
}
