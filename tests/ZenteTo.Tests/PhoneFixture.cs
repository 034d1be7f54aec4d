using System;
using System.IO;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenteTo.Host;

namespace ZenteTo.Tests
{
    /// <summary>
    /// One phone and one backend for all tests: the Server in this process with a fresh data folder,
    /// the headless platform installed once. Tests drive the app with the Host's text commands.
    /// </summary>
    public sealed class PhoneFixture : IDisposable
    {
        public string Data { get; } = Path.Combine(Path.GetTempPath(), "zenteto-tests-" + Guid.NewGuid().ToString("N"));
        public string Api { get; }
        public Phone Phone { get; }
        int uiErrorsSeen;

        public PhoneFixture()
        {
            HeadlessPlatform.AnimationSpeed = 100;
            Api = AppStart.StartBackend(Data);
            Phone = AppStart.InstallPhone(Data);
        }

        /// <summary>Starts the app anew on a phone with nothing stored, as after a fresh install.</summary>
        public App StartApp()
        {
            Run(() =>
            {
                while (Phone.Dialogs.Top != null)
                    Phone.Dialogs.Reply("");
                PopupNavigation.Instance.PopAllAsync();
                SecureStorage.RemoveAll();
                Preferences.Clear();
            });
            return AppStart.StartApp(Phone, Api);
        }

        /// <summary>Starts the app anew and signs in through the sign-in page.</summary>
        public void SignIn(string userName = "demo", string password = "Demo123")
        {
            StartApp();
            Do("tap \"Sign in\"");
            Do("type UserName " + userName);
            Do("type Password " + password);
            Do("tap \"Sign in\"");
        }

        /// <summary>Runs one Host command (type, tap, ...) and fails the test if the Host refuses it or the app throws.</summary>
        public void Do(string command)
        {
            var error = Phone.Commands.Execute(command);
            Assert.True(error == null, command + ": " + error + "\n" + Phone.Show());
            AssertNoUiErrors();
        }

        /// <summary>Runs an action on the UI thread, waits until the app is idle and fails the test if the app threw.</summary>
        public void Run(Action action)
        {
            Phone.Ui.Invoke(action);
            Phone.Ui.WaitIdle();
            AssertNoUiErrors();
        }

        /// <summary>Fails the test when the app threw on the UI thread since the last check: a phone would crash.</summary>
        public void AssertNoUiErrors()
        {
            var errors = Get(() => Phone.Ui.Errors.Skip(uiErrorsSeen).ToList());
            uiErrorsSeen += errors.Count;
            Assert.True(errors.Count == 0, "the app threw on the UI thread:\n" + string.Join("\n", errors));
        }

        /// <summary>Reads something on the UI thread.</summary>
        public T Get<T>(Func<T> read) => Phone.Ui.Invoke(read);

        /// <summary>The element with this x:Name on the screen in front, shown or hidden.</summary>
        public T Find<T>(string name) where T : Element => Get(() => (T)Phone.Commands.Named(name));

        /// <summary>The page in front (popup, modal, tab, navigation top).</summary>
        public Page Page => Get(() => Phone.Screen.Current);

        /// <summary>A value the app keeps in SecureStorage.</summary>
        public string Stored(string key) => SecureStorage.GetAsync(key).GetAwaiter().GetResult();

        /// <summary>The last alert, action sheet or prompt shown.</summary>
        public Dialog LastAlert => Phone.Dialogs.Last;

        public void Dispose() => AppStart.Server?.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
