/*
 * Empty MonoBehaviour that imports ExtensionMethods but has no fields or behaviour.
 */
using UnityEngine;

using ExtensionMethods;

public class PackageGlob : MonoBehaviour
{
}
