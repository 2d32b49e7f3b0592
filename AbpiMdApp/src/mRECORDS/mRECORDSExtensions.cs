/*
 * Extension methods on the login view model that talk to a remote web API over HTTP with bearer
 * tokens: they sign in (with an optional second step that uses an SMS code), load the current user
 * and working groups, look up a per-group unknown patient id, and log out. Both Login overloads
 * store a token, then call GetCurrentUser and GetWorkingGroups, and call GetUnknownPatient only
 * when exactly one group is available. The helper requests share one header setup and one failure
 * rule: a 401 logs the user out, and any failure writes a localized ErrorString and returns false.
 * Every call blocks on `.Result` until the server answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Newtonsoft.Json;
using static AbpiMdApp.GV;
using static AbpiMdApp.Helpers;
using static AbpiMdApp.mRECORDS.mRECORDSLoginViewModel;
using static AbpiMdApp.MainWindow;

namespace AbpiMdApp.mRECORDS
{
	public static class mRECORDSExtensions
	{
		/// <summary>
		/// Fetches the signed-in user's profile with the stored UserToken and keeps it on the
		/// model. A 401 means the token is no longer accepted, so the session is reset through
		/// Logout before the expiry message is set; Logout replaces ErrorString only indirectly, so
		/// the message has to be written after it.
		/// </summary>
		public static bool GetCurrentUser(this mRECORDSLoginViewModel model)
		{
			var httpClient = new HttpClient();
			httpClient.BaseAddress = BaseAddress;
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", model.UserToken);
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			// The IP string is trimmed at the end because a trailing newline or space in a header
			// value would be sent to the server as part of the value.
			httpClient.DefaultRequestHeaders.Add("X-Client-IP", GetWebIPAddress().TrimEnd());
			httpClient.DefaultRequestHeaders.Add("X-Client-Name", "PelraDex_v" + GetCurrentVersionString());
			HttpResponseMessage getResponse = httpClient.GetAsync("api/current_user").Result;
			if (getResponse.IsSuccessStatusCode) {
				// ----------Key names must be correct and same as in the WebAPI------------
				string getResultContent = getResponse.Content.ReadAsStringAsync().Result;
				CurrentUserViewModel getResult = JsonConvert.DeserializeObject<CurrentUserViewModel>(getResultContent);
				// ------------------------------------------------------------------------
				model.CurrentUserViewModel = getResult;
				return true;
			} else {
				if (getResponse.StatusCode == HttpStatusCode.Unauthorized) {
					model.Logout();
					model.ErrorString = Localization.Get("mRECTokenExpired");
					return false;
				} else {
					model.ErrorString = Localization.Get("mRECLoginErrorGeneral");
					return false;
				}
			}
		}

		/// <summary>
		/// Needs WorkingGroupViewModel.SelectedWorkingGroup to be set already, since its OwnerId
		/// goes into the query string. Both Login overloads select a group before they call this.
		/// </summary>
		public static bool GetUnknownPatient(this mRECORDSLoginViewModel model)
		{
			var httpClient = new HttpClient();
			httpClient.BaseAddress = BaseAddress;
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", model.UserToken);
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			httpClient.DefaultRequestHeaders.Add("X-Client-IP", GetWebIPAddress().TrimEnd());
			httpClient.DefaultRequestHeaders.Add("X-Client-Name", "PelraDex_v" + GetCurrentVersionString());
			HttpResponseMessage getResponse = httpClient.GetAsync("api/patients/unknown_patient?OwnerId=" + model.WorkingGroupViewModel.SelectedWorkingGroup.OwnerId).Result;
			if (getResponse.IsSuccessStatusCode) {
				// ----------Key names must be correct and same as in the WebAPI------------
				string getResultContent = getResponse.Content.ReadAsStringAsync().Result;
				dynamic getResult = JsonConvert.DeserializeObject(getResultContent);
				// ------------------------------------------------------------------------
				model.UnknownPatientId = getResult.Id.ToObject<Guid>();
				return true;
			} else {
				if (getResponse.StatusCode == HttpStatusCode.Unauthorized) {
					model.Logout();
					model.ErrorString = Localization.Get("mRECTokenExpired");
					return false;
				} else {
					model.ErrorString = Localization.Get("mRECLoginErrorGeneral");
					return false;
				}
			}
		}

		/// <summary>
		/// Rebuilds AvailableWorkingGroups from the "MemberOf" list and then adds "OwnGroup" last
		/// if it is not null. For example, one membership plus an own group gives a count of 2.
		/// </summary>
		public static bool GetWorkingGroups(this mRECORDSLoginViewModel model)
		{
			var httpClient = new HttpClient();
			httpClient.BaseAddress = BaseAddress;
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", model.UserToken);
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			httpClient.DefaultRequestHeaders.Add("X-Client-IP", GetWebIPAddress().TrimEnd());
			httpClient.DefaultRequestHeaders.Add("X-Client-Name", "PelraDex_v" + GetCurrentVersionString());
			HttpResponseMessage getResponse = httpClient.GetAsync("api/current_user/workinggroups/state").Result;
			if (getResponse.IsSuccessStatusCode) {
				// ----------Key names must be correct and same as in the WebAPI------------
				string getResultContent = getResponse.Content.ReadAsStringAsync().Result;
				dynamic getResult = JsonConvert.DeserializeObject(getResultContent);
				List<WorkingGroup> MemberOf = getResult.MemberOf.ToObject<List<WorkingGroup>>();
				WorkingGroup ownGroup = getResult.OwnGroup.ToObject<WorkingGroup>();
				// ------------------------------------------------------------------------
				Application.Current.Dispatcher.Invoke(() => {
					model.WorkingGroupViewModel.AvailableWorkingGroups.Clear();
					foreach (WorkingGroup workingGroup in MemberOf) {
						model.WorkingGroupViewModel.AvailableWorkingGroups.Add(workingGroup);
					}
					if (ownGroup != null) {
						model.WorkingGroupViewModel.AvailableWorkingGroups.Add(ownGroup);
					}
				});
				return true;
			} else {
				if (getResponse.StatusCode == HttpStatusCode.Unauthorized) {
					model.Logout();
					model.ErrorString = Localization.Get("mRECTokenExpired");
					return false;
				} else {
					model.ErrorString = Localization.Get("mRECLoginErrorGeneral");
					return false;
				}
			}
		}

		/// <summary>
		/// Sends the token request in one of two modes. On the first pass it sends username and
		/// password. When RequiresTFA is set, it sends the SMS code and authorizes with TempToken
		/// instead. It returns true only when the user is fully signed in, and it clears LoggingIn
		/// on every path it returns from.
		/// </summary>
		public static bool Login(this mRECORDSLoginViewModel model)
		{
			try {
				model.LoggingIn = true;
				var httpClient = new HttpClient();
				httpClient.BaseAddress = BaseAddress;
				FormUrlEncodedContent loginParameters;

				if (model.RequiresTFA) {
					loginParameters = new FormUrlEncodedContent(new Dictionary<string, string> {
					{ "sms_code", model.SmsCode },
					{ "grant_type", "password" }
				});
					httpClient.DefaultRequestHeaders.Accept.Clear();
					httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", model.TempToken);
					httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				} else {
					loginParameters = new FormUrlEncodedContent(new Dictionary<string, string> {
					{ "username", model.UserName },
					{ "password", model.Password },
					{ "grant_type", "password" }
				});
				}

				httpClient.DefaultRequestHeaders.Add("X-Client-IP", GetWebIPAddress().TrimEnd());
				httpClient.DefaultRequestHeaders.Add("X-Client-Name", "PelraDex_v" + GetCurrentVersionString());
				HttpResponseMessage loginResponse = httpClient.PostAsync("oauth2/token", loginParameters).Result;
				if (loginResponse.IsSuccessStatusCode) {
					// A success response that carries a "tfa" header is only a first step: the
					// access_token it returns is kept as TempToken, and false asks the caller to
					// collect the SMS code and call Login again.
					if (loginResponse.Headers.Contains("tfa")) {
						model.RequiresTFA = true;
						// ----------Key names must be correct and same as in the WebAPI------------
						dynamic loginResult = JsonConvert.DeserializeObject(loginResponse.Content.ReadAsStringAsync().Result);
						model.TempToken = loginResult.access_token;
						// ------------------------------------------------------------------------
						model.ErrorString = string.Empty;
						model.LoggingIn = false;
						return false;
					} else {
						// ----------Key names must be correct and same as in the WebAPI------------
						string loginResultContent = loginResponse.Content.ReadAsStringAsync().Result;
						dynamic loginResult = JsonConvert.DeserializeObject(loginResultContent);
						model.UserToken = loginResult.access_token;
						// The expiry is worked out from the local UTC clock plus expires_in. For
						// example, a value of 3600 gives a time one hour after the response was
						// handled.
						model.DateOfExpiry = DateTime.UtcNow.AddSeconds((int)loginResult.expires_in);
						// ------------------------------------------------------------------------
						model.AddUserToken(model.UserName, model.UserToken, model.DateOfExpiry, false);
						// The && short-circuits, so working groups are only loaded once the user
						// profile has loaded successfully.
						if (model.GetCurrentUser() && model.GetWorkingGroups()) {
							// Exactly one group leads to the screen at index 1 after the unknown
							// patient id has been loaded. Zero groups or more than one lead to
							// index 3, and with more than one the first group is preselected. With
							// zero groups, SelectedWorkingGroup is left unchanged.
							if (model.WorkingGroupViewModel.AvailableWorkingGroups.Count == 1) {
								model.WorkingGroupViewModel.SelectedWorkingGroup = model.WorkingGroupViewModel.AvailableWorkingGroups.First();
								if (model.GetUnknownPatient()) {
									model.SelectedIndex = 1;
									// HANDLE PUT OFFLINE
									OnlineSettingsModel ons = new OnlineSettingsModel();
									Random ran = new Random();
									ons.HasBeenPutOffline = false;
									// Builds 30 characters, each picked at random from the 26
									// uppercase letters and 10 digits, before the settings object
									// is saved.
									ons.Garbage = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 30).Select(s => s[ran.Next(s.Length)]).ToArray());
									DataSerializer.SaveObject(ons);
									model.CanBePutOffline = true;
									model.ErrorString = string.Empty;
									model.OnUserLoggedIn();
									model.LoggingIn = false;
									return true;
								} else {
									model.LoggingIn = false;
									return false;
								}
							} else {
								if (model.WorkingGroupViewModel.AvailableWorkingGroups.Count > 1) {
									model.WorkingGroupViewModel.SelectedWorkingGroup = model.WorkingGroupViewModel.AvailableWorkingGroups.First();
								}
								model.SelectedIndex = 3;
								model.ErrorString = string.Empty;
								model.OnUserLoggedIn();
								model.LoggingIn = false;
								return true;
							}
						} else {
							model.LoggingIn = false;
							return false;
						}
					}
				} else {
					// A 401 from the token endpoint is handled like the "tfa" header case: the
					// body's access_token becomes TempToken and the SMS step is entered.
					if (loginResponse.StatusCode == HttpStatusCode.Unauthorized) {
						model.RequiresTFA = true;
						// ----------Key names must be correct and same as in the WebAPI------------
						dynamic loginResult = JsonConvert.DeserializeObject(loginResponse.Content.ReadAsStringAsync().Result);
						model.TempToken = loginResult.access_token;
						// ------------------------------------------------------------------------
						model.ErrorString = string.Empty;
						model.LoggingIn = false;
						return false;
					} else {
						if (loginResponse.StatusCode == HttpStatusCode.BadRequest) {
							// ----------Key names must be correct and same as in the WebAPI------------
							dynamic errorResult = JsonConvert.DeserializeObject(loginResponse.Content.ReadAsStringAsync().Result);
							// The server's error code picks the localized message. EL0001 and
							// EL0002 share one text, and any code not listed falls back to the
							// general error.
							switch ((string)errorResult.error) {
								case "EL0001":
									model.ErrorString = Localization.Get("mRECLoginErrorCredentials");
									break;
								case "EL0002":
									model.ErrorString = Localization.Get("mRECLoginErrorCredentials");
									break;
								case "EL0003":
									model.ErrorString = Localization.Get("mRECLoginErrorTFA");
									break;
								case "EL0007":
									model.ErrorString = Localization.Get("mRECLoginErrorEmailNotConfirmed");
									break;
								default:
									model.ErrorString = Localization.Get("mRECLoginErrorGeneral");
									break;
							}
							// ------------------------------------------------------------------------
							model.Password = "";
							model.SmsCode = "";
							model.TempToken = "";
							model.RequiresTFA = false;
							model.LoggingIn = false;
							return false;
						} else {
							model.ErrorString = Localization.Get("mRECLoginErrorGeneral");
							model.Password = "";
							model.SmsCode = "";
							model.TempToken = "";
							model.RequiresTFA = false;
							model.LoggingIn = false;
							return false;
						}
					}
				}
			}
			catch (HttpRequestException ex) {
				App.Log.Error(ex);
				model.Logout();
				model.ErrorString = Localization.Get("mRECLoginErrorConnection");
				model.LoggingIn = false;
				return false;
			}
			catch (Exception ex) {
				App.Log.Error(ex);
				model.Logout();
				model.ErrorString = Localization.Get("mRECLoginErrorGeneral");
				model.LoggingIn = false;
				return false;
			}
		}

		/// <summary>
		/// Restores a session from a stored username, token and expiry instead of asking the server
		/// for a new token. After that it follows the same group and screen branching as the
		/// password login, but it never touches LoggingIn.
		/// </summary>
		public static bool Login(this mRECORDSLoginViewModel model, UsernameTokenLink tokenlink)
		{
			try {
				model.UserName = tokenlink.UserName;
				model.UserToken = tokenlink.Token;
				model.DateOfExpiry = tokenlink.Expires;
				if (model.GetCurrentUser() && model.GetWorkingGroups()) {
					if (model.WorkingGroupViewModel.AvailableWorkingGroups.Count == 1) {
						model.WorkingGroupViewModel.SelectedWorkingGroup = model.WorkingGroupViewModel.AvailableWorkingGroups.First();
						if (model.GetUnknownPatient()) {
							model.SelectedIndex = 1;
							// HANDLE PUT OFFLINE
							OnlineSettingsModel ons = new OnlineSettingsModel();
							Random ran = new Random();
							ons.HasBeenPutOffline = false;
							ons.Garbage = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 30).Select(s => s[ran.Next(s.Length)]).ToArray());
							DataSerializer.SaveObject(ons);
							model.CanBePutOffline = true;
							model.ErrorString = string.Empty;
							model.OnUserLoggedIn();
							return true;
						} else {
							return false;
						}
					} else {
						if (model.WorkingGroupViewModel.AvailableWorkingGroups.Count > 1) {
							model.WorkingGroupViewModel.SelectedWorkingGroup = model.WorkingGroupViewModel.AvailableWorkingGroups.First();
						}
						model.SelectedIndex = 3;
						model.ErrorString = string.Empty;
						model.OnUserLoggedIn();
						return true;
					}
				} else {
					// A false here means GetCurrentUser or GetWorkingGroups has already set
					// ErrorString, and has already logged out if the server answered 401.
					return false;
				}
			}
			catch (HttpRequestException ex) {
				App.Log.Error(ex);
				model.Logout();
				model.ErrorString = Localization.Get("mRECLoginErrorConnection");
				return false;
			}
			catch (Exception ex) {
				App.Log.Error(ex);
				model.Logout();
				model.ErrorString = Localization.Get("mRECLoginErrorGeneral");
				return false;
			}
		}

		/// <summary>
		/// The server-side token is logged out first, while UserToken still holds it, because the
		/// next lines clear it. The nested view models are replaced with fresh instances rather
		/// than emptied, and screen index 0 is selected before the logged-out notification is
		/// raised.
		/// </summary>
		public static void Logout(this mRECORDSLoginViewModel model)
		{
			model.LogoutToken(model.UserToken);
			model.Password = "";
			model.SmsCode = "";
			model.UserToken = "";
			model.TempToken = "";
			model.RequiresTFA = false;
			model.UserName = "";
			model.WorkingGroupViewModel = new SelectWorkingGroupViewModel();
			model.UnknownPatientId = null;
			model.CurrentUserViewModel = new CurrentUserViewModel();
			model.RegistrationViewModel = new RegistrationViewModel();
			model.SelectedIndex = 0;
			model.CanBePutOffline = false;
			model.HasBeenPutOffline = false;
			model.OnUserLoggedOut();
		}
	}
}
