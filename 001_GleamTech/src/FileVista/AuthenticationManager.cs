using System;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Threading;
using System.Web;
using Microsoft.Win32.SafeHandles;
using GleamTech.Cryptography;
using GleamTech.FileVista.Models;
using Security = GleamTech.Security;

namespace GleamTech.FileVista
{
	public class AuthenticationManager
	{
		private const string SessionKey = "FileVista.User";
		private const string ExternalUserCookieName = "FileVista.ExternalUser";

		private const string RememberedUserCookieName = "FileVista.RememberedUser";

		//Users that are logged in: TKey: SessionId.Username, TValue:User
		private readonly ConcurrentDictionary<string, User> _loggedInUsers;

		public AuthenticationManager()
		{
			_loggedInUsers = new ConcurrentDictionary<string, User>();
		}

		public void Authenticate(HttpContext context)
		{
			if (context.Session == null)
				throw new ApplicationException(Resources.Strings.Error_SessionDisabled);

			//First check if we have internal (session linked) and active user already
			User user = null;
			string sessionUsername = context.Session[SessionKey] as string;
			if (sessionUsername != null)
			{
				var userKey = context.Session.SessionID + "." + sessionUsername;
				_loggedInUsers.TryGetValue(userKey, out user);
			}

			if (user != null)
			{
				//If user is logged in via external login then use it only if the cookie exists yet. Otherwise delete it
				if (user.LoggedInByExternal && GetExternalUserCookie(context) == null)
					LogoutUser(user);
				else
					SetContextUser(context, user);

				return;
			}

			//If we are on IIS and windows authentication is enabled then link FileVista user with
			//authenticated windows user which name is the first found in Users table and authenticate FileVista client automatically
			if (context.User != null && context.User.Identity.IsAuthenticated && !string.IsNullOrEmpty(context.Request.ServerVariables["SERVER_SOFTWARE"]))
			{
				TryAutoLoginFromWindows(context);
				return;
			}

			//Check if Trusted Authentication is enabled and an External User cookie exists
			HttpCookie externalUserCookie = GetExternalUserCookie(context);
			if (externalUserCookie != null)
			{
				AutoLoginExternal(context, context.Server.UrlDecode(externalUserCookie["name"]), externalUserCookie["hash"]);
				return;
			}

			//Check if a remember user cookie exists
			HttpCookie rememberUserCookie = GetRememberedUserCookie(context);
			if (rememberUserCookie != null)
				TryAutoLoginFromCookie(context, rememberUserCookie["name"], rememberUserCookie["expiry"], rememberUserCookie["hash"]);
		}

		private HttpCookie GetExternalUserCookie(HttpContext context)
		{
			//Check if an External User cookie exists
			HttpCookie externalUserCookie = context.Request.Cookies[ExternalUserCookieName];
			if (externalUserCookie == null)
			{
				//Maybe cookies are encoded to prevent erroneous ASP.NET cookie encoding, so try reading encoded cookies also
				externalUserCookie = context.Request.Cookies[context.Server.UrlEncode(ExternalUserCookieName)];
			}

			if (externalUserCookie != null && !string.IsNullOrEmpty(externalUserCookie["name"]) && !string.IsNullOrEmpty(externalUserCookie["hash"]))
				return externalUserCookie;

			return null;
		}

		private static HttpCookie GetRememberedUserCookie(HttpContext context)
		{
			HttpCookie rememberedUserCookie = context.Request.Cookies[RememberedUserCookieName];
			if (rememberedUserCookie != null && !string.IsNullOrEmpty(rememberedUserCookie["name"]) && !string.IsNullOrEmpty(rememberedUserCookie["hash"]))
				return rememberedUserCookie;

			return null;
		}

		public void SetContextUser(HttpContext context, User user)
		{
			context.User = user;

			Thread.CurrentThread.CurrentUICulture = user.DisplayCulture;
			Thread.CurrentThread.CurrentCulture = user.FormatCulture;
		}

