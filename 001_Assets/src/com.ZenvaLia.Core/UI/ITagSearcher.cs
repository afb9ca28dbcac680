using UnityEngine;

/// <summary>
/// Asks for the UI element tagged with a name (ZalnoviaUIEventCode.FindUITag) and is told where it is.
/// </summary>
public interface ITagSearcher
{
    UITagNames Tag { get; }

    void OnFoundTarget(RectTransform target, string tag);
}
