// Stands in for HCP, the Appium automation helper: an object's path is its transform names from the root (with its XPath position among same-named siblings), and a clickable object is an active, interactable click target.
using System.Collections.Generic;
using System.Linq;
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
                int count = 0;
                int position = 0;
                foreach (GameObject sibling in t.parent != null ? t.parent.Cast<Transform>().Select(c => c.gameObject) : EngineHost.RootObjects())
                {
                    if (sibling.name == t.name)
                    {
                        count++;
                        position = sibling == t.gameObject ? count : position;
                    }
                }
                names.Add(count > 1 ? t.name + "[" + position + "]" : t.name);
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
