// Stands in for UnityEngine.WWW: a real HTTP GET/POST through one HttpClient with the system proxy setting (http_proxy); yields until done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		/// <summary>
		/// The 30-second timeout belongs to this stub; Unity's WWW sets none, so a slow server
		/// there keeps the request waiting.
		/// </summary>
		static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = true }) { Timeout = TimeSpan.FromSeconds(30) };

		volatile bool m_isDone;
		string m_error, m_text = "";

		public WWW(string url) { Send(new HttpRequestMessage(HttpMethod.Get, url)); }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
					if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
						request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
					else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			Send(request);
		}

		async void Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					// This is always decoded as UTF-8, while Unity picks the encoding from the
					// response's charset when one is given.
					m_text = System.Text.Encoding.UTF8.GetString(body);
					if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_error = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
			}
			finally
			{
				request.Dispose();
				m_isDone = true;
			}
		}

		public bool isDone { get { return m_isDone; } }

		public string error { get { return m_isDone ? m_error : null; } }

		public string text { get { return m_isDone ? m_text : ""; } }

		public override bool keepWaiting { get { return !m_isDone; } }
	}
}
