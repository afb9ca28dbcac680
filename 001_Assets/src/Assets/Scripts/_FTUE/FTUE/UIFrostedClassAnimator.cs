/*
 * Drives a frosted-glass effect from Value in the 0 to 1 range. Without a UIScreenShotBlur, it
 * copies Value into the image material's _Value whenever Value changes. With one, the image is
 * hidden and the blur component is enabled while Value is above zero, capturing one blur each time
 * Value rises from zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFrostedClassAnimator : MonoBehaviour
{
    [Range(0, 1)]
    public float Value;

    public bool DoesUseScreenshotBlur { get; protected set; }

    private ZalnoviaImage image;
    private float previousValue;

    private UIScreenShotBlur screenshotBlur;
    private bool didTakeScreenshotBlur;

    private void Awake()
    {
        screenshotBlur = GetComponent<UIScreenShotBlur>();
        image = GetComponent<ZalnoviaImage>();
        // Copying the material keeps _Value changes from reaching other images that share the
        // original.
        image.material = new Material(image.material);
        previousValue = Value;
        image.material.SetFloat("_Value", Value);

        if (screenshotBlur != null)
        {
            screenshotBlur.enabled = false;
            DoesUseScreenshotBlur = true;
            image.enabled = false;
        }
    }

    private void Update()
    {
        if (DoesUseScreenshotBlur)
        {
            if (!didTakeScreenshotBlur && Value > 0)
            {
                didTakeScreenshotBlur = true;
                screenshotBlur.CaptureBlur();
            }
            else if (didTakeScreenshotBlur && Mathf.Approximately(Value, 0))
            {
                didTakeScreenshotBlur = false;
            }

            screenshotBlur.enabled = Value > 0f;
        }
        else if (!Mathf.Approximately(Value, previousValue))
        {
            previousValue = Value;
            image.material.SetFloat("_Value", Value);
        }
    }
}
