/*
 * Static wrapper that turns game actions into backend requests. Each public method builds a
 * string-keyed payload, picks an endpoint path and hands both to Game.NetworkRequest, often
 * passing the response on to CrateManager, RewardedAdsManager or the FTUE state. StartEasyRace and
 * EndEasyRace share kCurrentEasyRaceFlag, so StartEasyRace must run first; EndEasyRace reads the
 * flag and clears it. Soft-currency store purchases go straight to the purchase endpoint. IAP
 * purchases instead park their callbacks in two static fields, which the ZalnoviaStore event
 * handlers registered by InitialiseStore later fire and clear. The Debug_ methods change user
 * stats through debug endpoints.
 */
using System;
using System.Collections.Generic;
using QuaroLia.Messages;

public class BackendAPI
{
    /// <summary>
    /// Several of these constants share one path: every stat edit uses the same debug path and
    /// names its stat in the payload. Changing one constant does not move the others.
    /// </summary>
    const string kClaimRatingReward = "api/game/claimratingreward";
    const string kUnlockCrateEndPoint = "api/content/unlockcrate";
    const string kOpenCrateEndPoint = "api/game/opencrate";
    const string kOpenFreeCrateEndPoint = "api/game/opencrate";
    const string kOpenRaceCrateEndPoint = "api/game/openracecrate";
    const string kChangeCurrencyEndPoint = "debug/api/user/updatestats";
    const string kChangeLeagueEndPoint = "debug/api/user/updatestats";
    const string kChangeFlagsEndPoint = "debug/api/user/updatestats";
    const string kChangeSeriesEndPoint = "debug/api/user/updatestats";
    const string kChangeRewardedAds = "debug/api/user/adprogress";
    const string kAddCrateRecordEndPoint = "debug/api/content/addcrate";
    const string kChangeRacePointsEndPoint = "debug/api/user/updatestats";
    const string kChangeFreeCratesEndPoint = "debug/api/content/crates/setuserfreecrates";
    const string kFTUESaveStateEndPoint = "api/user/setftueflag";
    const string kFTUEClaimStarterCards = "api/game/claimstartercards";
    const string kFTUEStartEasyRace = "api/game/startftuematch";
    const string kFTUEFinishEasyRace = "api/game/endftuematch";

    static bool kUseServerForFTUE = false;

    /// <summary>
    /// Set by the last StartEasyRace and read by EndEasyRace, which empties it, so each EndEasyRace
    /// needs its own StartEasyRace. Being static, it is shared by every caller.
    /// </summary>
    static string kCurrentEasyRaceFlag;

    /// <summary>
    /// Maps the enum to the string sent as flagState. Only Started and Completed are present, so
    /// SetFTUERaceFlag with any other state throws KeyNotFoundException from the indexer before any
    /// request is sent.
    /// </summary>
    static Dictionary<EFTUEFlagState, string> kFTUEStateNames = new Dictionary<EFTUEFlagState, string>()
    {
        { EFTUEFlagState.Started, "Started" },
        { EFTUEFlagState.Completed, "Completed" },
    };

    public static void ClaimRatingReward()
    {
        // Empty payload and no callbacks, so the caller learns nothing about the result.
        Game.NetworkRequest(kClaimRatingReward, new Dictionary<string, object>());
    }

    public static void UnlockCrate(string crateRecordId, Action<IDictionary<string, object>> OnComplete)
    {
        Dictionary<string, object> message = new Dictionary<string, object>()
        {
            {"crateRecordId", crateRecordId},
        };

        Game.NetworkRequest(kUnlockCrateEndPoint, message, OnComplete, null, false);
    }

    public static void OpenCrate(string crateId, string crateRecordId, bool usePremium, Action<IDictionary<string, object>> OnComplete)
    {
        Dictionary<string, object> message = new Dictionary<string, object>
        {
            {"crateId", crateId},
            {"recordId", crateRecordId },
            {"usePremium", usePremium }
        };

        Game.NetworkRequest("api/game/opencrate", message, OnComplete, null, false);
    }

