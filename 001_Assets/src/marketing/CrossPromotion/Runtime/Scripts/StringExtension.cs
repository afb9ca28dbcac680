/*
 * Extension methods that sort URL strings by their file extension.
 */
using UnityEngine;
using System.Text.RegularExpressions;

namespace ElteRex
{
    public static class StringExtensions
    {
        public static bool IsImageURL(this string str)
        {
            // The match ignores case and needs the extension at the very end, so "a.PNG" matches
            // but "a.png?x=1" does not.
            return Regex.IsMatch(str, @"(?i)^.*\.(jpg|gif|png|tga|bmp)$");
        }

        public static bool IsYoutubeURL(this string str)
        {
            return !IsImageURL(str);
        }
    }
}
