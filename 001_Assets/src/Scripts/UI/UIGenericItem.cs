/*
 * Binds named values to UI elements set up in the inspector. Set searches the field bindings and
 * then the animation bindings, and updates the first entry with a matching Id in each list. An id
 * can therefore drive one text or image binding and one animator bool at once. Set logs a warning
 * and returns false when neither list has the id.
 */
using System;
using UnityEngine;

public class UIGenericItem : MonoBehaviour
{
    //---------------------------------------------------------------------
    // Properties
    //---------------------------------------------------------------------

    [SerializeField]
    FieldBinding[] m_boundFields = new FieldBinding[0];

    [SerializeField]
    AnimationBinding[] m_boundAnimations = new AnimationBinding[0];

    //---------------------------------------------------------------------
    // Publics
    //---------------------------------------------------------------------

    public bool Set(string id, object value)
    {
        bool success = false;
        // Only the first field binding with a matching Id is updated; the break skips any later
        // duplicates.
        foreach (FieldBinding field in m_boundFields)
        {
            if (field.Id == id)
            {
                field.Show(value, gameObject);
                success = true;
                break;
            }
        }

        foreach (AnimationBinding field in m_boundAnimations)
        {
            if (field.Id == id)
            {
                // The value is unboxed to bool, so passing any other type for an animation id
                // throws an InvalidCastException.
                field.Show((bool)value, gameObject);
                success = true;
                break;
            }
        }

        if (!success)
        {
            Debug.LogWarning("Trying to set an unbound item: " + id);
        }

        return success;
    }

    //---------------------------------------------------------------------
    // Privates / Protected
    //---------------------------------------------------------------------

    [Serializable]
    public class FieldBinding
    {
        public string Id;
        public string TextFormat;
        public ZalnoviaText Text;
        public ZalnoviaTextPro TextPro;
        public ZalnoviaImage Image;

        public void Show(object value, GameObject context = null)
        {
            // assign default format
            if (string.IsNullOrEmpty(TextFormat))
            {
                // The default is written back into the field, so later calls find "{0}" already
                // set.
                TextFormat = "{0}";
            }

            if (Text != null)
            {
                // The format is applied to both text components when both are assigned. For
                // example, a format of "x{0}" with value 3 gives "x3".
                Text.text = string.Format(TextFormat, value);
            }
                        
            if (TextPro != null)
            {
                TextPro.text = string.Format(TextFormat, value);
            }

            if (Image != null)
            {
                // The image branch accepts a Sprite directly, or a Texture2D or a Resources path,
                // which are wrapped in a new sprite; any other value only logs a warning.
                if (value is Sprite)
                {
                    Image.sprite = value as Sprite;
                }
                else if (value is Texture2D)
                {
                    Texture2D tex = value as Texture2D;
                    // A new sprite covering the whole texture with a centre pivot is created on
                    // every call.
                    Image.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.one * 0.5f);
                }
                else if (value is string)
                {
                    string path = value.ToString();
                    // The string is used as a path under a Resources folder; the cast gives null
                    // if nothing is found or the asset is not a Texture2D.
                    Texture2D tex = (Resources.Load(path)) as Texture2D;
                    if (tex != null)
                    {
                        Image.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.one * 0.5f);
                    }
                    else
                    {
                        Debug.LogWarning("Trying to load a missing texture: " + path, context);
                    }
                }
                else if (value == null)
                {
                    Debug.LogWarning("NULL value provided for Binding item: " + Id, context);
                }
                else
                {
                    Debug.LogWarning("Wrong type provided for Binding item [" + Id + "]: " + value.GetType(), context);
                }
            }
        }
    }
    
    [Serializable]
    public class AnimationBinding
    {
        public string Id;
        public Animator Animator;
        public string BoolName;

        public void Show(bool value, GameObject context = null)
        {
            if(Animator != null)
            {
                // Sets the animator bool named BoolName to the value; BoolName must match a
                // parameter in the animator.
                Animator.SetBool(BoolName, value);
            }
            else
            {
                Debug.LogWarning("No Animator attached to bound animation: " + Id, context);
            }
        }
    }
}
