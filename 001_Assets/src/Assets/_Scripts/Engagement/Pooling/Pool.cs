/*
 * Empty marker component whose transform holds one type's spare pooled items.
 */
using UnityEngine;

public class Pool : MonoBehaviour
{

}
