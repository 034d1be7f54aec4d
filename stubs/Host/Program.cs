// Stands in for the phone: runs the app headless in this console. The screen is printed as text
// after each command; commands are read one a line from standard input (see README).
using System;
using ZenteTo.Host;

var dataFolder = AppStart.DataFolder();
var api = AppStart.StartBackend(dataFolder);
var phone = AppStart.InstallPhone(dataFolder);
Console.WriteLine("Backend: " + api + "  data: " + dataFolder);
AppStart.StartApp(phone, api, printFirstScreen: true);
phone.RunTerminal(Console.In);
AppStart.Server?.StopAsync().GetAwaiter().GetResult();
