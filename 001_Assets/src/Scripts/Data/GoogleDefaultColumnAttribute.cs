/*
 * Declares an empty marker attribute that can be placed only on methods.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Method)]
public class GoogleDefaultColumnAttribute : Attribute
{
}
