using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using Zalnovia.Backend;
using Zalnovia.Player;

namespace Tests.Client
{
    // The profile popup, localised texts, audio volumes and the connection popups, on a game booted through the frame loop.
    public class ProfileTests : IDisposable
    {
        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N"));
        private readonly int m_port = Loopback.FreePort();
        private readonly TextWriter m_console = Console.Out;

        public ProfileTests()
        {
            EngineHost.Reset();
            ReturningPlayer.SaveWithTutorialDone(m_dataFolder);
        }

        public void Dispose()
        {
            EngineHost.InternetReachable = true;
            Console.SetOut(m_console);
            Environment.SetEnvironmentVariable("UNITY_APP_VERSION", null);
            Environment.SetEnvironmentVariable(BackendServer.k_minAppVersionVariable, null);
            EngineHost.Reset();
            try { Directory.Delete(m_dataFolder, true); } catch (IOException) { }
        }

        internal static T Open<T>() where T : Component
        {
            T found = UnityEngine.Object.FindObjectOfType<T>();
            Assert.True(found != null, typeof(T).Name + " is not open:\n" + PlayerHost.DescribeScreen());
            return found;
        }

        internal static string TextAt(Component root, string path)
        {
            Transform t = root.transform.Find(path);
            Assert.True(t != null, path);
            UnityEngine.UI.Text text = t.GetComponent<UnityEngine.UI.Text>();
            return text != null ? text.text : t.GetComponent<TMPro.TMP_Text>().text;
        }

