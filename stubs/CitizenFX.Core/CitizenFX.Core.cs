// Stand-in for the game server's script API (CitizenFX.Core): only the members the server script calls.
// What the script sends to game clients is written to standard output, one line an event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CitizenFX.Core
{
    public abstract class BaseScript
    {
        public static Task Delay(int msecs)
        {
            return Task.Delay(msecs);
        }

        public static void TriggerClientEvent(string eventName, params object[] args)
        {
            Send("all", eventName, args);
        }

        public static void TriggerClientEvent(Player player, string eventName, params object[] args)
        {
            Send(player.Name, eventName, args);
        }

        private static void Send(string to, string eventName, object[] args)
        {
            Console.WriteLine("-> " + to + ": " + eventName + " " + string.Join(" ", args));
        }
    }

    public class Player
    {
        public Player(string name, params string[] identifiers)
        {
            Name = name;
            Identifiers = identifiers;
        }

        public string Name { get; }

        public IEnumerable<string> Identifiers { get; }
    }

    public struct Vector3
    {
        public static readonly Vector3 Zero = new Vector3(0, 0, 0);

        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Prints comma-joined invariant numbers such as 10,20,30, which the tests expect, unlike
        /// CitizenFX, whose Vector3 prints labelled X:, Y:, Z: parts.
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", new[] { X, Y, Z }.Select(n => n.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }

    public class Vehicle
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromSourceAttribute : Attribute
    {
    }

    public static class Debug
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace CitizenFX.Core.Native
{
    // The stand-in's resource is the folder it is run in.
    public static class API
    {
        public static string GetCurrentResourceName()
        {
            return Path.GetFileName(Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// The name is ignored in this stub, so any resource gives the working folder, unlike the
        /// real API, which returns the named resource's path.
        /// </summary>
        public static string GetResourcePath(string resourceName)
        {
            return Directory.GetCurrentDirectory();
        }
    }
}
