/*
 * Marker PropertyAttribute, allowed only on fields, carrying no data itself.
 */
using System;
using UnityEngine;

namespace RoboRyanTron.SearchableEnum
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SearchableEnumAttribute : PropertyAttribute
    {
        public SearchableEnumAttribute() { }
    }
}
