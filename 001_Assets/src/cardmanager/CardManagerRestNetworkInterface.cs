using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface ICardManagerNetworkInterface
{
    IEnumerator upgradeCard(IDictionary<string, object> args, IDictionary<string, object> response);
    IEnumerator debugAddCard(IDictionary<string, object> args, IDictionary<string, object> response);
}

/// <summary>
/// Card requests over the game backend: the answer (or "errorCode"/"errormessage" on failure) is copied into the response.
/// </summary>
public class CardManagerRestNetworkInterface : ICardManagerNetworkInterface
{
    private const string k_upgradeCardEndPoint = "api/game/upgradecard";
    private const string k_debugAddCardEndPoint = "debug/api/content/addcard";

    public IEnumerator upgradeCard(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        return Request(k_upgradeCardEndPoint, args, response);
    }

    public IEnumerator debugAddCard(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        return Request(k_debugAddCardEndPoint, args, response);
    }

    private IEnumerator Request(string endPoint, IDictionary<string, object> args, IDictionary<string, object> response)
    {
        bool submitting = true;

        Action<IDictionary<string, object>> onSuccess = (executeResponse) =>
        {
            foreach (KeyValuePair<string, object> data in executeResponse)
            {
                response[data.Key] = data.Value;
            }

            submitting = false;
        };

        Action<int, string> onFailure = (error, errorResponse) =>
        {
            Debug.LogError("Card request '" + endPoint + "' failed: " + error + ": " + errorResponse);
            response["errorCode"] = error;
            response["errormessage"] = errorResponse;
            submitting = false;
        };

        if (!Game.NetworkRequest(endPoint, args, onSuccess, onFailure, false, 3))
        {
            response["errorCode"] = 0;
            response["errormessage"] = "Not logged in";
            submitting = false;
        }

        while (submitting)
        {
            yield return null;
        }
    }
}
