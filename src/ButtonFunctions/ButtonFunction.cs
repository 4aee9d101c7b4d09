/*
 * Base for ribbon button actions that run when background work completes. Subclasses implement
 * Execute on the completion event args, and the helpers check a worker's result.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.ButtonFunctions
{
    abstract class ButtonFunction
    {
        protected ButtonFunction(AddinModule addinModule)
        {
            this.AddinModule = addinModule;
        }
        protected readonly AddinModule AddinModule;
        public abstract void Execute(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e);
        /// <summary>
        /// Returns true only when the declared type is string and the value is a non-null,
        /// non-empty string.
        /// </summary>
        protected static bool IsValidToken(object result, Type resultType)
        {
            return result != null
                   && resultType == typeof(string) 
                   && (string)result != "";
        }

        /// <summary>
        /// Returns true only when the declared type is bool and the value is true.
        /// </summary>
        protected static bool IsValidSuccess(object result, Type resultType)
        {
            return result != null
                   && resultType == typeof(bool)
                   && (bool)result;
        }
    }
}