		private void TryAutoLoginFromWindows(HttpContext context)
		{
			User user = LoginUser(context, true, context.User.Identity.Name, null, null);
			if (user == null)
			{
				context.Response.ContentType = "text/html";
				context.Response.Write("Login failed for Windows User <b>" + HttpUtility.HtmlEncode(context.User.Identity.Name) + "</b> !");
				context.Response.Write("<br>There is no FileVista user defined with the same name.");
				context.Response.End();
			}
			else
				user.LoggedInByWindows = true;
		}

		private void AutoLoginExternal(HttpContext context, string username, string hash)
		{
			string calculatedHash = CryptoManager.Hash(username + FileVistaConfiguration.Current.AuthenticationKey, false);
			if (string.Compare(hash, calculatedHash, StringComparison.OrdinalIgnoreCase) != 0)
			{
				context.Response.ContentType = "text/html";
				context.Response.Write("Login failed for External User <b>" + HttpUtility.HtmlEncode(username) + "</b> !");
				context.Response.Write("<br>Provided security hash can not be validated.");
				context.Response.End();
				return;
			}

			User user = LoginUser(context, true, username, null, null);
			if (user == null)
			{
				context.Response.ContentType = "text/html";
				context.Response.Write("Login failed for External User <b>" + HttpUtility.HtmlEncode(username) + "</b> !");
				context.Response.Write("<br>There is no FileVista user defined with the same name.");
				context.Response.End();
			}
			else
				user.LoggedInByExternal = true;
		}

		private void TryAutoLoginFromCookie(HttpContext context, string username, string expiry, string hash)
		{
			long expiryTicks;
			if (!long.TryParse(expiry, out expiryTicks) || expiryTicks < DateTime.UtcNow.Ticks
				|| string.Compare(hash, GetRememberedUserHash(username, expiry), StringComparison.OrdinalIgnoreCase) != 0)
			{
				DeleteRememberedUserCookie(true);
				return;
			}

			User user = LoginUser(context, true, username, null, null);
			if (user == null)
				DeleteRememberedUserCookie(false);
		}

		public void CreateRememberedUserCookie(string username, string languageName, bool rememberLogin)
		{
			HttpContext context = HttpContext.Current;
			DateTime expires = DateTime.Now.AddMonths(3);

			context.Response.Cookies[RememberedUserCookieName]["name"] = username;
			context.Response.Cookies[RememberedUserCookieName]["language"] = languageName;

			//The hash covers the expiry and the stored password, so the login ends with the cookie or when the password changes
			if (rememberLogin)
			{
				context.Response.Cookies[RememberedUserCookieName]["expiry"] = expires.ToUniversalTime().Ticks.ToString();
				context.Response.Cookies[RememberedUserCookieName]["hash"] = GetRememberedUserHash(username, context.Response.Cookies[RememberedUserCookieName]["expiry"]);
			}

			context.Response.Cookies[RememberedUserCookieName].Path = FileVistaConfiguration.BaseCookieVirtualPath;
			context.Response.Cookies[RememberedUserCookieName].Expires = expires;
		}

		private static string GetRememberedUserHash(string username, string expiry)
		{
			UserModel userModel = ApplicationContext.DataContext.GetUser(username);
			return CryptoManager.Hash(username + expiry + (userModel != null ? userModel.Password : null) + FileVistaConfiguration.Current.AuthenticationKey, false);
		}

		public void DeleteRememberedUserCookie(bool rememberInfo)
		{
			HttpContext context = HttpContext.Current;

			context.Response.Cookies[RememberedUserCookieName].Path = FileVistaConfiguration.BaseCookieVirtualPath;

			if (rememberInfo)
			{
				context.Response.Cookies[RememberedUserCookieName]["name"] = context.Request.Cookies[RememberedUserCookieName]["name"];
				context.Response.Cookies[RememberedUserCookieName]["language"] = context.Request.Cookies[RememberedUserCookieName]["language"];
				context.Response.Cookies[RememberedUserCookieName]["hash"] = "";
				context.Response.Cookies[RememberedUserCookieName].Expires = DateTime.Now.AddMonths(3);
			}
			else
				context.Response.Cookies[RememberedUserCookieName].Expires = DateTime.Now.AddDays(-1);
		}

