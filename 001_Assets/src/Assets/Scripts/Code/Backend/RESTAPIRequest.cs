/*
 * Holds one REST call for the backend: its URL, headers, body and the callbacks to run on success
 * or failure. Each constructor sets one kind of body and success callback, and Init fills the
 * shared fields, so the body and callback properties a constructor does not set stay null.
 * AttemptNumber and OfflineRequestCache are the only members settable from outside.
 */
using System;
using System.Collections.Generic;

public class RESTAPIRequest
{
    /// <summary>
    /// Text payload, with a success callback that takes a dictionary.
    /// </summary>
    public RESTAPIRequest(string url, string payload, IDictionary<string, string> headers, Action<IDictionary<string, object>> successCallback, Action<int, string> failureCallback, int maxRetries)
    {
        Init(url, headers, maxRetries);
        Payload = payload;
        SuccessCallback = successCallback;
        FailureCallback = failureCallback;       
    }

    /// <summary>
    /// No body; success delivers raw bytes through RawDataSuccessCallback instead of
    /// SuccessCallback.
    /// </summary>
    public RESTAPIRequest(string url, IDictionary<string, string> headers, Action<byte[]> successCallback, Action<int, string> failureCallback, int maxRetries)
    {
        Init(url, headers, maxRetries);
        RawDataSuccessCallback = successCallback;
        FailureCallback = failureCallback;
    }

    public RESTAPIRequest(string url, byte[] rawbytes, IDictionary<string, string> headers, Action<IDictionary<string, object>> successCallback, Action<int, string> failureCallback, int maxRetries)
    {
        Init(url, headers, maxRetries);
        RawData = rawbytes;
        SuccessCallback = successCallback;
        FailureCallback = failureCallback;
    }

    /// <summary>
    /// Binary body plus a metadata dictionary, with a dictionary success callback.
    /// </summary>
    public RESTAPIRequest(string url, IDictionary<string, object> metadata, byte[] rawbytes, IDictionary<string, string> headers, Action<IDictionary<string, object>> successCallback, Action<int, string> failureCallback, int maxRetries)
    {
        Init(url, headers, maxRetries);
        Metadata = metadata;
        RawData = rawbytes;
        SuccessCallback = successCallback;
        FailureCallback = failureCallback;
    }

    public string Url { get; private set; }
    public string Payload { get; private set; }
    public IDictionary<string, object> Metadata { get; private set; }
    public byte[] RawData { get; private set; }
    public IDictionary<string, string> Headers { get; private set; }
    public Action<IDictionary<string, object>> SuccessCallback { get; private set; }
    public Action<byte[]> RawDataSuccessCallback { get; private set; }
    public Action<int, string> FailureCallback { get; private set; }
    public int AttemptNumber { get; set; }
    public int MaxRetries { get; private set; }
    public IOfflineRequestCache OfflineRequestCache { get; set; }

    private void Init(string url, IDictionary<string, string> headers, int maxRetries)
    {
        Url = url;
        Headers = headers;
        // Counting starts at 1, so the first send is attempt 1.
        AttemptNumber = 1;
        MaxRetries = maxRetries;
    }
}
