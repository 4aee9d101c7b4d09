/*
 * Runs when the analysis request's background work completes. Unless the user declined to log in,
 * it shows the analyzing indicator and uploads the current workbook with the stored access token.
 * It then waits for the analysis result, stamps the workbook's state with the current time, stops
 * the indicator and refreshes the ribbon.
 */
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Session;
using BellaTro.Ribbon.Shared.Functions.Authentication;
using System;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace BellaTro.Ribbon.ButtonFunctions
{
    // This class implements the Execution after an Analysis request is done.
    internal class AnalyzeWorkbook : ButtonFunction
    {
        public AnalyzeWorkbook(AddinModule addinModule) : base(addinModule) { }

        public override async void Execute(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A declined login leaves no usable token, so nothing is uploaded and the ribbon is
            // not touched.
            if (ManageUserController.UserDecline) return;
            AddinModule.UpdateRibbonStatus();
            AddinModule.StartAnalyzingIndication();
            var workbook = AddinModule._sessionManager.CurrentWorkbook;
            var token = ManageUserController.AccessToken;
            WorkbookAnalysis analysis = new WorkbookAnalysis(AddinModule._sessionManager, token);
            await analysis.TryUploadAsync(workbook);
            var success = await analysis.SucceededAsync(workbook);
            
            // GetOrCreate gives a state even to a workbook not tracked before, and LastAnalysis is
            // set whatever the value of success.
            var state = AddinModule._sessionManager.GetOrCreateWorkbookState(workbook);
            state.LastAnalysis = DateTime.Now;
            AddinModule.StopAnalyzingIndication();
            AddinModule.UpdateRibbonStatus();
        }
    }
}
