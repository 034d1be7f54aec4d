// Stands in for Rg.Plugins.Popup's PopupNavigation: a stack of popup pages above the current page.
// Push shows a popup on top (Appearing fires) and completes once it is shown; Pop and PopAll take
// popups off the top (Disappearing fires on each). Popping with no popup open does nothing.
// PopupStack lets the screen read the popup on top.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            return Instance.PushAsync(page, animate);
        }

        public static Task PopAsync(bool animate = true)
        {
            return Instance.PopAsync(animate);
        }

        public static Task PopAllAsync(bool animate = true)
        {
            return Instance.PopAllAsync(animate);
        }
    }

    class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                    return stack.ToArray();
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (stack)
                stack.Add(page);
            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page = null;
            lock (stack)
            {
                if (stack.Count > 0)
                {
                    page = stack[stack.Count - 1];
                    stack.RemoveAt(stack.Count - 1);
                }
            }
            if (page != null)
                Remove(page);
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (PopupStack.Count > 0)
                await PopAsync(animate);
        }

        static void Remove(PopupPage page)
        {
            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
        }
    }
}
