using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaInputField : InputField
{
}