    public static void OpenFreeCrate(Action<IDictionary<string, object>> OnComplete)
    {
        // Same path and keys as OpenCrate, but both ids are null and usePremium is false instead
        // of naming a specific record.
        Dictionary<string, object> message = new Dictionary<string, object>
        {
            {"crateId", null},
            {"recordId", null },
            {"usePremium", false }
        };

        Game.NetworkRequest("api/game/opencrate", message, OnComplete, null, false);
    }

    public static void OpenRaceCrate(Action<IDictionary<string, object>> OnComplete)
    {
        Dictionary<string, object> message = new Dictionary<string, object>();

        Game.NetworkRequest(kOpenRaceCrateEndPoint, message, OnComplete, null, false);
    }

    public static void DebugAddCrateRecord(string crateId)
    {
        var payload = new Dictionary<string, object>
        {
            {"crateId", crateId}
        };

        // When the response holds a crateRecord, it is pushed into CrateManager so the local slots
        // match the server; a null dictionary only logs.
        Game.NetworkRequest(kAddCrateRecordEndPoint, payload, response =>
        {
            ResponseHelper responseHelper = new ResponseHelper(response);
            var crateRecord = responseHelper.GetDictionary("crateRecord");
            if (crateRecord != null)
            {
                ZalnoviaSingleton<CrateManager>.Get.SetCrateRecordFromServerRecord(crateRecord);
            }
            else
            {
                UnityEngine.Debug.LogWarning("No crate returned - slots full?");
            }
        });
    }

    public static void Debug_ChangeSoftCurrency(int amount)
    {
        // Stats change by delta: an amount of 100 sends stats ["softCurrency"] and deltas [100].
        var message = Debug_GetUserStatdPayload("softCurrency", amount);
        Game.NetworkRequest(kChangeCurrencyEndPoint, message, null, null, true);
    }

    public static void Debug_ChangeHardCurrency(int amount)
    {
        var message = Debug_GetUserStatdPayload("hardCurrency", amount);
        Game.NetworkRequest(kChangeCurrencyEndPoint, message, null, null, true);
    }

    public static void Debug_ChangeCurrentLeague(int league)
    {
        var message = Debug_GetUserStatdPayload("currentLeague", league);
        Game.NetworkRequest(kChangeLeagueEndPoint, message, null, null, true);
    }

    public static void Debug_ChangeSeriesFlags(int series, int flags)
    {
        // The stat key embeds the series number, so series 3 becomes "seriesFlags3".
        var message = Debug_GetUserStatdPayload("seriesFlags" + series, flags);
        Game.NetworkRequest(kChangeFlagsEndPoint, message, null, null, true);
    }

    public static void Debug_ChangeCurrentSeries(int newSseries)
    {
        int currentSeries = EllaRiaManager<Save>.Current.GetCurrentSeries();
        // The stat endpoint takes deltas, so the target series becomes a difference from the saved
        // one: with current series 2 and newSseries 5, a delta of 3 is sent.
        int delta = newSseries - currentSeries;
        var message = Debug_GetUserStatdPayload("currentSeries", delta);
        Game.NetworkRequest(kChangeSeriesEndPoint, message, null, null, true);
    }


    public static void Debug_ChangeRewardedAds(int adIndex)
    {
        // Builds a whole adRewardProgress record. numAdsWatched is set to adIndex, and both
        // timestamps are the current UTC time in round-trip ("o") ISO 8601 form. The response then
        // refreshes RewardedAdsManager.
        var payload = new Dictionary<string, object>
        {
            {
                "adRewardProgress", new Dictionary<string, object>
                {
                    {"userId", Game.LoginManager.UserId},
                    {"lastAdWatched", DateTime.UtcNow.ToString("o")},
                    {"numAdsWatched", adIndex},
                    {"firstAdWatchedInPeriod", DateTime.UtcNow.ToString("o")},
                    {"gameAdState", new Dictionary<string, object>()}
                }
            }
        };

        Game.NetworkRequest(kChangeRewardedAds, payload, response =>
        {
            ResponseHelper responseHelper = new ResponseHelper(response);
            ZalnoviaSingleton<RewardedAdsManager>.Get.UpdateUserProgres(responseHelper);
        }, null, true);
    }


