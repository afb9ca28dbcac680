// Stands in for HCP, the Appium automation helper: an object's path is its transform names from the root, and a clickable object is an active, interactable click target.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HCP
{
    public static class Element
    {
        public static string ConstructXPath(Transform transform)
        {
            List<string> names = new List<string>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                names.Add(t.name);
            }
            names.Reverse();
            return "/" + string.Join("/", names);
        }
    }
}

namespace HCP.Requests
{
    public static class PageSourceRequest
    {
        public static bool IsGameObjectClickable(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }
            for (Transform t = gameObject.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && (!group.interactable || !group.blocksRaycasts))
                {
                    return false;
                }
            }
            foreach (IPointerClickHandler handler in gameObject.GetComponents<IPointerClickHandler>())
            {
                Behaviour behaviour = handler as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                Selectable selectable = handler as Selectable;
                if (selectable == null || selectable.IsInteractable())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
