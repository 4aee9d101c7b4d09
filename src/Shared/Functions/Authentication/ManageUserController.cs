/*
 * Holds the static sign-in state (token, expiry, user name, paid flag and feature-unlock flags)
 * and runs login and logout on the background worker inherited from SessionController. Login wires
 * GetToken, which reuses an unexpired token or opens LoginFormHandler; a successful login there
 * calls SetToken, and GetToken then checks again. Logout wires RemoveCredentials. The caller's
 * completion handler finds the token, an empty string, or the logout result in e.Result.
 */
using System;
using System.ComponentModel;
using NLog;
using System.Net.Http;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using BellaTro.Ribbon.Shared.Helpers;

namespace BellaTro.Ribbon.Shared.Functions.Authentication
{
    // This class is the extension for Login and Log-out. It mostly contains class variables and instances of login and logout.
    public class ManageUserController : SessionController
    {
        public static IntPtr ExcelAppHwnd { get; set; }
        public static string Username { get; set; } = null;
        public static bool UserDecline { get; set; }
        public static string AccessToken { get; set; }
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starting at the current time means no token counts as valid before the first login.
        /// </summary>
        private static DateTime ExpiresIn { get; set; } = DateTime.Now;
        
        private static bool UserPaid { get; set; } = false;

        private static bool TokenIsSet { get; set; } = false;

        /// <summary>
        /// expires_in is in seconds, so 3600 gives an expiry one hour from now; a successful call
        /// also unlocks every feature flag. A missing or non-numeric field throws and is only
        /// logged, leaving TokenIsSet as it was.
        /// </summary>
        public static void SetToken(JObject result, string usr)
        {
            try
            {
                AccessToken = result.GetValue("access_token").ToString();
                var expiresIn = double.Parse(result.GetValue("expires_in").ToString());
                ExpiresIn = DateTime.Now.AddSeconds(expiresIn);
                TokenIsSet = true;
                Username = usr;
                UserPaid = true;
                VisualizeOverviewUnlocked = true;
                VisualizeDataModelUnlocked = true;
                WorkbookOverviewUnlocked = true;
                SheetReferencesUnlocked = true;
                FormulaOverviewUnlocked = true;
                InteractiveRisksUnlocked = true;
                GenerateRiskOverviewUnlocked = true;
                InteractiveReportUnlocked = true;
                GeneratePdfUnlocked = true;
            }
            catch (Exception e)
            {
                MyLogger.Debug(e.Message);
            }
        }

        public static bool IsValid() 
        {
            // The token is valid if a valid instance is set, and when the current time is before the expiry time of the set token.
            return TokenIsSet = TokenIsSet && ExpiresIn.CompareTo(DateTime.Now) > 0;
        }

        public static bool IsPaidUser()
        {
            return UserPaid;
        }
        // Tries to login user
        private static void GetToken(object source, DoWorkEventArgs e)
        {
            try
            {
                // A still-valid token skips the dialog and goes straight to the result below.
                Assert.IsTrue("The login session is expired. Please re-enter your credentials", IsValid());// validate that the token is still valid without asking for a re-login
            }
            catch (ArgumentException ex) // Known exception, meant for the user.
            {
                MyLogger.Debug(ex.Message);
                e.Result = string.Empty;
                try
                {
                    // The constructor shows the dialog and blocks until the attempt, with all of
                    // its retries, is over.
                    LoginFormHandler handler = new LoginFormHandler(new HttpClient(), new LoginForm(), new DialogService(), ExcelAppHwnd);
                    UserDecline = handler.UserDecline;
                    // The recursive call checks again and stops once a token is valid or the user
                    // declines.
                    if (!handler.UserDecline) GetToken(source, e); // Recursively sets the token, if the user did not decline
                }
                catch (ArgumentException exception) // User-readable error.
                {
                    System.Windows.Forms.MessageBox.Show(exception.Message);
                }
                return;
            }
            e.Result = AccessToken;
        }

        public static void RemoveCredentials(object source, DoWorkEventArgs e)
        {
            Username = null;
            UserPaid = false;
            AccessToken = null;
            // Resetting the expiry to now makes IsValid return false from here on.
            ExpiresIn = DateTime.Now;
            TokenIsSet = false;
            e.Result = new LogoutHandler().Success;
        }


        public static void Login(RunWorkerCompletedEventHandler method)
        {
            ResetBackgroundWorker();
            Worker.DoWork += GetToken;
            Worker.RunWorkerCompleted += method;
            Worker.RunWorkerAsync();
            Timer.Start();
        }

        public static void Logout(RunWorkerCompletedEventHandler method)
        {
            // A logout requested while the worker is busy is dropped, and its completion handler
            // never runs.
            if (Worker.IsBusy) return;
            ResetBackgroundWorker();
            Worker.DoWork += RemoveCredentials;
            Worker.RunWorkerCompleted += method;
            Worker.RunWorkerAsync();
            Timer.Start();
        }
        
        public static bool VisualizeOverviewUnlocked { get; set; }

        public static bool VisualizeDataModelUnlocked { get; set; }

        public static bool WorkbookOverviewUnlocked { get; set; }

        public static bool SheetReferencesUnlocked { get; set; }

        public static bool FormulaOverviewUnlocked { get; set; }

        public static bool InteractiveRisksUnlocked { get; set; }

        public static bool GenerateRiskOverviewUnlocked { get; set; }

        public static bool InteractiveReportUnlocked { get; set; }

        public static bool GeneratePdfUnlocked { get; set; }
    }
}
