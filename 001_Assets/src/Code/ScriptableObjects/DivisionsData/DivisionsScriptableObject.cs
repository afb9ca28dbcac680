/*
 * Divisions asset holding DivisionsData rows plus sheet and worksheet names. It has no Export
 * method.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


[Serializable]
public class Divisions : ScriptableObject
{
    public DivisionsData[] dataArray;

    [HideInInspector]
    [SerializeField]
    public string SheetName = string.Empty;
    [HideInInspector]
    [SerializeField]
    public string WorksheetName = string.Empty;

    /// <summary>
    /// Replaces a null array with an empty one.
    /// </summary>
    void OnEnable()
    {
        if (dataArray == null)
        {
            dataArray = new DivisionsData[0];
        }
    }
}
