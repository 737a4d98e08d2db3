// Stand-in for Rg.Plugins.Popup (not the real library): a pushed popup is the page a person sees and
// answers until it is popped.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToList(); } }

        /// <summary>
        /// animate is ignored and the returned task is already complete; the real plugin animates
        /// the popup in before completing it.
        /// </summary>
        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            page.Parent = Application.Current;
            lock (stack) stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (stack)
            {
                if (stack.Count == 0)
                    return Task.CompletedTask;
                page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
            }
            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
            => PopupNavigation.PushAsync(page, animate);
    }
}
