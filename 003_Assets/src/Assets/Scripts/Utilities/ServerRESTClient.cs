/*
 * Posts JSON to a local backend whose port comes from an environment variable, or 3000 if it is
 * unset. StartRace and EndRace store a fresh RequestState holding the callback, then call Send.
 * Send serializes the payload, createRequest writes the body, and awaitResponse waits without Send
 * awaiting it. Only one request may be in flight: a non-null request makes Send throw. Every
 * completion path ends in Finish, which clears the state and calls the callback. The callback runs
 * on both success and failure and gets no success flag.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace QuaroLia
{
	public class ServerRESTClient
	{
		// Constants
		private static string k_url => "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("ZALNOVIA_BACKEND_PORT") ?? "3000");
		/// <summary>
		/// This is in milliseconds, so a request times out after 20 seconds.
		/// </summary>
		private const int k_timeout = 20000;
		private string kStartMatch = "/service/api/game/startmatch";
		private string kEndMatch = "/service/api/game/endmatch";


		// Data
		private class RequestState
		{
			public string payload;
			public string response;
			public Action callback;
		};
		private string m_token;
		private HttpWebRequest request;
		private Action callback;
		private RequestState state;

		public ServerRESTClient(string token)
		{
			if (string.IsNullOrEmpty(token))
			{
				Console.WriteLine("No token passed into ServerRESTClient");
			}
			else
			{
				Console.WriteLine("New ServerRESTClient created");
			}
			m_token = token;
		}

		public bool IsWaiting
		{
			get { return request != null; }
		}
		public void Send(string endpoint, Object obj)
		{
			Console.WriteLine("Sending RESTful message to " + k_url + endpoint);
			if (IsWaiting)
			{
				throw new Exception("Multiple concurrent requests not supported");
			}
			else
			{
				string json = JsonConvert.SerializeObject(obj);
				Console.WriteLine("Payload: " + json);
				state.payload = json;
				request = createRequest(endpoint, json);
				// Send returns as soon as awaitResponse reaches its await. The response is handled
				// later in handleResponse or the catch block.
				awaitResponse(endpoint, json);
			}
		}

		private async Task awaitResponse(string endpoint, string json)
		{
			try
			{
				using (WebResponse result = await request.GetResponseAsync())
				{
					handleResponse(result);
				}
			}
			catch (WebException e)
			{
				Console.WriteLine(e.Message);
				Finish(false);
			}
		}

		private HttpWebRequest createRequest(string endpoint, string json)
		{
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(k_url + endpoint);
			request.Proxy = null;
			request.Method = "POST";
			// Sends the token given to the constructor as a bearer token on every request.
			request.Headers["Authorization"] = "Bearer " + m_token;
			request.ContentType = "application/json"; // important
			request.ContentLength = json.Length;
			request.Timeout = k_timeout;
			try
			{
				// The body is written while the request is built, so a bad endpoint fails here.
				// Finish then fires the callback and null is returned.
				StreamWriter writer = new StreamWriter(request.GetRequestStream(), Encoding.ASCII);
				writer.Write(json);
				writer.Close();
			}
			catch (WebException e)
			{
				Console.WriteLine("Failed to resolve endpoint " + k_url + endpoint);
				Console.WriteLine(e);
				Finish(false);
				return null;
			}
			return request;
		}

		// This would probably be better as a RESTed payload
		public void StartRace(int series, Action callback)
		{
			var t = new { seriesid = series };
			state = new RequestState();
			state.callback = callback;
			Send(kStartMatch, t);
		}

		public void EndRace(int series, int winner, object[] boostsEquipped, object[] boostsUsed, object[] scores, Action callback)
		{
			state = new RequestState();
			state.callback = callback;
			if (boostsEquipped == null)
			{
				throw new ArgumentNullException("null boostsEquipped");
			}
			if (boostsUsed == null)
			{
				throw new ArgumentNullException("null boostsUsed");
			}
			// The backend payload expects exactly two entries in each boost array. The scores
			// array is not checked.
			if (boostsEquipped.Length != 2 || boostsUsed.Length != 2)
			{
				throw new ArgumentException($"Invalid number of boosts to send in EndRace :{boostsEquipped.Length}/{boostsUsed.Length}");
			}
			
			var t = new
			{
				seriesid = series,
				winningcontrollertype = winner,
				boostsequipped = boostsEquipped,
				boostsused = boostsUsed,
				scores = scores
			};
			Send(kEndMatch, t);
		}

		private void handleResponse(WebResponse result)
		{
			Console.WriteLine("got response");
			Stream resStream = result.GetResponseStream();
			StreamReader sr = new StreamReader(resStream);
			// The response body is only logged and then discarded.
			string resString = sr.ReadToEnd();
			sr.Close();
			Console.WriteLine(resString);
			Finish(true);
		}

		private void Finish(bool success)
		{
			// Takes the callback before clearing the fields. IsWaiting is therefore false while
			// the callback runs, so the callback can start the next request.
			Action c = (state == null) ? null : state.callback;
			Console.WriteLine("Finishing REST request. Has callback: " + (c != null));
			state = null;
			request = null;
			if (c != null)
			{
				c();
			}
		}
	}
} // namespace QuaroLia
