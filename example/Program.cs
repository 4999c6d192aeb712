using System;
using System.Windows.Forms;
using GTA;

namespace Example
{
    /// <summary>
    /// Does the game's part: creates the Juggernaut script as the script hook would, then hands it
    /// a line of standard input at a time. "RControlKey J" holds every key but the last while the
    /// last is pressed; "die" adds one death. Each line is followed by one tick.
    /// </summary>
    public class Host
    {
        private readonly Script script;

        public Host(GameMode gameMode)
        {
            Game.Start(gameMode);
            script = new Juggernaut.Juggernaut();
        }

        public void Send(string line)
        {
            string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (line.Trim() == "die")
            {
                Game.SetIntegerStatistic(IntegerStatistic.NUMBER_OF_TIMES_DIED, Game.GetIntegerStatistic(IntegerStatistic.NUMBER_OF_TIMES_DIED) + 1);
            }
            else if (words.Length > 0)
            {
                for (int i = 0; i < words.Length - 1; i++)
                    Game.HeldKeys.Add(ParseKey(words[i]));
                script.RaiseKeyDown(ParseKey(words[words.Length - 1]));
                Game.HeldKeys.Clear();
            }
            script.RaiseTick();
        }

        private static Keys ParseKey(string name)
        {
            return (Keys)Enum.Parse(typeof(Keys), name, true);
        }

        public static void Main(string[] args)
        {
            Host host = new Host(args.Length > 0 ? (GameMode)Enum.Parse(typeof(GameMode), args[0], true) : GameMode.None);
            string line;
            while ((line = Console.ReadLine()) != null)
                host.Send(line);
        }
    }
}
