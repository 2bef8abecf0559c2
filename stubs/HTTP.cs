// Stand-in for UniWeb's HTTP namespace: Request/Response over HttpClient, WebSocket over ClientWebSocket.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Request
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
		readonly string url;
		readonly WWWForm form;
		public Response response;

		public Request(string url, WWWForm form)
		{
			this.url = url;
			this.form = form;
		}

		// POSTs the form; callback runs on the main thread, in a later frame.
		public void Send(Action<Request> callback)
		{
			Dispatcher dispatcher = Dispatcher.Get();
			FormUrlEncodedContent content = new FormUrlEncodedContent(form.fields);
			Task.Run(async () => {
				Response r = new Response();
				try {
					using (HttpResponseMessage m = await client.PostAsync(url, content)) {
						r.status = (int)m.StatusCode;
						r.message = m.ReasonPhrase;
						r.Text = await m.Content.ReadAsStringAsync();
						foreach (var h in m.Headers) r.headers.Add(h.Key, h.Value);
						foreach (var h in m.Content.Headers) r.headers.Add(h.Key, h.Value);
					}
				} catch (Exception e) {
					r.message = e.Message;
				}
				response = r;
				dispatcher.Post(() => callback(this));
			});
		}
	}

	public class Response
	{
		public int status;
		public string message;
		public string Text = string.Empty;
		public Headers headers = new Headers();
	}

	public class Headers
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal void Add(string name, IEnumerable<string> value)
		{
			foreach (string v in value) values.TryAdd(name, v);
		}

		public string Get(string name)
		{
			string v;
			return values.TryGetValue(name, out v) ? v : null;
		}
	}

	// Hands finished requests back to the main thread: drains its queue in Update.
	sealed class Dispatcher : MonoBehaviour
	{
		static Dispatcher instance;
		readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

		public static Dispatcher Get()
		{
			if (instance == null) {
				GameObject go = new GameObject("HTTP");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Dispatcher>();
			}
			return instance;
		}

		public void Post(Action action) { queue.Enqueue(action); }

		void Update()
		{
			Action action;
			while (queue.TryDequeue(out action)) action();
		}
	}

	public class WebSocket
	{
		readonly ClientWebSocket socket = new ClientWebSocket();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
		Task sending = Task.CompletedTask;
		volatile bool done, open;

		// isDone: the connect attempt has finished; connected: the socket is open.
		public bool isDone { get { return done; } }
		public bool connected { get { return open; } }

		public void Connect(string url, string cookie)
		{
			if (!string.IsNullOrEmpty(cookie)) socket.Options.SetRequestHeader("Cookie", cookie);
			sending = Task.Run(() => Open(new Uri(url)));
		}

		async Task Open(Uri uri)
		{
			try {
				await socket.ConnectAsync(uri, cancel.Token);
				open = true;
			} catch (Exception) { }
			done = true;
			if (open) _ = Task.Run(ReceiveLoop);
		}

		async Task ReceiveLoop()
		{
			byte[] buffer = new byte[8192];
			MemoryStream message = new MemoryStream();
			try {
				while (true) {
					WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token);
					if (r.MessageType == WebSocketMessageType.Close) break;
					message.Write(buffer, 0, r.Count);
					if (r.EndOfMessage) {
						received.Enqueue(Encoding.UTF8.GetString(message.ToArray()));
						message.SetLength(0);
					}
				}
				open = false;
				if (socket.State == WebSocketState.CloseReceived)
					await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cancel.Token);
			} catch (Exception) { }
			open = false;
		}

		// Sends in order, after the connect; a send on a closed socket is dropped.
		public void Send(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			Task previous = sending;
			sending = Task.Run(async () => {
				try {
					await previous;
					await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cancel.Token);
				} catch (Exception) { }
			});
		}

		// Next received text message, or null.
		public string Receive()
		{
			string text;
			return received.TryDequeue(out text) ? text : null;
		}

		public void Close()
		{
			open = false;
			Task previous = sending;
			Task.Run(async () => {
				try {
					await previous;
					await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cancel.Token).WaitAsync(TimeSpan.FromSeconds(2));
				} catch (Exception) { }
				cancel.Cancel();
				socket.Dispose();
			});
		}
	}
}