        [Fact]
        public void ProfilePopupRenamesTheTeamAndChangesTheAvatarOnThePlayerBarInEnglish()
        {
            using (PlayerHost host = PlayerHost.Start(m_dataFolder, m_port, null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                UIPlayerBar bar = Open<UIPlayerBar>();

                host.Press("/ZalnoviaUI/PlayerBar(Clone)/Canvas/Picture");
                host.RunUntilIdle(10f);
                UIPlayerProfilePopup popup = Open<UIPlayerProfilePopup>();
                Assert.Equal(LanguageCode.EN, ZalnoviaCore.GetSystemLanguageCode());
                Assert.Equal("PROFILE", TextAt(popup, "Canvas/Title"));
                Assert.Equal(Save.Current.m_playerName, TextAt(popup, "Canvas/Info/Name"));

                host.Type("/ZalnoviaUI/PlayerProfilePopup(Clone)/Canvas/Name", "Team Rocket");
                host.Press("/ZalnoviaUI/PlayerProfilePopup(Clone)/Canvas/SaveNameButton");
                host.Press("/ZalnoviaUI/PlayerProfilePopup(Clone)/Canvas/Avatars/Template(Clone)[3]");
                host.RunUntilIdle(10f);

                Assert.Equal("Team Rocket", Save.Current.m_playerName);
                Assert.Equal("Team Rocket", TextAt(bar, "Canvas/TeamName"));
                Sprite avatar = bar.transform.Find("Canvas/Picture").GetComponent<ZalnoviaImage>().sprite;
                Assert.Equal("Flag", avatar.name);
                Assert.Same(avatar, popup.transform.Find("Canvas/Picture").GetComponent<ZalnoviaImage>().sprite);
                Assert.Empty(EngineHost.Exceptions);
            }
        }

        [Fact]
        public void AMissingKeyShowsItsNameWhereAKnownOneShowsItsText()
        {
            using (PlayerHost host = PlayerHost.Start(m_dataFolder, m_port, null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                ZalnoviaText text = new GameObject("Label").AddComponent<ZalnoviaText>();

                text.LocalisationKey = LocalisationKeys.WTE_TITLE;
                Assert.Equal("WORLD TOUR", text.text);
                Assert.NotEqual(Color.magenta, text.color);

                text.LocalisationKey = LocalisationKeys.GAME_MODE_TOURNAMENT;
                Assert.Equal("GAME_MODE_TOURNAMENT", text.text);
                Assert.Equal(Color.magenta, text.color);
                Assert.Equal("GAME_MODE_TOURNAMENT", Game.Localise(LocalisationKeys.GAME_MODE_TOURNAMENT));

                ZalnoviaTextPro pro = new GameObject("ProLabel").AddComponent<ZalnoviaTextPro>();
                pro.LocalisationKey = LocalisationKeys.GAME_MODE_TOURNAMENT;
                Assert.Equal("GAME_MODE_TOURNAMENT", pro.text);
                pro.LocalisationKey = LocalisationKeys.HOME_WTE_BUTTON;
                Assert.Equal("WORLD TOUR", pro.text);

                LocalisedString localised = new LocalisedString("unlocalised");
                typeof(LocalisedString).GetField("m_isLocalised", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(localised, true);
                LocalisationKeysClass key = (LocalisationKeysClass)typeof(LocalisedString).GetField("m_localisationKey", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(localised);
                key.Value = LocalisationKeys.POPUP_FREE_CRATE_NOT_READY_TEXT;
                Assert.Equal("Your next free crate is ready in 3 hours.", localised.GetValue("3"));
                key.Value = LocalisationKeys.GAME_MODE_TOURNAMENT;
                Assert.Equal("GAME_MODE_TOURNAMENT", localised.Value);
                Assert.Equal("{0} CRATE", Game.Localise(LocalisationKeys.CRATE_TYPE_LABEL));
            }
        }

        [Fact]
        public void AVolumeChangeIsKeptForTheNextSession()
        {
            using (PlayerHost host = PlayerHost.Start(m_dataFolder, m_port, null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                AudioSource music = UnityEngine.Object.FindObjectOfType<ZalnoviaAudioManager>().transform.Find("Music").GetComponent<AudioSource>();
                Assert.Equal("Music_Frontend", music.clip.name);
                Assert.True(music.isPlaying);

                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.RaceCountdownBeep);
                host.RunFor(0.2f);
                Assert.Contains(UnityEngine.Object.FindObjectOfType<AudioChannel>().GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name == "Sfx_CountdownBeep");

                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.SetMusicVolume, -20f);
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.SetSFXVolume, -35f);
                host.RunFor(0.5f);
            }

            EngineHost.Reset();
            typeof(ZalnoviaAudioManager).GetField("m_musicVolume", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 1f);
            typeof(ZalnoviaAudioManager).GetField("m_sfxVolume", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 1f);
            using (PlayerHost host = PlayerHost.Start(m_dataFolder, m_port, null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                Assert.Equal(-20f, ZalnoviaAudioManager.MusicVolume);
                Assert.Equal(-35f, ZalnoviaAudioManager.SFXVolume);
                object settings = typeof(ZalnoviaAudioManager).GetField("m_settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<ZalnoviaAudioManager>());
                AudioMixer mixer = ((ZalnoviaAudioManager.AudioManagerSettings)settings).m_masterMixer;
                Assert.True(mixer.GetFloat("MusicVolume", out float musicLevel));
                Assert.Equal(-20f, musicLevel);
                Assert.True(mixer.GetFloat("SFXVolume", out float sfxLevel));
                Assert.Equal(-35f, sfxLevel);
            }
        }

        [Fact]
        public void OfflinePopupOpensWithoutTheBackendAndClosesBackOnline()
        {
            using (PlayerHost host = PlayerHost.Start(m_dataFolder, m_port, null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());

                // The device loses its network: on this machine, the backend stand-in on loopback
                host.Backend.Stop();
                EngineHost.InternetReachable = false;
                host.RunUntilIdle(10f);
                UIYesNoPopup offline = Open<UIYesNoPopup>();
                Assert.False(Game.IsOnline);
                Assert.Equal("OFFLINE", TextAt(offline, "Canvas/Title"));

                EngineHost.InternetReachable = true;
                host.RunUntilIdle(10f);
                Assert.True(Game.IsOnline);
                Assert.True(offline == null || !offline.IsOpen);
            }
        }

        [Fact]
        public void TheBackendRefusesAnOlderAppVersionsRegistrationAndTheUpgradeRequiredPopupsYesOpensTheStorePage()
        {
            Environment.SetEnvironmentVariable("UNITY_APP_VERSION", "0.9.0");
            Environment.SetEnvironmentVariable(BackendServer.k_minAppVersionVariable, "1.0.0");
            StringWriter output = new StringWriter();
            using (PlayerHost host = PlayerHost.Start(m_dataFolder, m_port, null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                Assert.Equal("UPDATE REQUIRED", TextAt(Open<UIYesNoPopup>(), "Canvas/Title"));
                Console.SetOut(output);
                host.Press("/ZalnoviaUI/YesNoPopup(Clone)/Canvas/ConfirmButton");
                host.RunFor(0.5f);
            }
            Assert.Contains("[OpenURL] market://details?id=com.example.game", output.ToString());
        }
    }
}
