// A plain stand-in for GTA IV's .NET script hook (namespaces GTA and GTA.Native): only the members
// that the Juggernaut script calls, and what the host example needs to drive them. The game's state
// is kept here in one place, and each thing done to the game is printed as one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace GTA
{
    public enum GameMode
    {
        None,
        FreeMode,
        PartyMode,
        Deathmatch
    }

    public enum IntegerStatistic
    {
        NUMBER_OF_TIMES_DIED
    }

    // The values are the component numbers that the game's natives take.
    public enum PedComponent
    {
        UpperBody = 1,
        LowerBody = 2,
        Hand = 4,
        Feet = 5,
        Suse2 = 8
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys key)
        {
            Key = key;
        }

        public Keys Key { get; private set; }
    }

    public abstract class Script
    {
        public event KeyEventHandler KeyDown;
        public event EventHandler Tick;

        protected Script()
        {
            Settings = new SettingsFile(Path.Combine(Environment.CurrentDirectory, "scripts", GetType().Name + ".ini"));
        }

        public int Interval { get; set; }

        public SettingsFile Settings { get; private set; }

        public Player Player
        {
            get { return Game.LocalPlayer; }
        }

        public void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public bool isKeyPressed(Keys key)
        {
            return Game.HeldKeys.Contains(key);
        }

        // Called by the host, as the game does on a key press and every Interval.
        public void RaiseKeyDown(Keys key)
        {
            if (KeyDown != null)
                KeyDown(this, new KeyEventArgs(key));
        }

        public void RaiseTick()
        {
            if (Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }

    public static class Game
    {
        public static readonly GameConsole Console = new GameConsole();
        public static readonly HashSet<Keys> HeldKeys = new HashSet<Keys>();
        private static readonly Dictionary<IntegerStatistic, int> statistics = new Dictionary<IntegerStatistic, int>();

        public static GameMode MultiplayerGameMode { get; set; }

        public static Player LocalPlayer { get; private set; }

        public static bool isMultiplayer
        {
            get { return MultiplayerGameMode != GameMode.None; }
        }

        // Starts a new game for the host: a new player, no deaths and no key held.
        public static void Start(GameMode gameMode)
        {
            MultiplayerGameMode = gameMode;
            LocalPlayer = new Player();
            statistics.Clear();
            HeldKeys.Clear();
        }

        public static void DisplayText(string text)
        {
            System.Console.WriteLine("text: " + text);
        }

        public static void FadeScreenOut(int milliseconds, bool wait)
        {
            System.Console.WriteLine("fade out " + milliseconds + " ms");
            if (wait)
                Thread.Sleep(milliseconds);
        }

        public static void FadeScreenIn(int milliseconds)
        {
            System.Console.WriteLine("fade in " + milliseconds + " ms");
        }

        public static int GetIntegerStatistic(IntegerStatistic statistic)
        {
            int value;
            statistics.TryGetValue(statistic, out value);
            return value;
        }

        public static void SetIntegerStatistic(IntegerStatistic statistic, int value)
        {
            statistics[statistic] = value;
        }
    }

    public class GameConsole
    {
        public void Print(string text)
        {
            System.Console.WriteLine("console: " + text);
        }
    }

    public class Model
    {
        public Model(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class Player
    {
        private Model model;
        private int maxArmor = 100;

        public Player()
        {
            Character = new Ped();
        }

        public Ped Character { get; private set; }

        public Model Model
        {
            get { return model; }
            set { model = value; Console.WriteLine("model " + value.Name); }
        }

        public int MaxArmor
        {
            get { return maxArmor; }
            set { maxArmor = value; Console.WriteLine("max armour " + value); }
        }
    }

    public class Ped
    {
        private int armor;

        public Ped()
        {
            Health = 200;
        }

        public int Health { get; set; }

        public int Armor
        {
            get { return armor; }
            set { armor = value; Console.WriteLine("armour " + value); }
        }

        public void MakeProofTo(bool bullets, bool fire, bool explosions, bool collisions, bool melee)
        {
            Console.WriteLine("proofs bullets " + bullets + ", fire " + fire + ", explosions " + explosions + ", collisions " + collisions + ", melee " + melee);
        }
    }

    // A real ini file: [category] lines, then name=value lines.
    public class SettingsFile
    {
        private readonly Dictionary<string, Dictionary<string, string>> categories = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public SettingsFile(string filename)
        {
            Filename = filename;
            if (!File.Exists(filename))
                return;
            Dictionary<string, string> values = null;
            foreach (string line in File.ReadAllLines(filename))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                    values = Category(text.Substring(1, text.Length - 2));
                else if (values != null && equals > 0)
                    values[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
            }
        }

        public string Filename { get; private set; }

        public void SetValue(string name, string category, object value)
        {
            Category(category)[name] = value.ToString();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Filename));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, string>> category in categories)
            {
                lines.Add("[" + category.Key + "]");
                foreach (KeyValuePair<string, string> value in category.Value)
                    lines.Add(value.Key + "=" + value.Value);
            }
            File.WriteAllLines(Filename, lines);
        }

        public Keys GetValueKey(string name, string category, Keys defaultValue)
        {
            return (Keys)Enum.Parse(typeof(Keys), GetValueString(name, category, defaultValue.ToString()), true);
        }

        public bool GetValueBool(string name, string category, bool defaultValue)
        {
            return bool.Parse(GetValueString(name, category, defaultValue.ToString()));
        }

        public int GetValueInteger(string name, string category, int defaultValue)
        {
            return int.Parse(GetValueString(name, category, defaultValue.ToString()));
        }

        public string GetValueString(string name, string category, string defaultValue)
        {
            Dictionary<string, string> values;
            string value;
            if (categories.TryGetValue(category, out values) && values.TryGetValue(name, out value))
                return value;
            return defaultValue;
        }

        private Dictionary<string, string> Category(string name)
        {
            Dictionary<string, string> values;
            if (!categories.TryGetValue(name, out values))
            {
                values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                categories[name] = values;
            }
            return values;
        }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        public static void Call(string name, params object[] arguments)
        {
            Console.WriteLine("native " + name + "(" + string.Join(", ", arguments) + ")");
        }
    }
}
