// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices message box: there is no system message box here.
// BeginShowMessageBox writes its title, text and buttons to standard output and completes at once with no
// button chosen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { Alert }

    public static class Guide
    {
        public static bool IsVisible { get { return false; } }

        public static IAsyncResult BeginShowMessageBox(string Title, string Text, IEnumerable<string> Buttons, int FocusButton,
            MessageBoxIcon Icon, AsyncCallback Callback, object State)
        {
            Console.WriteLine(Title + ": " + Text + " [" + string.Join("] [", Buttons) + "]");
            TaskCompletionSource<int?> Shown = new TaskCompletionSource<int?>(State);
            Shown.SetResult(null);
            if (Callback != null) Callback(Shown.Task);
            return Shown.Task;
        }

        public static int? EndShowMessageBox(IAsyncResult Result)
        {
            return ((Task<int?>)Result).Result;
        }
    }
}
