/*
 * Declares concrete, non-generic subclasses of SerializableEnum, one per enum type. Constructors
 * that take a value route it through the Value setter, which stores both the enum and its string
 * name. Parameterless constructors leave both fields at their defaults unless they assign a value
 * themselves. OptionalOverlayNamesClass extends the overlay wrapper with a serialized state
 * alongside the overlay name.
 */
using UnityEngine;
using System;

/**
 * This file contains subclasses of serializable enums. This is used to search for class-id's in
 * the implementing classes so they can be updated with new versions.
 * 
 * OPTIONAL ENUMS FOR OVERLAYS HAVE BEEN MOVED INTO THEIR OWN CLASS TO AVOID CONFUSION WITH YOUR
 * 'ORDINARY' SERIALIZABLE ENUMS!
 * */

[Serializable]
public class UITagNamesClass : SerializableEnum<UITagNames>
{
    public UITagNamesClass(UITagNames a)
    {
        Value = a;
    }
}
[Serializable]
public class BackActionTypeClass : SerializableEnum<BackActionType>
{
    public BackActionTypeClass(BackActionType a)
    {
        Value = a;
    }
}
[Serializable]
public class ButtonActionTypeClass : SerializableEnum<ButtonActionType>
{
    /// <summary>
    /// The parameterless form assigns None explicitly, so the stored string becomes "None" rather
    /// than staying unset.
    /// </summary>
    public ButtonActionTypeClass()
    {
        Value = ButtonActionType.None;
    }
    public ButtonActionTypeClass(ButtonActionType a)
    {
        Value = a;
    }
}
[Serializable]
public class RapidActionTypeClass : SerializableEnum<RapidActionType>
{
    /// <summary>
    /// Both fields stay at their defaults and the string is unset, so Value returns the enum's
    /// default without parsing.
    /// </summary>
    public RapidActionTypeClass()
    {
    }
}
[Serializable]
public class SoundClipNamesClass : SerializableEnum<SoundClipNames>
{
    public SoundClipNamesClass(SoundClipNames a)
    {
        Value = a;
    }
}
[Serializable]
public class MusicClipNamesClass : SerializableEnum<MusicClipNames>
{
    public MusicClipNamesClass(MusicClipNames a)
    {
        Value = a;
    }
}
[Serializable]
public class AmbientClipNamesClass : SerializableEnum<AmbientClipNames>
{
    public AmbientClipNamesClass(AmbientClipNames a)
    {
        Value = a;
    }
}
[Serializable]
public class ScreenNamesClass : SerializableEnum<ScreenNames>
{
    public ScreenNamesClass()
    {
    }

    public ScreenNamesClass(ScreenNames value)
    {
        Value = value;
    }
}
[Serializable]
public class OverlayNamesClass : SerializableEnum<OverlayNames>
{
    public OverlayNamesClass()
    {
    }
    public OverlayNamesClass(OverlayNames a)
    {
        Value = a;
    }
}
[Serializable]
public class OptionalOverlayNamesClass : OverlayNamesClass
{
    /// <summary>
    /// The per-overlay state carried with the name. A new instance starts at None, the first
    /// member, because the field has no initializer.
    /// </summary>
    public enum StateName
    {
        None,
        Active,
        Disabled,
        ActiveOneShot,
        DisabledOneShot
    }

    [SerializeField]
    private StateName m_state;

    public StateName State
    {
        get { return m_state; }
        set { m_state = value; }
    }

    /// <summary>
    /// Leaves State at its default, None.
    /// </summary>
    public OptionalOverlayNamesClass(OverlayNames a)
    {
        Value = a;
    }
    /// <summary>
    /// Goes through the State property, which only stores the value.
    /// </summary>
    public OptionalOverlayNamesClass(OverlayNames a, StateName state)
    {
        Value = a;
        State = state;
    }
}
[Serializable]
public class PopupNamesClass : SerializableEnum<PopupNames>
{
    public PopupNamesClass()
    {
    }
}
[Serializable]
public class ButtonAnimationNamesClass : SerializableEnum<ButtonAnimationNames>
{
    public ButtonAnimationNamesClass(ButtonAnimationNames a)
    {
        Value = a;
    }
}
[Serializable]
public class ScreenAnimationNamesClass : SerializableEnum<ScreenAnimationNames>
{
    public ScreenAnimationNamesClass(ScreenAnimationNames a)
    {
        Value = a;
    }
}

[Serializable]
public class LocalisationKeysClass : SerializableEnum<LocalisationKeys>
{
    public LocalisationKeysClass()
    {
        Value = LocalisationKeys.None;
    }
    public LocalisationKeysClass(LocalisationKeys a)
    {
        Value = a;
    }
}
