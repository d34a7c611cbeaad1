/*
 * Argument checks that throw at once: ArgumentNullException for null, and for strings also
 * ArgumentException for an empty value. Both name the argument.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Core.Framework.Utility
{
    public static class Guard
    {
        public static void ArgumentNotNull(object argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Whitespace-only strings pass, since only a length of zero is rejected.
        /// </summary>
        public static void ArgumentNotNullOrEmpty(string argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(argumentName);
            }
            else if (argumentValue.Length == 0)
            {
                throw new ArgumentException("The provided string argument must not be empty.", argumentName);
            }
        }
    }
}
