// Stand-in for ZXing.Net.Mobile's camera scanner (not served): the phone host is the camera.
// The code read comes back as the served ZXing.Net Result; null means the user cancelled.
using System;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>Set by the phone host: asks for the code the camera reads, null on cancel.</summary>
        public static Func<Task<string>> Camera = () => Task.FromResult<string>(null);

        public async Task<Result> Scan()
        {
            string code = await Camera();
            return code == null ? null : new Result(code, null, null, BarcodeFormat.QR_CODE);
        }
    }
}
