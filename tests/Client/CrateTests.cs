using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    /// <summary>Crates in the Home screen's slots: unlocking, rushing with cash from the crate info popup, and the reward reveal.</summary>
    public sealed class CrateTests : IDisposable
    {
        private const string k_standardCrate = "a1000000-0000-4000-8000-000000000002";
        private const string k_goldCrate = "a1000000-0000-4000-8000-000000000003";
        private const string k_rushButton = "/ZalnoviaUI/CrateInfoPopup(Clone)/Canvas/RushButton/Button - Purchase(Clone)";

        private readonly HomeBoot m_game = new HomeBoot();

        public void Dispose()
        {
            m_game.Dispose();
        }

        // A crate put in the first free slot by the backend (its debug endpoint), then started unlocking.
        private int AddUnlockingCrate(string crateId)
        {
            BackendAPI.DebugAddCrateRecord(crateId);
            m_game.WaitFor(() => SlotOf(crateId) >= 0);
            int slot = SlotOf(crateId);
            CrateManager.Get.UnlockCrate(CrateManager.Get.GetCrateRecordInSlot(slot));
            m_game.WaitFor(() => CrateManager.Get.GetCrateRecordInSlot(slot).IsUnlocking);
            return slot;
        }

        private static int SlotOf(string crateId)
        {
            return Enumerable.Range(0, CrateManager.k_numSlots).FirstOrDefault(s => CrateManager.Get.GetCrateRecordInSlot(s)?.CrateID == crateId, -1);
        }

        private void AskServer()
        {
            bool answered = false;
            Game.NetworkRequest("api/user/timesync", null, response => answered = true);
            m_game.WaitFor(() => answered);
        }

        private void OpenInfoPopup(int slot)
        {
            m_game.Press("/ZalnoviaUI/HomeScreen(Clone)/Canvas/Crates/CrateSlot" + (slot + 1));
            m_game.WaitFor(() => Game.ScreenManager.IsPopupOpen(PopupNames.CrateInfoPopup) && PlayerHost.IsIdle);
        }

        [Fact]
        public void AnUnlockingCrateOpensOnlyWhenRushedAndShowsItsRewardsOneTapAtATime()
        {
            int slot = AddUnlockingCrate(k_standardCrate);
            CrateRecord crate = CrateManager.Get.GetCrateRecordInSlot(slot);
            int coins = Save.Current.SoftCurrency;
            int cash = Save.Current.PremiumCurrency;

            // Before its timer ends and without rushing, the server keeps it locked (the game shows its server error popup, whose
            // only button restarts the game; it is left open): nothing is shown or granted
            CrateManager.Get.OpenCrate(crate, false);
            m_game.WaitFor(() => Game.ScreenManager.IsPopupOpen(PopupNames.YesNoPopup) && PlayerHost.IsIdle);
            Assert.Contains("409", UnityEngine.Object.FindObjectOfType<UIYesNoPopup>().transform.Find("Canvas/Body").GetComponent<ZalnoviaText>().text);
            AskServer();
            Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.OpenCratePopup));
            Assert.Same(crate, CrateManager.Get.GetCrateRecordInSlot(slot));
            Assert.Equal(coins, Save.Current.SoftCurrency);

            // Rushed from its info popup: the cash is taken, the crate leaves its slot and its rewards land
            UIOpenCratePopup.Data shown = null;
            bool finished = false;
            using (EventRouter.Global.Subscribe((Enum code, object payload) =>
            {
                object[] values = payload as object[];
                if (values != null && values.Length > 1 && values[1] is UIOpenCratePopup.Data)
                {
                    shown = (UIOpenCratePopup.Data)values[1];
                }
            }, ZalnoviaUIEventCode.OpenPopup))
            using (EventRouter.Global.Subscribe(() => finished = true, MultiplayerEventCode.CrateRewardsAnimationFinished))
            {
                OpenInfoPopup(slot);
                int rushCost = crate.RushCost;
                Assert.Equal(18, rushCost);
                m_game.Press(k_rushButton);
                m_game.WaitFor(() => shown != null && Game.ScreenManager.IsPopupOpen(PopupNames.OpenCratePopup) && PlayerHost.IsIdle);

                Assert.Null(CrateManager.Get.GetCrateRecordInSlot(slot));
                Assert.Equal(Crate.Type.Standard, shown.Crate.CrateType);
                int hardReward = shown.Rewards.Where(r => r.RewardType == CrateReward.Type.HardCurrency).Sum(r => r.Amount);
                int softReward = shown.Rewards.Where(r => r.RewardType == CrateReward.Type.SoftCurrency).Sum(r => r.Amount);
                Assert.True(softReward > 0);
                Assert.Equal(cash - rushCost + hardReward, Save.Current.PremiumCurrency);
                Assert.Equal(coins + softReward, Save.Current.SoftCurrency);

                // A tap opens it and shows the first reward, each tap the next one, and the tap after the last closes it
                UIOpenCratePopup popup = UnityEngine.Object.FindObjectOfType<UIOpenCratePopup>();
                ZalnoviaTextPro left = popup.transform.Find("Canvas/PrizesLeft").GetComponent<ZalnoviaTextPro>();
                for (int i = 0; i < shown.Rewards.Length; i++)
                {
                    m_game.Press("/ZalnoviaUI/OpenCratePopup(Clone)/Canvas/TapArea");
                    string expected = (shown.Rewards.Length - i - 1).ToString();
                    m_game.WaitFor(() => left.text == expected);
                }
                Assert.False(finished);
                m_game.Press("/ZalnoviaUI/OpenCratePopup(Clone)/Canvas/TapArea");
                m_game.WaitFor(() => !Game.ScreenManager.IsPopupOpen(PopupNames.OpenCratePopup));
                Assert.True(finished);
            }
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void RushingWithTooLittleCashTakesTheNotEnoughCurrencyPathAndKeepsTheCrate()
        {
            int slot = AddUnlockingCrate(k_goldCrate);
            Assert.True(CrateManager.Get.GetCrateRecordInSlot(slot).RushCost > Save.Current.PremiumCurrency);

            OpenInfoPopup(slot);
            UICrateInfoPopup popup = UnityEngine.Object.FindObjectOfType<UICrateInfoPopup>();
            Assert.False(PlayerHost.Find(k_rushButton).Single().GetComponent<ZalnoviaButton>().interactable);

            popup.ClickRushUnlockButton();
            m_game.WaitFor(() => Game.ScreenManager.IsPopupOpen(PopupNames.NotEnoughCurrencyPopup) && PlayerHost.IsIdle);
            Assert.True(UnityEngine.Object.FindObjectOfType<UINotEnoughCurrencyPopup>().transform.Find("Canvas/PremiumCurrency").gameObject.activeSelf);

            AskServer();
            Assert.Equal(20, Save.Current.PremiumCurrency);
            Assert.NotNull(CrateManager.Get.GetCrateRecordInSlot(slot));
            Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.OpenCratePopup));
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
