// Stand-in for the Unity engine's UnityWebRequest and WWWForm, handing on to System.Net.Http. The
// exchange runs in the background; a coroutine that yields SendWebRequest() resumes on the first
// frame after it is done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public string text { get; internal set; } = "";
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		readonly HttpMethod verb;
		readonly List<KeyValuePair<string, string>> form;
		UnityWebRequestAsyncOperation operation;

		UnityWebRequest(string url, HttpMethod verb, List<KeyValuePair<string, string>> form)
		{
			this.url = url;
			this.verb = verb;
			this.form = form;
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get, null);
		public static UnityWebRequest Post(string uri, WWWForm formData) =>
			new UnityWebRequest(uri, HttpMethod.Post, new List<KeyValuePair<string, string>>(formData?.fields ?? new List<KeyValuePair<string, string>>()));

		public string url { get; }
		/// <summary>The HTTP status; 0 while running or when no answer came.</summary>
		public long responseCode { get; private set; }
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();
		/// <summary>Null on success.</summary>
		public string error { get; private set; }

		/// <summary>Starts the exchange; yield the returned operation in a coroutine to wait for it.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (operation != null) return operation;
			operation = new UnityWebRequestAsyncOperation();
			Task.Run(Exchange);
			return operation;
		}

		async Task Exchange()
		{
			try
			{
				using var message = new HttpRequestMessage(verb, url);
				if (form != null) message.Content = new FormUrlEncodedContent(form);
				using var response = await client.SendAsync(message).ConfigureAwait(false);
				downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				responseCode = (long)response.StatusCode;
				if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				responseCode = 0;
				error = e is HttpRequestException h && h.InnerException != null ? h.Message + " " + h.InnerException.Message : e.Message;
			}
			finally
			{
				operation.isDone = true;
			}
		}

		public void Dispose() { }
	}
}
