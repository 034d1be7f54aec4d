// Stands in for the phone as a whole: installs the headless platform once (UI thread, platform
// services, dialogs, screen, fingers), starts an Application on it and runs the text terminal.
using System;
using System.IO;
using Xamarin.Forms;

namespace ZenteTo.Host
{
    public sealed class Phone
    {
        static Phone _instance;

        public HeadlessPlatform Platform { get; }
        public UiThread Ui => Platform.Ui;
        public Screen Screen { get; } = new Screen();
        public Dialogs Dialogs { get; } = new Dialogs();
        public Commands Commands { get; }

        Phone(string storeFolder)
        {
            Platform = HeadlessPlatform.Install(storeFolder);
            Commands = new Commands(Ui, Screen, Dialogs);
            Ui.AfterWork = Screen.SyncAppearing;
        }

        /// <summary>Installs the platform (once a process) with its isolated store in storeFolder.</summary>
        public static Phone Install(string storeFolder) => _instance ?? (_instance = new Phone(storeFolder));

        /// <summary>Creates the application on the UI thread, starts it and waits until the screen settles;
        /// printFirstScreen prints the first screen (the splash) before that wait.</summary>
        public Application Start(Func<Application> create, bool printFirstScreen = false)
        {
            var app = Ui.Invoke(() =>
            {
                var created = create();
                Application.Current = created;
                created.SendStart();
                return created;
            });
            if (printFirstScreen)
                Console.Write(Show());
            Ui.WaitIdle();
            return app;
        }

        /// <summary>The screen as text, with the open dialog.</summary>
        public string Show() => Ui.Invoke(() => Screen.Print(Dialogs.Top));

        /// <summary>Reads commands a line at a time and prints the screen after each, until quit or end of input.</summary>
        public void RunTerminal(TextReader input)
        {
            Console.Write(Show());
            bool echo = Console.IsInputRedirected;
            string line;
            while (Prompt(echo) && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (echo)
                    Console.WriteLine("> " + line);
                if (line.Equals("quit", StringComparison.OrdinalIgnoreCase))
                    break;
                var error = Commands.Execute(line);
                if (error != null)
                    Console.WriteLine("! " + error);
                Console.Write(Show());
            }
        }

        static bool Prompt(bool echo)
        {
            if (!echo)
                Console.Write("> ");
            return true;
        }
    }
}
