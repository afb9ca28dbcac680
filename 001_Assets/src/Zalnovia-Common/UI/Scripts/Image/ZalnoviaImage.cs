using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaImage : Image
{
}
