// Does the game server's part: creates the server script in the working folder (the resource folder)
// and hands it the events that game clients send, one line an event on standard input:
// <event> <player> [arguments...]
using CitizenFX.Core;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

var script = new server.Server();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length < 2)
    {
        continue;
    }

    MethodInfo handler = typeof(server.Server).GetMethods()
        .FirstOrDefault(m => m.GetCustomAttribute<EventHandlerAttribute>()?.Name == words[0]);
    if (handler == null)
    {
        Console.WriteLine("No handler for " + words[0]);
        continue;
    }

    int next = 2;
    object[] parameters = handler.GetParameters().Select(p =>
    {
        if (p.GetCustomAttribute<FromSourceAttribute>() != null)
        {
            return new Player(words[1], "license:" + words[1]);
        }
        if (next >= words.Length)
        {
            return p.DefaultValue;
        }
        string word = words[next++];
        if (p.ParameterType == typeof(Vector3))
        {
            float[] n = word.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(n[0], n[1], n[2]);
        }
        return Convert.ChangeType(word, p.ParameterType, CultureInfo.InvariantCulture);
    }).ToArray();

    try
    {
        handler.Invoke(script, parameters);
    }
    catch (TargetInvocationException e)
    {
        Console.WriteLine(words[0] + ": " + e.InnerException);
    }
}

// The script saves changes that come within 3 s of a save when those 3 s are over: let that happen before stopping.
System.Threading.Thread.Sleep(3500);
