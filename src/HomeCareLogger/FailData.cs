/*
 * Pairs two public string fields, function and error, each initialized to empty rather than null.
 */
using System.Security.Cryptography;
using Xamarin.Forms;

namespace HomeCareLogger
{
    public class FailData {
        public string function = "";
        public string error = "";
    }
}
