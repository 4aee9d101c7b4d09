/*
 * Throws ArgumentException with the given message when any passed condition is false; with no
 * conditions it returns without throwing.
 */
namespace BellaTro.Ribbon.Shared.Helpers
{
    using System;
    using System.Linq;

    public static class Assert
    {
        public static void IsTrue(string errormsg, params bool[] conditions)
        {
            if (conditions.Any(x => x == false))
            {
                throw new ArgumentException(errormsg);
            }
        }
    }
}
