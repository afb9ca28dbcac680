/*
 * Declares a social manager holding only a private string constant.
 */
using System;
using UnityEngine;

namespace Demo
{
    public class SocialManager : ZalnoviaSingleton<SocialManager>
    {
        private const String k_sGPGSLoginAttempts = "GPGSLoginAttemps";
    }
}
