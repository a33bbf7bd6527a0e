// Stand-in for the phone's Microsoft.Phone.Tasks: there is no phone browser or store here, so Show()
// writes to standard output what the phone would open. No purchase can happen.
using System;

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Console.WriteLine("WebBrowserTask: " + Uri);
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("MarketplaceReviewTask: the store's review page for this game");
        }
    }
}
