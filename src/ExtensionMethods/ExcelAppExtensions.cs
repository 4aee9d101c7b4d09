/*
 * Fetches Excel's active workbook and records it in SessionController. When that fails, it checks
 * through late binding whether a protected view window is visible, and passes that finding to
 * Assert.IsTrue with a prompt to enable editing.
 */
using Microsoft.Office.Interop.Excel;
using NLog;
using BellaTro.Ribbon.Shared.Functions;
using BellaTro.Ribbon.Shared.Functions.Authentication;
using BellaTro.Ribbon.Shared.Helpers;
using BellaTro.Ribbon.WorkbookAnalysis;
using System;
using System.Reflection;

namespace BellaTro.Ribbon.ExtensionMethods
{
	internal static class ExcelAppExtensions
	{
		private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Returns the active Excel workbook.
		/// </summary>
		/// <param name="excelApp"></param>
		/// <returns></returns>
		internal static Workbook GetActiveWorkbook(this Application excelApp)
		{
			Workbook wb = null;
			try
			{
				// Excel is made visible first; on success the workbook is stored in
				// SessionController before it is returned.
				excelApp.Visible = true;
				wb = excelApp.ActiveWorkbook;
				SessionController.ActiveWorkbook = wb;
				return wb;
			}
			catch (Exception e)
			{
				MyLogger.Debug(e.Message);
				if (excelApp.Version == "12.0.0.0")
				{
				  return wb; //no active protected view window if excel 2007
				}

				// Read by late binding; when no window object comes back, isProtectedView is null
				// and the condition passed below is false.
				var prodObj = excelApp.GetType().InvokeMember("ActiveProtectedViewWindow",
					BindingFlags.GetProperty,
					null,
					excelApp,
					null);

				var isProtectedView = prodObj?.GetType().InvokeMember("Visible",
					BindingFlags.GetProperty,
					null, prodObj, null) as bool?;

				Assert.IsTrue("Please enable editing of the workbook.", isProtectedView == true);

				return wb;
			}
		}
	}
}
