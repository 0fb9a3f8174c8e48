using System;
using System.Threading.Tasks;
using Windows.Services.Store;
using Newtonsoft.Json.Linq;

namespace Jalsanix.UWP
{
    public class StoreReviewHelper
    {
        public static async Task<bool> ShowRatingReviewDialog()
        {
            StoreContext context = StoreContext.GetDefault();

            // In UWP apps, StoreContext doesn't automatically associate with the
            // CoreWindow. If you're using StoreContext in a UWP desktop app,
            // just like calling the Windows.Services.Store APIs from a
            // desktop app, you'll need to manually initialize StoreContext.
            // Unlike most Store APIs, StoreContext uses WinRT activation, so it is
            // associated with our window through the projection's InitializeWithWindow.
            WinRT.Interop.InitializeWithWindow.Initialize(context,
                System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);

            // In this case, we send an request to prompt the user to rate the app
            // This sample hardcoded "16" as the message type which corresponds to a rate and review request
            // Other corresponding StoreContext product kinds for other message types can be found here: https://docs.microsoft.com/en-us/windows/uwp/monetize/enable-users-to-review-your-app
            StoreSendRequestResult result = await StoreRequestHelper.SendRequestAsync(
                context, 16, string.Empty);

            // If the request succeeds and app store returns extended error data, it means there is some error caused by the request sent
            if (result.ExtendedError == null)
            {
                // Convert the request response string to a JSON object
                // The response Json object has a "status" field to indicate the status of the request
                JObject jsonObject = JObject.Parse(result.Response);
                if (jsonObject.SelectToken("status").ToString() == "success")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