		public string GetRememberedUsername()
		{
			HttpCookie cookie = HttpContext.Current.Request.Cookies[RememberedUserCookieName];
			if (cookie != null && cookie["name"] != null)
				return cookie["name"];

			return string.Empty;
		}

		public string GetRememberedLanguage()
		{
			HttpCookie cookie = HttpContext.Current.Request.Cookies[RememberedUserCookieName];
			if (cookie != null && cookie["language"] != null)
				return cookie["language"];

			return string.Empty;
		}

		public void SetRememberedLanguage(HttpContext context, string languageName)
		{
			context.Response.Cookies[RememberedUserCookieName].Path = FileVistaConfiguration.BaseCookieVirtualPath;
			context.Response.Cookies[RememberedUserCookieName]["name"] = context.Request.Cookies[RememberedUserCookieName]["name"];
			context.Response.Cookies[RememberedUserCookieName]["language"] = languageName;
			context.Response.Cookies[RememberedUserCookieName]["expiry"] = context.Request.Cookies[RememberedUserCookieName]["expiry"];
			context.Response.Cookies[RememberedUserCookieName]["hash"] = context.Request.Cookies[RememberedUserCookieName]["hash"];
		}

		public User LoginUser(HttpContext context, bool isTrustedUser, string username, string password, string languageName)
		{
			UserModel userModel = ApplicationContext.DataContext.GetUser(username);
			if (userModel == null)
			{
				//If can't find user with the given username, search on windows domain for users like %\{givenUsername} or {givenUsername}@%
				//% and _ in the given username are escaped with FindUser's escape character !, so they match only themselves
				string likeUsername = username.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_");
				UserModel userFound = ApplicationContext.DataContext.FindUser(string.Format(@"%\{0}", likeUsername)) ??
									 ApplicationContext.DataContext.FindUser(string.Format("{0}@%", likeUsername));

				if (userFound == null)
					return null;

				userModel = ApplicationContext.DataContext.GetUser(userFound.Name);
			}

			//Se go on only if a trusted user is trying to login or credentials matches
			Security.LogonCredential logonCredential = null;
			if (isTrustedUser || ((userModel.Type != UserType.Application) && LogonWindowsUser(logonCredential = new Security.LogonCredential(userModel.Name, password)))
								   || CryptoManager.PasswordEquals(password, userModel.Password))
			{
				var user = new User(userModel, languageName, logonCredential);

				//Update login info if user credentials matches
				string lastDisplayCultureName = user.DisplayCulture.Name;

				//Do not save last language used if is demo mode and this is a login from administrator account
				if (FileVistaConfiguration.Current.DemoMode.Enabled && (user.ModelId == FileVistaConfiguration.Current.DemoMode.AdministratorId))
					lastDisplayCultureName = null;

				ApplicationContext.DataContext.UpdateUserLoginInfo(user.ModelId, lastDisplayCultureName, userModel.LoginCount);

				context.Session[SessionKey] = user.Name;
				string userKey = context.Session.SessionID + "." + user.Name;
				_loggedInUsers.AddOrUpdate(userKey, user, (key, oldValue) => user);

				//Contextify user
				SetContextUser(context, user);
				ApplicationContext.User_LoggedIn(context);
				
				ApplicationContext.DisposeMissingSession(context);

				return user;
			}

			return null;
		}

		public bool LoginUser(string username, string password, string languageName)
		{
			return LoginUser(HttpContext.Current, false, username, password, languageName) != null;
		}

		public void LogoutUser(User user)
		{
			HttpContext context = HttpContext.Current;
			ApplicationContext.User_LoggedOut(user);

			//Remove from logged in users list
			string userKey = context.Session.SessionID + "." + user.Name;
			_loggedInUsers.TryRemove(userKey, out user);
			context.Session[SessionKey] = null;

			//Cleanup previously created resources by or for this session
			ApplicationContext.DisposeSessionFormData(user);
		}

		private static bool LogonWindowsUser(Security.LogonCredential logonCredential)
		{
			SafeAccessTokenHandle token = logonCredential.Logon(Security.LogonType.Network);
			if (token != null)
			{
				logonCredential.Logoff(token);
				return true;
			}

			return false;
		}
	}
}
