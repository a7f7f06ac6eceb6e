/*
 * Connects to a license server over HTTPS, validating the server only by comparing its certificate
 * public key with a fixed string. It keeps the current license, status and active sessions, and
 * holds a session open with a timer-driven keep-alive. RefreshLicenseAsync reads the server
 * version, license and session list, then acquires a session for the current user. UseLicenseAsync
 * runs that refresh before starting the keep-alive, and FreeLicenseAsync stops the keep-alive
 * before releasing the session. All calls share one lazily built HttpClient, which is rebuilt
 * whenever the observed server URL changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses;
using Metadata;
using Newtonsoft.Json;

namespace Telvatec.Syretia.Logic.LicenseChecker
{
	/// <summary>
	/// Checker for license
	/// </summary>
	public class LicenseCheckerClient : ILicenseChecker, IDisposable
	{
		/// <summary>
		/// HttpOnCertValidationHandler accepts a server certificate only when its
		/// GetPublicKeyString output equals this value exactly.
		/// </summary>
		private static readonly string PublicKeyString = "SERVER_PUBLIC_KEY_PLACEHOLDER";

		/// <summary>
		/// Ticks every 10 seconds while enabled; each tick re-acquires the session on the server,
		/// so it acts as a keep-alive.
		/// </summary>
		private readonly Timer aliveTimer;

		private readonly ObservableValue<string> licenseServerUrl;

		private readonly ILogging logger;

		/// <summary>
		/// Built in the constructor and used as the last path segment of the acquire and release
		/// URLs.
		/// </summary>
		private readonly string userIdentifier;

		/// <summary>
		/// Shared client, created lazily by GetHttpClient() and replaced whenever the observed
		/// server URL changes.
		/// </summary>
		private HttpClient httpClient;

		private LicenseStatus _status;

		private readonly LicenseMode mode;

		private LicenseDetails _license;

		private string _errorMessage;

		private Version _licenseServiceVersion;

		private Dictionary<string, Session> _activeSessions;

		private bool isDemo;

		private string _serviceRegistrationKey;

		private EventHandler<LicenseStatus> _statusChanged;

		private EventHandler<LicenseStatus> _sessionDied;

		/// <summary>
		/// Event raised when status of license changed.
		/// </summary>
		public event EventHandler<LicenseStatus> StatusChanged
		{
			// Lock-free subscription: combining is retried until CompareExchange confirms no other
			// thread changed the field in between.
			add
			{
				EventHandler<LicenseStatus> eventHandler = this._statusChanged;
				EventHandler<LicenseStatus> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<LicenseStatus> value2 = (EventHandler<LicenseStatus>)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref this._statusChanged, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler<LicenseStatus> eventHandler = this._statusChanged;
				EventHandler<LicenseStatus> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<LicenseStatus> value2 = (EventHandler<LicenseStatus>)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref this._statusChanged, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
		}

		/// <summary>
		/// Event raised when session killed on license server.
		/// </summary>
		public event EventHandler<LicenseStatus> SessionDied
		{
			// Same compare-and-swap retry as StatusChanged, applied to the SessionDied delegate.
			add
			{
				EventHandler<LicenseStatus> eventHandler = this._sessionDied;
				EventHandler<LicenseStatus> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<LicenseStatus> value2 = (EventHandler<LicenseStatus>)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref this._sessionDied, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler<LicenseStatus> eventHandler = this._sessionDied;
				EventHandler<LicenseStatus> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<LicenseStatus> value2 = (EventHandler<LicenseStatus>)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref this._sessionDied, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
		}

		/// <inheritdoc />
		public LicenseStatus Status
		{
			get
			{
				return this._status;
			}
			// StatusChanged is raised on every assignment, even when the new value equals the old
			// one.
			private set
			{
				this._status = value;
				this._statusChanged?.Invoke(this, value);
			}
		}

		/// <inheritdoc />
		public string ErrorMessage
		{
			get
			{
				return this._errorMessage;
			}
			private set
			{
				this._errorMessage = value;
			}
		}

		/// <inheritdoc />
		public Version LicenseServiceVersion
		{
			get
			{
				return this._licenseServiceVersion;
			}
			private set
			{
				this._licenseServiceVersion = value;
			}
		}

		/// <inheritdoc />
		public Dictionary<string, Session> ActiveSessions
		{
			get
			{
				return this._activeSessions;
			}
			private set
			{
				this._activeSessions = value;
			}
		}

		/// <inheritdoc />
		public bool IsDemo
		{
			get
			{
				return this.isDemo;
			}
			set
			{
				this.isDemo = value;
			}
		}

		public string ServiceRegistrationKey
		{
			get
			{
				return this._serviceRegistrationKey;
			}
			private set
			{
				this._serviceRegistrationKey = value;
			}
		}

		/// <inheritdoc />
		public bool HasProOption
		{
			// Demo mode grants the Pro option unconditionally. Otherwise it needs a valid status
			// and a product feature whose name matches case-insensitively. Null features or names
			// count as no match.
			get
			{
				if (!this.IsDemo)
				{
					if (this.StatusValid)
					{
						return (this.License?.ProductFeatures?.Any((ProductFeature feature) => (feature?.Name?.Equals("Telvatec.Syretia.Modules.Interop.Viewer.Pro", StringComparison.OrdinalIgnoreCase)).GetValueOrDefault())).GetValueOrDefault();
					}
					return false;
				}
				return true;
			}
		}

		/// <inheritdoc />
		public bool HasIgesOption
		{
			// Unlike HasProOption, this ignores IsDemo and Status and only looks for a matching
			// feature name. It is false when there is no license or feature list.
			get
			{
				return (this.License?.ProductFeatures?.Any((ProductFeature feature) => feature.Name.Equals("Telvatec.Syretia.Modules.InteropViewer.Iges", StringComparison.OrdinalIgnoreCase))).GetValueOrDefault();
			}
		}

		/// <inheritdoc />
		public bool StatusValid
		{
			// Only HasLicense and Self count as valid. Every other status, including
			// DevelopmentLicense set by CheckLicense, yields false.
			get
			{
				switch (Status)
				{
				default:
					return false;
				case LicenseStatus.HasLicense:
				case LicenseStatus.Self:
					return true;
				}
			}
		}

		/// <inheritdoc />
		public LicenseDetails License
		{
			get
			{
				return this._license;
			}
			private set
			{
				// Reference comparison: assigning the same instance raises nothing. A new instance
				// raises StatusChanged with the unchanged current Status.
				if (this._license == value)
				{
					return;
				}
				this._license = value;
				this._statusChanged?.Invoke(this, Status);
			}
		}

		/// <summary>
		/// Every mode other than Viewer uses IfViewer's id. The id forms the licenses/{ClientId}
		/// route segment.
		/// </summary>
		private string ClientId
		{
			get
			{
				if (this.mode != LicenseMode.Viewer)
				{
					return IfViewer.ClientId;
				}
				return InteropViewer.ClientId;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LicenseCheckerClient(ILogging logger, ObservableValue<string> licenseServerUrl, LicenseMode mode)
		{
			this.logger = logger;
			this.licenseServerUrl = licenseServerUrl;
			licenseServerUrl.OnValueChanged += OnLicenseServerUrlChanged;
			this.mode = mode;
			string input = WindowsIdentity.GetCurrent().Name + Environment.MachineName;
			this.userIdentifier = Regex.Replace(input, "[^A-Za-z0-9]", "");
			// The timer starts disabled; UseLicenseAsync enables it and FreeLicenseAsync disables
			// it.
			aliveTimer = new Timer(TimeSpan.FromSeconds(10.0).TotalMilliseconds);
			aliveTimer.Elapsed += AliveTimerOnElapsed;
		}

		~LicenseCheckerClient()
		{
			Dispose(disposing: false);
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both the finalizer and Dispose() arrive here, and the timer and current HTTP client are
		/// disposed in either case.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			aliveTimer?.Dispose();
			httpClient?.Dispose();
		}

		private async void AliveTimerOnElapsed(object sender, ElapsedEventArgs e)
		{
			// Skips ticks that arrive after the timer has been disabled.
			if (aliveTimer == null || !aliveTimer.Enabled)
			{
				return;
			}
			// Disabling before the await prevents overlapping ticks while a request is in flight.
			// The timer is re-enabled only on success; a failed acquire stops the keep-alive and
			// raises SessionDied with the current Status.
			aliveTimer.Enabled = false;
			if (await AcquireLicenseAsync())
			{
				aliveTimer.Enabled = true;
			}
			else
			{
				logger.Error("Failed to acquire license during timer elapsed.");
				this._sessionDied?.Invoke(this, Status);
			}
		}

		/// <summary>
		/// Load a license.
		/// </summary>
		public async Task<LicenseDetails> LoadLicenseAsync(string path)
		{
			logger.Info("Loading license or starting in demo mode.");
			// When the file is missing there are no server calls, and whatever License already
			// holds is returned, null if never loaded. Upload or refresh exceptions are logged
			// rather than thrown.
			if (File.Exists(path))
			{
				try
				{
					string json = File.ReadAllText(path);
					await SetLicenseAsync(json);
					await RefreshLicenseAsync();
				}
				catch (Exception exc)
				{
					logger.Error(exc, "Failed to load license.");
				}
			}
			return License;
		}

		public bool IsViewerInIc
		{
			get
			{
				if (mode == LicenseMode.Viewer)
				{
					// When true, UseLicenseAsync and TryContactLicenseServer skip the server
					// entirely and report Self.
					return Assembly.GetEntryAssembly()?.ManifestModule.Name == InteropViewer.ViewerInIcModuleName;
				}
				return false;
			}
		}

		private string GetMessagesFromException(Exception exc)
		{
			// Output holds the outermost message first, then each inner message on its own line.
			StringBuilder stringBuilder = new StringBuilder(exc.Message);
			while (exc.InnerException != null)
			{
				stringBuilder.Append(Environment.NewLine + exc.InnerException.Message);
				exc = exc.InnerException;
			}
			return stringBuilder.ToString();
		}

		private void CheckLicense(LicenseResponse serverResponse)
		{
			// Finds NamePair.Pairs entries whose First matches the registration key
			// case-insensitively; with no match the response is left untouched. With a match, a
			// LicenseId equal to a matching Second gives DevelopmentLicense, another LicenseId
			// only logs, and a null LicenseId gives ForbiddenLicense. Status is changed on
			// serverResponse in place, so callers read the adjusted value.
			List<NamePair> list = (from cert in NamePair.Pairs
				where string.Equals(cert.First, serverResponse.Details.RegistrationKey, StringComparison.OrdinalIgnoreCase)
				select cert).ToList();
			if (list.Count <= 0)
			{
				return;
			}
			if (serverResponse.Details.LicenseId != null)
			{
				if (list.Any((NamePair cert) => string.Equals(cert.Second, serverResponse.Details.LicenseId, StringComparison.OrdinalIgnoreCase)))
				{
					logger.Warn("Using license id: \"" + serverResponse.Details.LicenseId + "\", this is HIGHLY unsecure. Only use during development.");
					serverResponse.Status = LicenseStatus.DevelopmentLicense;
				}
				else
				{
					logger.Debug("Using license id: \"" + serverResponse.Details.LicenseId + "\", this file contains valid certificate with absolute path.");
				}
			}
			else
			{
				string text = LicenseServiceVersion?.ToString() ?? "unknown";
				logger.Error("Using license id: \"" + serverResponse.Details.LicenseId + "\", this file contains ABSOLUTE PATH TO CERTIFICATE. This may not work on another PCs! Legacy license server version: " + text);
				serverResponse.Status = LicenseStatus.ForbiddenLicense;
			}
		}

		/// <summary>
		/// Set calling client to use license. Reserves license in license server.
		/// </summary>
		/// <returns>True if license server allowed using license.</returns>
		public bool UseLicense()
		{
			// Blocks the caller until UseLicenseAsync completes. ConfigureAwait(false) lets its
			// continuations resume without the caller's synchronization context.
			return UseLicenseAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter()
				.GetResult();
		}

		/// <summary>
		/// Set calling client to use license. Reserves license in license server.
		/// </summary>
		/// <returns>True if license server allowed using license.</returns>
		public async Task<bool> UseLicenseAsync()
		{
			logger.Debug("Using license.");
			// The refresh must come first so StatusValid reflects the server's answer. The
			// keep-alive is enabled before the final acquire, so if that acquire fails the timer
			// still retries. RefreshLicenseAsync has already made one acquire attempt on success.
			if (IsViewerInIc)
			{
				Status = LicenseStatus.Self;
				return true;
			}
			await RefreshLicenseAsync().ConfigureAwait(continueOnCapturedContext: false);
			if (!StatusValid)
			{
				return false;
			}
			if (aliveTimer != null)
			{
				aliveTimer.Enabled = true;
			}
			return await AcquireLicenseAsync().ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Free calling license from license server.
		/// </summary>
		public async void FreeLicense()
		{
			await FreeLicenseAsync();
		}

		/// <summary>
		/// Free calling license from license server.
		/// </summary>
		public async Task FreeLicenseAsync()
		{
			logger.Debug("Freeing license.");
			// Stopping the timer first keeps a pending tick from re-acquiring the session after
			// release.
			if (aliveTimer != null)
			{
				aliveTimer.Enabled = false;
			}
			try
			{
				// The HTTP status returned by the release is ignored; only exceptions are logged.
				await ReleaseOwnLicenseAsync();
			}
			catch (Exception exc)
			{
				logger.Error(exc, "Failed to release license on server.");
			}
		}

		/// <summary>
		/// Ping server.
		/// </summary>
		/// <returns>Status of the license reported by the server.</returns>
		public LicenseStatus TryContactLicenseServer(string address)
		{
			// Uses a throwaway client for the given address instead of the shared one, so a
			// candidate server can be probed without changing licenseServerUrl. The calls block
			// synchronously, and any exception becomes Error with the innermost message stored in
			// ErrorMessage.
			logger.Debug("Trying to contact server at: " + address);
			try
			{
				if (IsViewerInIc)
				{
					Status = LicenseStatus.Self;
					return LicenseStatus.Self;
				}
				using HttpClient httpClient = GetHttpClient(address);
				using HttpResponseMessage httpResponseMessage = httpClient.GetAsync("licenses/ping").ConfigureAwait(continueOnCapturedContext: false).GetAwaiter()
					.GetResult();
				if (httpResponseMessage?.IsSuccessStatusCode != true)
				{
					// ErrorMessage receives HttpResponseMessage.ToString(), which includes the
					// status code, reason phrase and headers.
					ErrorMessage = httpResponseMessage.ToString();
					return LicenseStatus.InvalidResponse;
				}
				string content = httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter()
					.GetResult();
				LicenseResponse serverResponse = JsonConvert.DeserializeObject<LicenseResponse>(content);
				// The server's status passes through CheckLicense before being returned, so
				// registration key pairs can override it.
				CheckLicense(serverResponse);
				ErrorMessage = "Success";
				return serverResponse.Status;
			}
			catch (Exception exc)
			{
				ErrorMessage = GetLastMessageFromException(exc);
				return LicenseStatus.Error;
			}
		}

		private string GetLastMessageFromException(Exception exc)
		{
			// Returns only the innermost message, unlike GetMessagesFromException, which joins all
			// of them.
			while (exc.InnerException != null)
			{
				exc = exc.InnerException;
			}
			return exc.Message;
		}

		private bool HttpOnCertValidationHandler(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			logger.Trace("Validation of certificate.");
			// The chain and sslPolicyErrors are not consulted. A null certificate yields false.
			return certificate?.GetPublicKeyString()?.Equals(PublicKeyString) == true;
		}

		private HttpClient GetHttpClient(string baseAddress)
		{
			logger.Debug("Getting client to server.");
			HttpClient httpClient = new HttpClient(new WebRequestHandler
			{
				ServerCertificateValidationCallback = HttpOnCertValidationHandler
			}, disposeHandler: true);
			// ServicePointManager is process-wide, so this setting affects every connection in the
			// application and is reapplied each time a client is built.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			try
			{
				httpClient.BaseAddress = new Uri(baseAddress);
			}
			catch (Exception)
			{
			}
			// Every request made with this client asks for JSON responses.
			httpClient.DefaultRequestHeaders.Accept.Clear();
			MediaTypeWithQualityHeaderValue item = new MediaTypeWithQualityHeaderValue("application/json");
			httpClient.DefaultRequestHeaders.Accept.Add(item);
			return httpClient;
		}

		private void OnLicenseServerUrlChanged(object sender, string value)
		{
			// Builds a client for the new URL and swaps it in, cancelling requests still running
			// on the old one.
			SetHttpClient(GetHttpClient(value));
		}

		private void SetHttpClient(HttpClient client)
		{
			// In-flight calls on the previous client end with cancellation before it is disposed
			// and replaced.
			httpClient?.CancelPendingRequests();
			httpClient?.Dispose();
			httpClient = client;
		}

		private HttpClient GetHttpClient()
		{
			HttpClient client = httpClient;
			// The first use builds the client from the current observed URL value.
			if (client == null)
			{
				client = GetHttpClient(licenseServerUrl.Value);
				SetHttpClient(client);
			}
			return client;
		}

		private async Task SetLicenseAsync(string json)
		{
			logger.Trace("Setting license.");
			// SerializeObject on a string produces a JSON string literal, so the file text is sent
			// quoted and escaped. For example, {"a":1} is posted as "{\"a\":1}". A non-success
			// reply throws from EnsureSuccessStatusCode, and LoadLicenseAsync catches it.
			StringContent content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
			using HttpResponseMessage httpResponseMessage = await GetHttpClient().PostAsync("licenses/ping", content);
			httpResponseMessage?.EnsureSuccessStatusCode();
		}

		private async Task<bool> AcquireLicenseAsync()
		{
			logger.Trace("Acquiring license.");
			try
			{
				if (userIdentifier == null)
				{
					return false;
				}
				// In Viewer mode a server older than 2.0 is refused without a request. An unknown
				// (null) version is allowed through.
				if (mode == LicenseMode.Viewer && LicenseServiceVersion != null && LicenseServiceVersion < new Version(2, 0))
				{
					Status = LicenseStatus.ForbiddenLicense;
					return false;
				}
				// The Session body is sent with a PUT to
				// licenses/{ClientId}/current/{userIdentifier}.
				StringContent content = new StringContent(JsonConvert.SerializeObject(new Session
				{
					UserName = WindowsIdentity.GetCurrent().Name,
					MachineName = Environment.MachineName,
					Mode = mode
				}), Encoding.UTF8, "application/json");
				string requestUriString = Uri.EscapeUriString(userIdentifier);
				using HttpResponseMessage httpResponseMessage = await GetHttpClient().PutAsync("licenses/" + ClientId + "/current/" + requestUriString, content).ConfigureAwait(continueOnCapturedContext: false);
				if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
				{
					return true;
				}
				// A 400 body is decoded as ResponseError and its code is mapped to a status; for
				// example AllLicensesUsed becomes AttemptedLimitReached. LicenseInvalid leaves a
				// LicenseFileNotFound status in place, and unlisted codes leave Status unchanged.
				if (httpResponseMessage.StatusCode == HttpStatusCode.BadRequest)
				{
					ResponseError responseError = JsonConvert.DeserializeObject<ResponseError>(await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false));
					switch (responseError.Code)
					{
					case LicenseServerResponseCodes.AllLicensesUsed:
						Status = LicenseStatus.AttemptedLimitReached;
						break;
					case LicenseServerResponseCodes.LicenseExpired:
						Status = LicenseStatus.Expired;
						break;
					case LicenseServerResponseCodes.LicenseInvalid:
						if (Status != LicenseStatus.LicenseFileNotFound)
						{
							Status = LicenseStatus.InvalidResponse;
						}
						break;
					case LicenseServerResponseCodes.LicenseNotFound:
						Status = LicenseStatus.InvalidContent;
						break;
					}
				}
				// Returns false for the 400 case. Other 2xx codes such as 201 or 204 still return
				// true.
				return httpResponseMessage.IsSuccessStatusCode;
			}
			catch (HttpRequestException ex)
			{
				// Only HttpRequestException sets Error. Every other exception leaves Status as it
				// was, and both paths return false.
				Status = LicenseStatus.Error;
				if (!(ex.InnerException is WebException))
				{
					return false;
				}
			}
			catch
			{
			}
			return false;
		}

		private async Task<HttpStatusCode> ReleaseOwnLicenseAsync()
		{
			logger.Trace("Releasing license.");
			if (userIdentifier == null)
			{
				return HttpStatusCode.InternalServerError;
			}
			// The same route as the acquire, with DELETE; the status code is passed back, and
			// InternalServerError is returned when no response exists.
			string requestUriString = Uri.EscapeUriString(userIdentifier);
			HttpResponseMessage httpResponseMessage = await GetHttpClient().DeleteAsync("licenses/" + ClientId + "/current/" + requestUriString);
			return httpResponseMessage?.StatusCode ?? HttpStatusCode.InternalServerError;
		}

		private async Task RefreshLicenseAsync()
		{
			logger.Debug("Getting new license information from server.");
			// Resetting these first keeps values from an earlier refresh from surviving a failed
			// call. The version is fetched before the license because CheckLicense's log and
			// AcquireLicenseAsync read LicenseServiceVersion.
			ErrorMessage = "Success";
			LicenseServiceVersion = null;
			ActiveSessions = null;
			try
			{
				using (HttpResponseMessage httpResponseMessage = await GetHttpClient().GetAsync("licenses/version").ConfigureAwait(continueOnCapturedContext: false))
				{
					if (httpResponseMessage?.IsSuccessStatusCode == true)
					{
						string result = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
						LicenseServiceVersion = JsonConvert.DeserializeObject<Version>(result);
					}
				}
				using (HttpResponseMessage httpResponseMessage = await GetHttpClient().GetAsync("licenses/ping").ConfigureAwait(continueOnCapturedContext: false))
				{
					if (httpResponseMessage?.IsSuccessStatusCode == true)
					{
						string content = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
						LicenseResponse licenseResponse = JsonConvert.DeserializeObject<LicenseResponse>(content);
						CheckLicense(licenseResponse);
						// Writes the field directly, skipping the License setter's event. The
						// Status assignment below then raises StatusChanged once, with the new
						// details already in place.
						_license = licenseResponse.Details;
						ServiceRegistrationKey = licenseResponse.ServiceRegistrationKey;
						Status = licenseResponse.Status;
						// The result is ignored here, but a failed acquire can overwrite Status
						// through its 400 mapping.
						await AcquireLicenseAsync().ConfigureAwait(continueOnCapturedContext: false);
					}
					else
					{
						// A failed ping clears the license and key, and reports InvalidResponse.
						_license = null;
						ServiceRegistrationKey = string.Empty;
						Status = LicenseStatus.InvalidResponse;
					}
				}
				using (HttpResponseMessage httpResponseMessage = await GetHttpClient().GetAsync("licenses/" + ClientId).ConfigureAwait(continueOnCapturedContext: false))
				{
					if (httpResponseMessage?.IsSuccessStatusCode == true)
					{
						string content2 = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
						// Sessions are keyed by string, and ActiveSessions stays null if this
						// request fails.
						ActiveSessions = JsonConvert.DeserializeObject<Dictionary<string, Session>>(content2);
					}
				}
			}
			catch (HttpRequestException exc2)
			{
				// Both handlers reset to the same error state, and ErrorMessage collects the full
				// chain of exception messages.
				_license = null;
				Status = LicenseStatus.Error;
				ServiceRegistrationKey = string.Empty;
				ErrorMessage = GetMessagesFromException(exc2);
			}
			catch (Exception exc)
			{
				_license = null;
				Status = LicenseStatus.Error;
				ServiceRegistrationKey = string.Empty;
				ErrorMessage = GetMessagesFromException(exc);
			}
		}
	}
}
