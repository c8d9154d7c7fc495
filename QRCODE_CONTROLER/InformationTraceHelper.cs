/*
 * Prefixes a message with the calling member's name, which the compiler supplies through
 * CallerMemberName.
 */
using System.Runtime.CompilerServices;

namespace QRCODE_CONTROLER
{
    internal class InformationTraceHelper
    {
        internal static string InfoTrace(string message, [CallerMemberName] string member = "")
        {
            return member + " " + message;
        }
    }
}
