/*
 * Declares an empty property attribute with no data or behaviour of its own.
 */
using UnityEngine;

public class UsableArrayAttribute : PropertyAttribute { }
