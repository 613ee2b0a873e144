// Stand-in for the studio's game server (plain, in memory): answers the client's POST /vmh/gate
// (EMGameServerRequest) on 127.0.0.1 with accounts, snapshots, device tokens, feedback and
// receipts kept in memory. Receipts are refused (billing answers unpaid) unless code calls
// AcceptReceipts(true) on the server object. LatestClientVersion, LowestStamp and Maintenance
// are its settings for the update prompt, out-of-date clients and maintenance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// One player account. The server changes it under its lock; read it between requests.
	/// </summary>
	public class Account
	{
		internal Dictionary<string, string> mSnapshots = new Dictionary<string, string>();
		internal List<string> mFeedback = new List<string>();
		internal List<string> mRevokedEphemeralNames = new List<string>();
		internal List<Receipt> mReceipts = new List<Receipt>();

		/// <summary>The name of the device that holds the account now (null after a hand-over until the next one).</summary>
		public string EphemeralName { get; internal set; }
		/// <summary>The account's lasting name (renewed when it is handed over); also sent to the client as its ProfileKey.</summary>
		public string DurableName { get; internal set; }
		/// <summary>The linked e-mail without "mailto:", lower case, or null.</summary>
		public string Email { get; internal set; }
		/// <summary>The challenge code waiting to be entered on another device, or null.</summary>
		public string ChallengeCode { get; internal set; }
		public string ClientType { get; internal set; }
		public string DeviceToken { get; internal set; }
		/// <summary>Counts the uploads stored.</summary>
		public int SnapshotVersion { get; internal set; }
		/// <summary>The latest uploaded "private" snapshot (a JSON string), or null.</summary>
		public string PrivateSnapshot { get { return Snapshot("private"); } }
		/// <summary>The latest uploaded "parsed" snapshot (a JSON string), or null.</summary>
		public string ParsedSnapshot { get { return Snapshot("parsed"); } }
		public IReadOnlyDictionary<string, string> Snapshots { get { return mSnapshots; } }
		/// <summary>Feedback texts received, unescaped, one per message (the client splits long texts).</summary>
		public IReadOnlyList<string> Feedback { get { return mFeedback; } }
		public IReadOnlyList<Receipt> Receipts { get { return mReceipts; } }

		private string Snapshot(string name)
		{
			string value;
			return mSnapshots.TryGetValue(name, out value) ? value : null;
		}
	}

	/// <summary>
	/// One SubmitReceipt. A refused receipt has accepted false.
	/// </summary>
	public class Receipt
	{
		public string Key { get; internal set; }
		public string Data { get; internal set; }
		public string ProductId { get; internal set; }
		public string TransactionId { get; internal set; }
		public string Variant { get; internal set; }
		public bool Accepted { get; internal set; }
		public bool Finalized { get; internal set; }
	}

	/// <summary>
	/// A product of the Hello catalogue. Type 0 is a hint pack whose Value is the number of hints
	/// (IAPScheduler.cs adds it); type 1 is a chapter bundle whose Value spells its chapters
	/// (234 = chapters 2, 3 and 4), which the client does not read.
	/// </summary>
	public class Product
	{
		public Product(string id, int type, int value)
		{
			this.Id = id;
			this.Type = type;
			this.Value = value;
		}

		public string Id { get; private set; }
		public int Type { get; private set; }
		public int Value { get; private set; }
	}

	public class Server : IDisposable
	{
		// Global statuses (aut[1], with no envelopes) and envelope statuses, as the client reads them.
		public const int StatusOK = 0;
		public const int StatusBadPayload = -1;
		public const int StatusEmpty = -2;				// DownloadSnapshot: nothing stored; GetReceiptStatus: unknown receipt
		public const int StatusProductMismatch = -6;	// SubmitReceipt
		public const int StatusUnknownEphemeral = -22;
		public const int StatusUnknownDurable = -23;
		public const int StatusChallengeRequired = -25;	// a code was made and "mailed" (printed)
		public const int StatusWrongChallenge = -26;
		public const int StatusNewIdentity = -27;
		public const int StatusRevoked = -28;
		public const int StatusEmailInUse = -29;
		public const int StatusEmailKnown = -30;		// authorizer pre-test
		public const int StatusEmailUnknown = -31;		// authorizer pre-test, or e-mail only Hello
		public const int StatusOutOfDate = -1001;		// the request's stamp is below LowestStamp
		public const int ResultMaintenance = -10;		// an envelope's res in maintenance
		public const string ReceiptFinalState = "3";
		public const string ReceiptUnpaidState = "-1";
		public const string AppVariant = "1";

		private static readonly string[] sKinds = new string[] {
			"Hello", "Null", "DownloadSnapshot", "UploadSnapshot", "SubmitReceipt", "GetReceiptStatus", "FinalizeReceipt",
			"UpdateGCMRegistrationID", "UpdateADMRegistrationID", "UpdateAPNSDeviceToken", "SendUserFeedback" };

		private static readonly Product[] sProducts = new Product[] {
			new Product("com.melrarex.rnlt.hints.small", 0, 10),
			new Product("com.melrarex.rnlt.hints.medium", 0, 25),
			new Product("com.melrarex.rnlt.hints.large", 0, 60),
			new Product("com.melrarex.rnlt.persists.chap2", 1, 2),
			new Product("com.melrarex.rnlt.persists.chap3", 1, 3),
			new Product("com.melrarex.rnlt.persists.chap4", 1, 4),
			new Product("com.melrarex.rnlt.persists.chap234", 1, 234),
			new Product("com.melrarex.rnlt.persists.chap34", 1, 34),
			new Product("com.melrarex.rnlt.persists.chap234p", 1, 234),
			new Product("com.melrarex.rnlt.persists.chap34p", 1, 34),
			new Product("com.melrarex.rnlt.persists.chap4p", 1, 4) };

		private static readonly JsonSerializerOptions sJsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		private class Envelope
		{
			public string rawKind;
			public string kind;
			public int ord;
			public List<string> pay = new List<string>();
		}

		private readonly object mLock = new object();
		private readonly object mLogLock = new object();
		private readonly List<Account> mAccounts = new List<Account>();
		private readonly int mRequestedPort;
		private HttpListener mListener;
		private Thread mThread;
		private volatile bool mAcceptReceipts;
		private int mReceiptCounter;

		/// <summary>
		/// port 0 picks a free loopback port on Start.
		/// </summary>
		public Server(int port)
		{
			mRequestedPort = port;
			Log = Console.Out;
			LatestClientVersion = "1.2";
		}

		public static IReadOnlyList<Product> Products { get { return sProducts; } }

		/// <summary>The port listened on (0 before Start when the constructor was given 0).</summary>
		public int Port { get; private set; }

		/// <summary>The latestClientVersion Hello announces: "1.2", the app's own version, unless set.</summary>
		public string LatestClientVersion { get; set; }

		/// <summary>A request whose stamp is below it gets every envelope answered -1001 (0 serves all).</summary>
		public int LowestStamp { get; set; }

		/// <summary>In maintenance every envelope is answered with res -10.</summary>
		public bool Maintenance { get; set; }

		/// <summary>Where the one-line reports go (standard output unless a test sets it).</summary>
		public TextWriter Log { get; set; }

		/// <summary>A copy of the account list, for tests to inspect.</summary>
		public IReadOnlyList<Account> Accounts
		{
			get { lock (mLock) { return mAccounts.ToArray(); } }
		}

		/// <summary>
		/// Billing answers unpaid and every receipt is refused, unless a test's own code calls this
		/// with true. Nothing else turns it on.
		/// </summary>
		public void AcceptReceipts(bool accept)
		{
			mAcceptReceipts = accept;
			Print("receipts " + (accept ? "accepted" : "refused") + " from now on");
		}

		public void Start()
		{
			if (mListener != null)
			{
				return;
			}
			for (int attempt = 0; ; attempt++)
			{
				int chosen = mRequestedPort != 0 ? mRequestedPort : FreeLoopbackPort();
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + chosen.ToString(CultureInfo.InvariantCulture) + "/");
				try
				{
					listener.Start();
				}
				catch (HttpListenerException) when (mRequestedPort == 0 && attempt < 10)
				{
					listener.Close();
					continue;
				}
				mListener = listener;
				Port = chosen;
				break;
			}
			HttpListener running = mListener;
			mThread = new Thread(() => Listen(running));
			mThread.IsBackground = true;
			mThread.Name = "GameServer";
			mThread.Start();
		}

		public void Stop()
		{
			HttpListener listener = mListener;
			mListener = null;
			if (listener != null)
			{
				listener.Stop();
				listener.Close();
			}
			if (mThread != null)
			{
				mThread.Join(2000);
				mThread = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		private static int FreeLoopbackPort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int free = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return free;
		}

		private void Listen(HttpListener listener)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;		// stopped
				}
				ThreadPool.QueueUserWorkItem(state => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			try
			{
				HttpListenerRequest request = context.Request;
				int code = 200;
				string text;
				if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/vmh/gate")
				{
					code = 404;
					text = "not found";
				}
				else
				{
					string body;
					using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
					{
						body = reader.ReadToEnd();
					}
					try
					{
						text = HandleRequest(body);
					}
					catch (Exception e) when (e is FormatException || e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
					{
						code = 400;
						text = "bad request: " + e.Message;
						Print(text);
					}
				}
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				context.Response.StatusCode = code;
				context.Response.ContentType = code == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				try { context.Response.Abort(); } catch (Exception) { }
			}
		}

		/// <summary>
		/// Answers one form body "jso=&lt;escaped JSON&gt;&amp;stamp=&lt;stamp&gt;" with the reply JSON, as
		/// POST /vmh/gate does. Throws FormatException, JsonException or KeyNotFoundException on a
		/// malformed body.
		/// </summary>
		public string HandleRequest(string body)
		{
			string jso = null;
			int stamp = 0;
			foreach (string part in (body ?? string.Empty).Split('&'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && part.Substring(0, eq) == "jso")
				{
					jso = WebUtility.UrlDecode(part.Substring(eq + 1));
				}
				else if (eq > 0 && part.Substring(0, eq) == "stamp")
				{
					int.TryParse(WebUtility.UrlDecode(part.Substring(eq + 1)), NumberStyles.None, CultureInfo.InvariantCulture, out stamp);
				}
			}
			if (jso == null)
			{
				throw new FormatException("no jso field");
			}

			List<string> aut = new List<string>();
			List<Envelope> envelopes = new List<Envelope>();
			using (JsonDocument document = JsonDocument.Parse(jso))
			{
				JsonElement root = document.RootElement.GetProperty("vum-env");
				foreach (JsonElement item in root.GetProperty("aut").EnumerateArray())
				{
					aut.Add(Text(item));
				}
				foreach (JsonElement item in root.GetProperty("vum").EnumerateArray())
				{
					Envelope envelope = new Envelope();
					envelope.rawKind = item.GetProperty("kin").GetString() ?? string.Empty;
					envelope.kind = KindOf(envelope.rawKind);
					envelope.ord = 1;
					JsonElement att, ord, pay;
					if (item.TryGetProperty("att", out att) && att.ValueKind == JsonValueKind.Object
						&& att.TryGetProperty("ord", out ord) && ord.ValueKind == JsonValueKind.Number)
					{
						envelope.ord = ord.GetInt32();
					}
					if (item.TryGetProperty("pay", out pay) && pay.ValueKind == JsonValueKind.Array)
					{
						foreach (JsonElement value in pay.EnumerateArray())
						{
							envelope.pay.Add(Text(value));
						}
					}
					envelopes.Add(envelope);
				}
			}

			if (stamp < LowestStamp || Maintenance)
			{
				return Closed(envelopes, stamp < LowestStamp ? StatusOutOfDate : StatusOK, Maintenance ? ResultMaintenance : 0);
			}
			lock (mLock)
			{
				return Answer(aut, envelopes);
			}
		}

		private static string Text(JsonElement element)
		{
			if (element.ValueKind == JsonValueKind.String)
			{
				return element.GetString();
			}
			return element.ValueKind == JsonValueKind.Null ? null : element.GetRawText();
		}

		// The client puts its configured messagePrefix before each kind; whatever it is, the kind
		// is the known name the text ends with.
		private static string KindOf(string rawKind)
		{
			foreach (string kind in sKinds)
			{
				if (rawKind.EndsWith(kind, StringComparison.Ordinal))
				{
					return kind;
				}
			}
			return rawKind;
		}

		private static string Field(List<string> aut, int index)
		{
			return index < aut.Count && !string.IsNullOrEmpty(aut[index]) ? aut[index] : null;
		}

		private static string EmailOf(string authenticator)
		{
			if (authenticator == null)
			{
				return null;
			}
			string email = authenticator.Trim();
			while (email.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
			{
				email = email.Substring("mailto:".Length).Trim();
			}
			return email.Length > 0 ? email.ToLowerInvariant() : null;
		}

		// Authentication follows the aut forms of EMGameServerRequest.UpdateAutArray:
		// [key,"","","mailto:e",type,"?"] pre-test; [key,"","","",type] anonymous; [key,eph];
		// [key,eph,"",auth,type]; [key,"",dur,"",type]; [key,"","","mailto:e",type(,code)].
		private string Answer(List<string> aut, List<Envelope> envelopes)
		{
			string eph = Field(aut, 1);
			string dur = Field(aut, 2);
			string email = EmailOf(Field(aut, 3));
			string type = Field(aut, 4);
			string challenge = aut.Count > 5 ? aut[5] : null;
			bool hello = envelopes.Exists(e => e.kind == "Hello");

			if (challenge == "?")
			{
				return Refuse(envelopes, email != null && AccountWithEmail(email) != null ? StatusEmailKnown : StatusEmailUnknown);
			}

			if (eph == null && dur == null && email == null)
			{
				Account created = new Account();
				created.EphemeralName = NewName("eph-");
				created.DurableName = NewName("dur-");
				created.ClientType = type;
				mAccounts.Add(created);
				foreach (Envelope envelope in envelopes)
				{
					Print(envelope.kind + " -> " + StatusNewIdentity + " (new account " + created.DurableName + ")");
				}
				return Reply(0, StatusNewIdentity, created.EphemeralName, created.DurableName, string.Empty, new List<object>());
			}

			Account account;
			string replyEph = string.Empty;
			bool sendAuthenticator = email != null;
			if (eph != null)
			{
				account = mAccounts.Find(a => a.EphemeralName == eph);
				if (account == null)
				{
					bool revoked = mAccounts.Exists(a => a.mRevokedEphemeralNames.Contains(eph));
					return Refuse(envelopes, revoked ? StatusRevoked : StatusUnknownEphemeral);
				}
				replyEph = eph;
				if (email != null && hello)
				{
					Account holder = AccountWithEmail(email);
					if (holder != null && holder != account)
					{
						return Refuse(envelopes, StatusEmailInUse);
					}
					if (account.Email != email)
					{
						account.Email = email;
						account.ChallengeCode = null;
						Print("e-mail " + email + " linked to " + account.DurableName);
					}
				}
			}
			else if (dur != null)
			{
				account = mAccounts.Find(a => a.DurableName == dur);
				if (account == null)
				{
					return Refuse(envelopes, StatusUnknownDurable);
				}
				// A Hello with the durable name alone (a transfer) moves the account to the sender.
				if (hello)
				{
					replyEph = HandOver(account, type);
					sendAuthenticator = true;
				}
			}
			else
			{
				account = AccountWithEmail(email);
				if (account == null)
				{
					return Refuse(envelopes, StatusEmailUnknown);
				}
				if (string.IsNullOrEmpty(challenge))
				{
					account.ChallengeCode = RandomNumberGenerator.GetInt32(1000000).ToString("D6", CultureInfo.InvariantCulture);
					Print("challenge code for " + email + ": " + account.ChallengeCode);
					return Refuse(envelopes, StatusChallengeRequired);
				}
				if (account.ChallengeCode == null || challenge.Trim() != account.ChallengeCode)
				{
					return Refuse(envelopes, StatusWrongChallenge);
				}
				account.ChallengeCode = null;
				replyEph = HandOver(account, type);
			}

			List<object> vdm = new List<object>();
			foreach (Envelope envelope in envelopes)
			{
				vdm.Add(AnswerEnvelope(account, envelope));
			}
			string replyAuth = sendAuthenticator && account.Email != null ? "mailto:" + account.Email : string.Empty;
			return Reply(envelopes.Count, StatusOK, replyEph, account.DurableName, replyAuth, vdm);
		}

		private Account AccountWithEmail(string email)
		{
			return mAccounts.Find(a => a.Email == email);
		}

		private string NewName(string prefix)
		{
			while (true)
			{
				string name = prefix + RandomNumberGenerator.GetHexString(16, true);
				if (!mAccounts.Exists(a => a.EphemeralName == name || a.DurableName == name || a.mRevokedEphemeralNames.Contains(name)))
				{
					return name;
				}
			}
		}

		// The sender gets new names; the old device's are revoked: its ephemeral name is answered
		// -28 and its durable name is unknown (-23), so it cannot take the account back unasked.
		private string HandOver(Account account, string type)
		{
			if (account.EphemeralName != null)
			{
				account.mRevokedEphemeralNames.Add(account.EphemeralName);
			}
			account.EphemeralName = NewName("eph-");
			account.DurableName = NewName("dur-");
			account.ClientType = type;
			Print("account " + account.DurableName + " handed over to a new device");
			return account.EphemeralName;
		}

		private Dictionary<string, object> AnswerEnvelope(Account account, Envelope envelope)
		{
			int status = StatusOK;
			List<string> pay = new List<string>();
			switch (envelope.kind)
			{
				case "Hello":
					pay.Add(Json(new Dictionary<string, object> {
						{ "ClientProperties", new Dictionary<string, object> { { "latestClientVersion", LatestClientVersion } } } }));
					pay.Add(Json(PrimaryResponse(account)));
					break;
				case "UploadSnapshot":
					status = UploadSnapshot(account, envelope.pay);
					break;
				case "DownloadSnapshot":
					if (account.PrivateSnapshot == null)
					{
						status = StatusEmpty;
					}
					else
					{
						pay.Add(Json(new Dictionary<string, object> { { "privateSnapshot", account.PrivateSnapshot } }));
					}
					break;
				case "UpdateGCMRegistrationID":
				case "UpdateADMRegistrationID":
				case "UpdateAPNSDeviceToken":
					if (envelope.pay.Count == 0 || string.IsNullOrEmpty(envelope.pay[0]))
					{
						status = StatusBadPayload;
					}
					else
					{
						account.DeviceToken = envelope.pay[0];
					}
					break;
				case "SendUserFeedback":
					status = Feedback(account, envelope.pay);
					break;
				case "SubmitReceipt":
					status = SubmitReceipt(account, envelope.pay, pay);
					break;
				case "GetReceiptStatus":
					status = ReceiptStatus(account, envelope.pay, pay);
					break;
				case "FinalizeReceipt":
					Receipt finalized = ReceiptWithKey(account, envelope.pay.Count > 0 ? envelope.pay[0] : null);
					if (finalized != null)
					{
						finalized.Finalized = true;
					}
					break;
			}
			Print(envelope.kind + " -> " + status);
			return new Dictionary<string, object> {
				{ "att", new Dictionary<string, object> { { "ord", envelope.ord } } },
				{ "sta", status },
				{ "res", 0 },
				{ "pay", pay } };
		}

		private static Dictionary<string, object> PrimaryResponse(Account account)
		{
			List<object> list = new List<object>();
			foreach (Product product in sProducts)
			{
				list.Add(new Dictionary<string, object> {
					{ "ProductID", product.Id }, { "Variant", AppVariant }, { "Type", (long)product.Type }, { "Value", (long)product.Value } });
			}
			double now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
			return new Dictionary<string, object> {
				{ "ProductsInfo", new Dictionary<string, object> { { "$Products", list } } },
				{ "DataGroup", "A" },
				{ "ProfileKey", account.DurableName },
				{ "ServerTime", now.ToString("0.000", CultureInfo.InvariantCulture) } };
		}

		// Flat pairs [value, name, value, name, ...], e.g. [privateJSON, "private", parsedJSON, "parsed"].
		private int UploadSnapshot(Account account, List<string> pay)
		{
			if (pay.Count == 0 || pay.Count % 2 != 0)
			{
				return StatusBadPayload;
			}
			for (int i = 0; i < pay.Count; i += 2)
			{
				if (string.IsNullOrEmpty(pay[i + 1]) || pay[i] == null)
				{
					return StatusBadPayload;
				}
			}
			for (int i = 0; i < pay.Count; i += 2)
			{
				account.mSnapshots[pay[i + 1]] = pay[i];
				Print("snapshot " + pay[i + 1] + " stored for " + account.DurableName);
			}
			account.SnapshotVersion++;
			return StatusOK;
		}

		// [{"category":"Feedback","feedback":escapedChunk}]
		private int Feedback(Account account, List<string> pay)
		{
			if (pay.Count == 0 || pay[0] == null)
			{
				return StatusBadPayload;
			}
			string text = pay[0];
			try
			{
				using (JsonDocument document = JsonDocument.Parse(pay[0]))
				{
					JsonElement feedback;
					if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("feedback", out feedback))
					{
						text = Uri.UnescapeDataString(Text(feedback) ?? string.Empty);
					}
				}
			}
			catch (JsonException)
			{
			}
			account.mFeedback.Add(text);
			Print("feedback from " + account.DurableName + ": " + text);
			return StatusOK;
		}

		// [receipt, transactionId, variant?]; on Android the receipt is JSON {"productId","token"}.
		private int SubmitReceipt(Account account, List<string> args, List<string> pay)
		{
			Receipt receipt = new Receipt();
			receipt.Key = "0";
			receipt.Data = args.Count > 0 ? args[0] : null;
			receipt.TransactionId = args.Count > 1 ? args[1] : null;
			receipt.Variant = args.Count > 2 ? args[2] : null;
			receipt.ProductId = ProductIdOf(receipt.Data);
			account.mReceipts.Add(receipt);

			if (!mAcceptReceipts)
			{
				// Taken for polling; its status then answers unpaid, which the client reads as refused.
				Print("receipt for " + (receipt.ProductId ?? "?") + " refused: billing answers unpaid");
				receipt.Key = "receipt-" + (++mReceiptCounter).ToString(CultureInfo.InvariantCulture);
				pay.Add(receipt.Key);
				return StatusOK;
			}
			Product product = Array.Find(sProducts, p => p.Id == receipt.ProductId);
			if (product == null || (receipt.Variant != null && receipt.Variant != AppVariant))
			{
				return StatusProductMismatch;
			}
			Receipt earlier = account.mReceipts.Find(r => r != receipt && r.Accepted && r.TransactionId != null && r.TransactionId == receipt.TransactionId);
			if (earlier != null)
			{
				account.mReceipts.Remove(receipt);
				pay.Add(earlier.Key);
				return StatusOK;
			}
			receipt.Key = "receipt-" + (++mReceiptCounter).ToString(CultureInfo.InvariantCulture);
			receipt.Accepted = true;
			pay.Add(receipt.Key);
			return StatusOK;
		}

		private static string ProductIdOf(string data)
		{
			if (data == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(data))
				{
					JsonElement id;
					if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("productId", out id))
					{
						return Text(id);
					}
				}
			}
			catch (JsonException)
			{
			}
			return null;
		}

		// [receiptKey]: a refused receipt is unpaid (a negative state), an accepted one is in the
		// final state, and an unknown one is -2.
		private int ReceiptStatus(Account account, List<string> args, List<string> pay)
		{
			Receipt receipt = ReceiptWithKey(account, args.Count > 0 ? args[0] : null);
			if (receipt == null)
			{
				return StatusEmpty;
			}
			pay.Add(receipt.Accepted ? ReceiptFinalState : ReceiptUnpaidState);
			return StatusOK;
		}

		private static Receipt ReceiptWithKey(Account account, string key)
		{
			if (key == null || key == "0")
			{
				return null;
			}
			return account.mReceipts.Find(r => r.Key == key);
		}

		private string Refuse(List<Envelope> envelopes, int status)
		{
			foreach (Envelope envelope in envelopes)
			{
				Print(envelope.kind + " -> " + status);
			}
			return Json(new Dictionary<string, object> {
				{ "aut", new List<object> { 0, status, 0 } },
				{ "vdm", new List<object>() } });
		}

		// Every envelope answered with the status and res given, and nothing done.
		private string Closed(List<Envelope> envelopes, int status, int result)
		{
			List<object> vdm = new List<object>();
			foreach (Envelope envelope in envelopes)
			{
				Print(envelope.kind + " -> " + status + " res " + result);
				vdm.Add(new Dictionary<string, object> {
					{ "att", new Dictionary<string, object> { { "ord", envelope.ord } } },
					{ "sta", status },
					{ "res", result },
					{ "pay", new List<object>() } });
			}
			return Json(new Dictionary<string, object> {
				{ "aut", new List<object> { envelopes.Count, StatusOK, 0 } },
				{ "vdm", vdm } });
		}

		private static string Reply(int envelopeCount, int status, string eph, string dur, string auth, List<object> vdm)
		{
			return Json(new Dictionary<string, object> {
				{ "aut", new List<object> { envelopeCount, status, 0, eph ?? string.Empty, dur ?? string.Empty, auth ?? string.Empty } },
				{ "vdm", vdm } });
		}

		private static string Json(object value)
		{
			return JsonSerializer.Serialize(value, sJsonOptions);
		}

		private void Print(string line)
		{
			lock (mLogLock)
			{
				TextWriter writer = Log ?? Console.Out;
				writer.WriteLine(line);
				writer.Flush();
			}
		}
	}
}
