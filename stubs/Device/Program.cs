// The start of the app on the stand-in phone: a console that boots it and reads commands, one a
// line, printing the screen after each once the app is idle.
//   BACKEND_URL=http://127.0.0.1:5080 dotnet run --project stubs/Device -- [--data DIR]
using System;
using System.Globalization;
using System.Threading;
using StandIn;

var data = args.Length > 1 && args[0] == "--data" ? args[1] : "device-data";
var phone = Phone.Launch(typeof(RadiologyMeasurements.App).Assembly, data);
phone.WaitIdle();
Console.Write(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    string word(int i) => i < words.Length ? words[i] : "";
    string rest = line.Trim().Split(' ', 2).Length > 1 ? line.Trim().Split(' ', 2)[1] : "";
    try
    {
        switch (words[0])
        {
            case "screen": break;
            case "tap": phone.Tap(word(1)); break;
            case "item": phone.Item(word(1), int.Parse(word(2))); break;
            case "type": phone.Type(word(1), word(2)); break;
            case "nav": phone.Nav(word(1)); break;
            case "menu": phone.Menu(rest); break;
            case "choose": phone.Choose(int.Parse(word(1))); break;
            case "button": phone.Button(rest); break;
            case "back": phone.Back(); break;
            case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(word(1), CultureInfo.InvariantCulture))); break;
            case "quit": phone.Quit(); return;
            default: Console.WriteLine("commands: screen, tap ID, item ID N, type ID TEXT, nav ID, menu TITLE, choose N, button TEXT, back, wait SECONDS, quit"); continue;
        }
    }
    catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is InvalidCastException)
    {
        Console.WriteLine("error: " + e.Message);
        continue;
    }
    phone.WaitIdle();
    Console.Write(phone.Screen());
}
