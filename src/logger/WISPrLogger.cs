/*
 * Logs a user into a WISPr hotspot and reports the outcome in the UI. login fetches BLOCKED_URL
 * and compares the body with CONNECTED; both are inherited from WebLogger. If they differ, it
 * pulls WISPr XML out of the page and parses it. An initial message with no error goes to
 * tryToLogin, which posts the access code to the portal's login URL and reads back a response code
 * and logoff URL. Each path ends in a LoggerResult, which showLoginNotification turns into
 * notifications, a status label, a saved logoff URL and the logoff button state.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using ZENNEVEL.Properties;
using ZENNEVEL.handler;
using ZENNEVEL.util;

namespace ZENNEVEL.logger
{
	class WISPrLogger:WebLogger
	{
		public WISPrLogger()
		{
		}

		public LoggerResult login(string user, string password, string ssid)
		{
			// Internal error is the default and stays as the result when the XML parses but is not
			// an initial message with a no-error code, since no branch below replaces it then.
			LoggerResult retResult = new LoggerResult(WISPrConstants.WISPR_RESPONSE_CODE_INTERNAL_ERROR, null);
			try
			{
				string detectResult = HttpUtils.getUrl(BLOCKED_URL);
				// A body equal to CONNECTED means the request was not redirected to a portal, so
				// the user is already online.
				if (!detectResult.Equals(CONNECTED))
				{
					string wisprXML = WISPrUtil.getWISPrXML(detectResult);
					if (wisprXML != null)
					{
						if (SWUtil.logSW)
							Console.WriteLine("WISPrLogger.login: XML Found:" + wisprXML);

						//WISPr XML was found, we must log.
						WISPrInfoHandler wisprInfo = XMLUtils.parseInfoXML(wisprXML);
						SWUtil.logToFile("WISPr Response Code: " + wisprInfo.getResponseCode());
						// Both checks must pass before credentials are sent; any other message
						// type or response code skips the login attempt.
						if (wisprInfo.getMessageType().Equals(WISPrConstants.WISPR_MESSAGE_TYPE_INITIAL) && wisprInfo.getResponseCode().Equals(WISPrConstants.WISPR_RESPONSE_CODE_NO_ERROR))
						{
							WISPrUtil.showNotification(1000, "Login", "Logging in to: " + ssid + " with accesscode: " + user + ". Please wait...", ToolTipIcon.Info);
							retResult = tryToLogin(user, password, wisprInfo, ssid);
						}
					}
					else
					{
						if (SWUtil.logSW)
							Console.WriteLine("WISPrLogger.login: XML NOT FOUND : " + detectResult);

						//No wispr info. Set return message to critical error
						retResult = new LoggerResult(WISPrConstants.WISPR_NOT_PRESENT, null);
						if (SWUtil.logSWL)
							Console.WriteLine("Invalid WISPr Hot Spot.");
						SWUtil.logToFile("WISPr Not Present");
					}
				}
				else
				{
					//Already connected
					retResult = new LoggerResult(WISPrConstants.ALREADY_CONNECTED, DEFAULT_LOGOFF_URL);
					if (SWUtil.logSWL)
						Console.WriteLine("Already connected.");
					SWUtil.logToFile("Already connected");
				}
			}
			catch (Exception e)
			{
				if (SWUtil.logSW)
					Console.WriteLine("WISPrLogger.login: Error trying to log:" + e.Message);
				// Any exception from the fetch, XML extraction or parsing collapses to internal
				// error, and showLoginNotification then stays silent for that code.
				retResult = new LoggerResult(WISPrConstants.WISPR_RESPONSE_CODE_INTERNAL_ERROR, null);
			}

			if (SWUtil.logSW)
				Console.WriteLine("WISPrLogger.login: WISPR Login Result: " + retResult);
			// Runs for every outcome, including the exception path, so the UI always gets the
			// final result.
			showLoginNotification(retResult, ssid);
			return retResult;
		}


		#region privates

		private LoggerResult tryToLogin(string user, string password, WISPrInfoHandler wisprInfo, string ssid)
		{
			// Stays internal error when the POST returns null, and the connectivity fallback below
			// does not apply to that case.
			string returnStr = WISPrConstants.WISPR_RESPONSE_CODE_INTERNAL_ERROR; 
			string logOffUrl = null;

			string loginURI = wisprInfo.getLoginURL();

			if (SWUtil.logSW)
				Console.WriteLine("WISPrLogger.tryToLogin: Trying to Log " + loginURI);

			//Build POST request
			NameValueCollection parameters = new NameValueCollection();
			// The form carries a single field, named by userParam, holding the user value.
			parameters.Add(userParam, user);

			//Call the given url
			if (SWUtil.logSWL)
				Console.WriteLine("Trying to LogIn.");

			WISPrUtil.showNotification(500, "Connection", "Sending accesscode to " + ssid, ToolTipIcon.Info);
			string wisprResult = HttpUtils.getUrlByPost(loginURI, parameters, null, HttpUtils.DEFAULT_MAX_RETRIES);
			
			//Get the result from the logging in
			if (SWUtil.logSW)
				Console.WriteLine("WISPrLogger.tryToLogin: WISPR Reponse:" + wisprResult);
			if (wisprResult != null)
			{
				string loginResponse = WISPrUtil.getWISPrXML(wisprResult);
				if (loginResponse != null)
				{
					if (SWUtil.logSW)
						Console.WriteLine("WISPrLogger.tryToLogin: WISPr response:" + loginResponse);

					try
					{
						WISPrResponseHandler wisprResponse = XMLUtils.parseResponseXML(loginResponse);
						returnStr = wisprResponse.getResponseCode();
						logOffUrl = wisprResponse.getLogoffURL();
						SWUtil.logToFile("WISPr Login Response Code: " + returnStr);
					}
					catch (Exception)
					{
						//No wispr info. Set return message to critical error
						returnStr = WISPrConstants.WISPR_NOT_PRESENT;
					}
					
				}
				else
				{
					//No wispr info. Set return message to critical error
					returnStr = WISPrConstants.WISPR_NOT_PRESENT;
					if (SWUtil.logSWL)
						Console.WriteLine("Invalid WISPr Hot Spot.");
				}
			}

			//Check if we have connection in this native  way	
			if (returnStr.Equals(WISPrConstants.WISPR_NOT_PRESENT) && SWUtil.haveConnection())
			{
				// If no WISPr reply came back but SWUtil.haveConnection reports access, the login
				// counts as succeeded anyway.
				returnStr = WISPrConstants.WISPR_RESPONSE_CODE_LOGIN_SUCCEEDED;
			}
			if (SWUtil.logSWL)
				Console.WriteLine("LogIn result: " + returnStr);
			// logOffUrl is still null unless a WISPr response was parsed.
			return new LoggerResult(returnStr, logOffUrl);
		}

		private void showLoginNotification(LoggerResult result, string ssid)
		{
			string retStr = result.getResult();
			// Success and already-connected get the same handling: notification, status label,
			// optional sound and enabled logoff buttons.
			if (retStr.Equals(WISPrConstants.WISPR_RESPONSE_CODE_LOGIN_SUCCEEDED) || retStr.Equals(WISPrConstants.ALREADY_CONNECTED))
			{
				WISPrUtil.showNotification(1000, "Connection", "Connected to: " + ssid, ToolTipIcon.Info);
				WISPrUtil.showStatusLabel("Connected to: " + ssid);
				SWUtil.logToFile("Successfuly connected to: " + ssid);
				if ((bool)Settings.Default["connectionRing"])
					new System.Media.SoundPlayer(Resources.Beep).Play();
				// The logoff URL is stored only when non-empty, so a previously saved URL survives
				// a reply without one.
				if (result.getLogOffUrl() != null && result.getLogOffUrl().Length > 0)
				{
					Settings.Default["logOffUrl"] = result.getLogOffUrl();
					Settings.Default.Save();
				}
				WISPrUtil.changeLogoffButtons(true);
			}
			else if (!retStr.Equals(WISPrConstants.WISPR_RESPONSE_CODE_INTERNAL_ERROR))
			{

				//Set new string
				if (retStr.Equals(WISPrConstants.WISPR_RESPONSE_CODE_LOGIN_FAILED))
					retStr = "Login Failed";
				else if (retStr.Equals(WISPrConstants.WISPR_NOT_PRESENT))
					retStr = BrandUtil.getWISPrNotPresentMessage();
				else if (retStr.Equals(WISPrConstants.WISPR_RESPONSE_CODE_INTERNAL_ERROR))
					retStr = "Internal Error";
				else if (retStr.Equals(WISPrConstants.WISPR_RESPONSE_CODE_RADIUS_ERROR))
					retStr = BrandUtil.getRadiusErrorMessage();

				// Codes not matched above are shown as their raw code text, for example an
				// unmapped response code is appended as is.
				SWUtil.logToFile("Error connecting to " + ssid + ". " + retStr);
				WISPrUtil.showNotification(1000, "Connection", "Error connecting to " + ssid + ". " + retStr, ToolTipIcon.Error);
				// On failure the status label shows "Active" and the logoff buttons are disabled.
				WISPrUtil.showStatusLabel("Active");
				WISPrUtil.changeLogoffButtons(false);
			}
		}

		#endregion

		#region Globals

		/// <summary>
		/// Form field name for the access code; protected, so a subclass can change it.
		/// </summary>
		protected string userParam = "username";

		static string DEFAULT_LOGOFF_URL = "http://info.hotspot.example/logout";

		#endregion
	}
}
