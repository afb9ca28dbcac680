/*
 * Runs the race start lights: on transition in it closes popups, resets every light to white and
 * hidden, and subscribes to the race countdown. Each count lights pairs of images and plays a
 * beep, and the handler is removed on transition out.
 */
using QuaroLia;
using ZalnoviaUI.ZalnoviaLeaderboard;
using System;
using UnityEngine;
using UnityEngine.UI;
using static QuaroLia.ClientRace;
using Random = UnityEngine.Random;
using TMPro;
using QuaroLia.Messages;
using ZalnoviaUI;

    public class UICountdownScreen : ZalnoviaScreenBase
    {
        /// <summary>
        /// Number of light pairs; lights is expected to hold two images per pair, since each step
        /// touches i and i+1.
        /// </summary>
        private const int kLights = 5;

        [SerializeField] private ZalnoviaImage[] lights;
        private int currentCount;

        public override void OnWillTransitionIn()
        {
            base.OnWillTransitionIn();
            Game.ScreenManager.CloseAllPopups();

            for(int i = 0; i < lights.Length; i++)
            {
                lights[i].color = Color.white;
                lights[i].gameObject.SetActive(false);
            }
            Game.Race.OnRaceCountDown += OnRaceCountDown;
            Game.Race.TrackData.UnloadQualifying();
        }

        public override void OnWillTransitionOut()
        {
            base.OnWillTransitionOut();
            if(Game.Race != null)
            {
                Game.Race.OnRaceCountDown -= OnRaceCountDown;
            }
        }

        private void OnRaceCountDown(int count)
        {
            // Pairs are lit from the left, with 5 minus count pairs lit and never fewer than zero,
            // e.g. count 3 lights 2 pairs (images 0–3). Lights are only switched on here, so they
            // stay on until the next transition in.
            for(int i = 0; i < lights.Length; i+=2)
            {
                int lightsToActivate = Mathf.Max(kLights - count, 0);
                if(lightsToActivate*2 > i)
                {
                    lights[i].gameObject.SetActive(true);
                    lights[i+1].gameObject.SetActive(true);
                }
            }

            // Count 0 plays the final beep, counts 1 to 4 play the regular beep, and counts of 5
            // or more are silent.
            if(count == 0)
            {
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.RaceCountdownFinalBeep);
            }
            else if (count < kLights)
            {
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.RaceCountdownBeep);
            }
        }
    }
