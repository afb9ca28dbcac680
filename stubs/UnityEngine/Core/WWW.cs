// Stands in for Unity's engine API: UnityEngine.WWW, WWWForm, Networking.UnityWebRequest; real HTTP through HttpClient (none while the device is offline); isDone turns true once the answer is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient s_client = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.None,
            UseCookies = false,
        });

        private readonly string m_url;
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private volatile bool m_done;
        private byte[] m_bytes = new byte[0];
        private string m_error;
        private Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_url = url;
            Task.Run(() => Send(postData, headers));
        }

        public string url
        {
            get { return m_url; }
        }

        public bool isDone
        {
            get { return m_done; }
        }

        public override bool keepWaiting
        {
            get { return !m_done; }
        }

        public string error
        {
            get { return m_done ? m_error : null; }
        }

        public byte[] bytes
        {
            get { return m_done ? m_bytes : new byte[0]; }
        }

        public string text
        {
            get { return m_done ? Encoding.UTF8.GetString(m_bytes) : string.Empty; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return m_done ? m_responseHeaders : new Dictionary<string, string>(); }
        }

        public void Dispose()
        {
            m_cancel.Cancel();
        }

        private async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (m_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    m_bytes = File.ReadAllBytes(new Uri(m_url).LocalPath);
                    return;
                }
                if (!EngineHost.InternetReachable)
                {
                    m_error = "Cannot resolve destination host";
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, m_url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        else
                        {
                            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                    Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    received["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                    {
                        received[h.Key] = string.Join(", ", h.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                    {
                        received[h.Key] = string.Join(", ", h.Value);
                    }
                    m_responseHeaders = received;
                    if ((int)response.StatusCode >= 400)
                    {
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e is OperationCanceledException ? "Request aborted" : (e.InnerException ?? e).Message;
            }
            finally
            {
                m_done = true;
            }
        }
    }

    public class WWWForm
    {
        private readonly List<(string name, byte[] value, bool binary)> m_fields = new List<(string, byte[], bool)>();
        private readonly string m_boundary = "----StandInFormBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value)
        {
            m_fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? string.Empty), false));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            m_fields.Add((fieldName, contents ?? new byte[0], true));
        }

        private bool IsMultipart
        {
            get { return m_fields.Exists(f => f.binary); }
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = IsMultipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream stream = new MemoryStream();
                if (!IsMultipart)
                {
                    List<string> pairs = new List<string>();
                    foreach ((string name, byte[] value, bool binary) in m_fields)
                    {
                        pairs.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(value)));
                    }
                    return Encoding.UTF8.GetBytes(string.Join("&", pairs));
                }
                foreach ((string name, byte[] value, bool binary) in m_fields)
                {
                    string head = "--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"";
                    head += binary ? "; filename=\"" + name + ".dat\"\r\nContent-Type: application/octet-stream\r\n\r\n" : "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n";
                    byte[] headBytes = Encoding.UTF8.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(value, 0, value.Length);
                    stream.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
                }
                byte[] tail = Encoding.UTF8.GetBytes("--" + m_boundary + "--\r\n");
                stream.Write(tail, 0, tail.Length);
                return stream.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal WWW m_www;

        public string text
        {
            get { return m_www != null ? m_www.text : string.Empty; }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        private readonly string m_url;
        private readonly byte[] m_postData;
        private WWW m_www;
        private UnityWebRequestAsyncOperation m_operation;

        private UnityWebRequest(string url, byte[] postData)
        {
            m_url = url;
            m_postData = postData;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData.data);
        }

        public DownloadHandler downloadHandler { get; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            m_www = new WWW(m_url, m_postData, null);
            downloadHandler.m_www = m_www;
            m_operation = new UnityWebRequestAsyncOperation();
            WWW www = m_www;
            m_operation.m_poll = () => www.isDone;
            return m_operation;
        }

        public bool isDone
        {
            get { return m_www != null && m_www.isDone; }
        }

        public string error
        {
            get { return m_www != null ? m_www.error : null; }
        }

        public long responseCode
        {
            get
            {
                if (m_www == null || !m_www.responseHeaders.TryGetValue("STATUS", out string status))
                {
                    return 0;
                }
                string[] parts = status.Split(' ');
                return parts.Length > 1 && long.TryParse(parts[1], out long code) ? code : 0;
            }
        }

        public void Dispose()
        {
            m_www?.Dispose();
        }
    }
}