    public static void Debug_ChangeRacePoints(int points)
    {
        var message = Debug_GetUserStatdPayload("racePoints", points);
        Game.NetworkRequest(kChangeRacePointsEndPoint, message, null, null, true);
    }

    public static void Debug_ChangeFreeCrates(int numberOfCrates)
    {
        // Unlike the stat helpers, this sends the count under its own key rather than as a
        // stats/deltas pair.
        var payload = new Dictionary<string, object>
        {
            {"crateCount", numberOfCrates}
        };

        Game.NetworkRequest(kChangeFreeCratesEndPoint, payload, null, null, true);
    }

    /// <summary>
    /// Builds two parallel single-element arrays: stats[0] names the stat and deltas[0] is its
    /// change.
    /// </summary>
    private static Dictionary<string, object> Debug_GetUserStatdPayload(string type, int amount)
    {
        Dictionary<string, object> message = new Dictionary<string, object>
        {
            { "stats", new string[] { type } },
            { "deltas", new int[] { amount } }
        };
        return message;
    }

    public static void SetFTUERaceFlag(string name, EFTUEFlagState state, System.Action onSuccess = null, System.Action onFailure = null)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            {"flagName", name },
            {"flagState", kFTUEStateNames[state]}
        };

        // The response content is ignored; callers only learn success or failure.
        Game.NetworkRequest(kFTUESaveStateEndPoint, payload, (response) =>
        {
            onSuccess?.Invoke();
        }, 
        (retry, response) =>
        {
            onFailure?.Invoke();
        });
    }

    public static void ClaimFTUEStarterCards(System.Action onSuccess = null, System.Action onFailure = null)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();

        Game.NetworkRequest(kFTUEClaimStarterCards, payload, (response) => 
            {
                onSuccess?.Invoke();
            }, 
            (errorcode, msg) =>
            {
                onFailure?.Invoke();
            },
            true);
    }

    public static void StartEasyRace(int raceNumber, System.Action onSuccess = null, System.Action onFailure = null)
    {
        // Race 0 maps to EasyRace1Reward and race 1 to EasyRace2Reward. Any other number gives an
        // empty flag and fails below without sending a request.
        string flag = raceNumber == 0 ? "EasyRace1Reward" 
                    : raceNumber == 1 ? "EasyRace2Reward"
                    : String.Empty;

        if (flag == String.Empty)
        {
            UnityEngine.Debug.LogError("Missing easy race ftue flag for race: " + raceNumber);
            onFailure?.Invoke();

            return;;
        }

        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            {"ftueFlag", flag}
        };

        // Stored before the request goes out, so EndEasyRace still finds this flag even if the
        // start request fails.
        kCurrentEasyRaceFlag = flag;

        Game.NetworkRequest(kFTUEStartEasyRace, payload, (response) => 
            {
                // The response carries the updated FTUE flags. They are applied before onSuccess,
                // so callers already see the new state.
                Game.FTUE.SetFlagsFromServer(response);
                onSuccess?.Invoke();
            }, 
            (errorcode, msg) =>
            {
                onFailure?.Invoke();
            });
    }

    public static void EndEasyRace(bool won, int racePoints, string[] boostsEquipped, int[] boostsUsed, Action<IDictionary<string, object>> onSuccess = null, System.Action onFailure = null)
    {
        string flag = kCurrentEasyRaceFlag;

        if (string.IsNullOrEmpty(flag))
        {
            UnityEngine.Debug.LogError("Missing easy race ftue flag - StartEasyRace not called?");
            onFailure?.Invoke();

            return;
        }

        // Exactly two boost slots are required. FakeServer.ReportEasyRace pads missing slots with
        // an empty guid and 0 uses to meet this.
        if (boostsEquipped.Length != 2)
        {
            UnityEngine.Debug.LogError("boostsEquipped should have exactly 2 boosts");
            onFailure?.Invoke();

            return;
        }

        if (boostsUsed.Length != 2)
        {
            UnityEngine.Debug.LogError("boostsUsed should have exactly 2 boosts");
            onFailure?.Invoke();

            return;
        }

        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            {"ftueFlag", flag},
            {"won",  won},
            {"boostsEquipped", boostsEquipped},
            {"boostsUsed", boostsUsed },
            {"score", racePoints}
        };

        // Cleared before sending, so a second EndEasyRace for the same race fails the flag check
        // above, whatever this request's outcome.
        kCurrentEasyRaceFlag = String.Empty;

        Game.NetworkRequest(kFTUEFinishEasyRace, payload, (response) => 
            {
                Game.FTUE.SetFlagsFromServer(response);
                onSuccess?.Invoke(response);
            }, 
            (errorcode, msg) =>
            {
                onFailure?.Invoke();
            });
    }

    const string kRewardedAdsContent = "api/user/adprogress";
    const string kRewardedAdsClaim = "api/game/claimad";

    public static void GetAdsProgress(Action<IDictionary<string, object>> onSuccess = null, Action<int, string> onFailure = null)
    {
        // Sends a null payload and passes the caller's callbacks straight through.
        Game.NetworkRequest(kRewardedAdsContent, null, onSuccess, onFailure, false);
    }

    public static void ClaimRewardedAd(Action<IDictionary<string, object>> onSuccess, System.Action onFailure = null)
    {
        Game.NetworkRequest(kRewardedAdsClaim, new Dictionary<string, object>(), onSuccess, (errorcode, msg) =>
        {
            onFailure?.Invoke();
        });
    }


    /// <summary>
    /// Passed as the last argument of NetworkRequest for purchases, receipt validation and the
    /// store item fetch.
    /// </summary>
    const int kPurchaseRetries = 3;
    const int kItemsRetries = 3;
    const string kStoreItemsEndPoint = "api/content/storecontent";
    const string kPurchaseEndPoint = "api/game/purchasestoreentry";
    /// <summary>
    /// Receipt validation posts to the same path as soft-currency purchases, adding receipt fields
    /// to the payload.
    /// </summary>
    const string kReceiptValidationEndPoint = "api/game/purchasestoreentry";

    /// <summary>
    /// Callbacks of the one IAP purchase in flight. A new PurchaseStoreItem overwrites them, and
    /// InvokeIAPCallbacks clears them after the first store event.
    /// </summary>
    static Action callbackSuccess;
    static Action callbackFailure;

    public static void InitialiseStore(Action<IDictionary<string, object>> itemsHandler)
    {
        // Each call adds another subscription. A repeated handler finds the callbacks already
        // cleared by the first one, so they still run once.
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseComplete += OnZalnoviaStorePurchaseSuccess;
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed += OnZalnoviaStorePurchaseFailed;
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled += OnZalnoviaStorePurchaseCancelled;

        Game.NetworkRequest(kStoreItemsEndPoint, null, itemsHandler, OnFailedToGetBackendItems, true, kItemsRetries);
    }

    private static void OnFailedToGetBackendItems(int retryNumber, string error)
    {
        // Failure is only logged; itemsHandler is not called.
        ZalnoviaCore.LogError("BackendAPI Store - Failed to get store items from the server: " + error);
    }

    public static void PurchaseStoreItem(StoreItem item, Action onSuccess = null, Action onFailure = null)
    {
        // IAP purchases finish through store events, so their callbacks are stored here. Soft
        // purchases clear these fields and call their own callbacks from the request instead.
        callbackSuccess = !item.IsIAP ? null : onSuccess;
        callbackFailure = !item.IsIAP ? null : onFailure;

        if (item.IsIAP)
        {
            // The result arrives later through PurchaseComplete, PurchaseHasFailed or
            // PurchaseIsCancelled.
            ZalnoviaSingleton<IAPManager>.Get.StartIAPPurchase(item.IAPId);
        }
        else
        {
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "storeEntryId", item.Id },
                { "currencyType", item.CurrencyType }
            };
            Game.NetworkRequest(kPurchaseEndPoint, payload, response =>
            {
                CheckForStoreCrate(item, response, onSuccess);
            }, 
            (retry, response) =>
            {
                onFailure?.Invoke();
            }, 
            false, kPurchaseRetries);
        }
    }

    private static void CheckForStoreCrate(StoreItem item, IDictionary<string, object> response, Action onSuccess)
    {
        // A store crate is opened from the purchase response, with "Store" as its source, before
        // onSuccess runs. Its rewards are therefore in place when the caller continues.
        if (item.IsCrate)
        {
            ZalnoviaSingleton<CrateManager>.Get.OpenCrateRewardsFromServerResponse(item.ItemId, "Store", response);
        }

        onSuccess?.Invoke();
    }

    public static void ValidateIAPReceipt(string productId, string receiptType, object receiptData, Action<IDictionary<string, object>> onSuccess, Action<int, string> onFailure)
    {
        // The payload names the store entry, which is found from the platform product id through
        // StoreManager.
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "storeEntryId", ZalnoviaSingleton<StoreManager>.Get.GetItemByIAPId(productId).Id },
            { "receiptType", receiptType },
            { "receiptData", receiptData }
        };
        Game.NetworkRequest(kReceiptValidationEndPoint, payload, onSuccess, onFailure, false, kPurchaseRetries);
    }

    /// <summary>
    /// Editor path: sends a receipt of type zalnoviaReceipt whose data holds only the product id.
    /// It then resolves the pending IAP callbacks from the validation result.
    /// </summary>
    private static void EditorDebugReceiptValidation(string productId)
    {
        UnityEngine.Debug.Log("Editor IAP - Purchase Complete - Debugging receipt validation");

        var payload = new Dictionary<string, object>
        {
            { "productId", productId },
        };
        ValidateIAPReceipt(productId, "zalnoviaReceipt", payload, (response) => 
        {
            UnityEngine.Debug.Log("Editor IAP - Receipt Validation Success");

            InvokeIAPCallbacks(true);
        }
        , 
        (indexer, text) =>
        {
            UnityEngine.Debug.Log("Editor IAP - Receipt Validation Failure");
            OnZalnoviaStorePurchaseFailed();
        });
    }

    private static void OnZalnoviaStorePurchaseSuccess(string productId, bool isSale)
    {
        UnityEngine.Debug.Log("Store - OnZalnoviaStorePurchaseSuccess");

        InvokeIAPCallbacks(true);
    }

    private static void OnZalnoviaStorePurchaseFailed()
    {
        UnityEngine.Debug.Log("Store - OnZalnoviaStorePurchaseFailed");

        InvokeIAPCallbacks(false);
    }

    private static void OnZalnoviaStorePurchaseCancelled()
    {
        UnityEngine.Debug.Log("Store - OnZalnoviaStorePurchaseCancelled");

        // A cancel reaches the caller as a failure; there is no separate cancel callback.
        InvokeIAPCallbacks(false);
    }


    /// <summary>
    /// Fires at most one pending callback, then clears both so a later store event cannot fire them
    /// again. With no purchase pending, both are null and nothing runs.
    /// </summary>
    private static void InvokeIAPCallbacks(bool isSuccess)
    {
        if (isSuccess)
        {
            callbackSuccess?.Invoke();
        }
        else
        {
            callbackFailure?.Invoke();
        }

        callbackSuccess = null;
        callbackFailure = null;
    }
}
