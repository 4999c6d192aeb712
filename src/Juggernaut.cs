/*
 * Lets the player switch into an outfit with raised armour using a key combination, and switches
 * back automatically after a death. The constructor only acts in single player, free mode or party
 * mode. It writes a default ini if none exists, reads the keys, armour, texture choice and sound
 * path, and subscribes the key and tick handlers only when a sound file is found. The key handler
 * swaps model, clothes, armour and proofs behind a screen fade while a sound plays through one
 * shared media player. The tick handler compares the death statistic with the value recorded at
 * activation and undoes the outfit once it has grown.
 */
using System;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using System.IO;
using WMPLib;

namespace Juggernaut
{
    public class Juggernaut : Script
    {
        private string clothesSoundFileLocation;
        private string vtxtOrMWtxt;
        private bool juggernautOn = false;
        private Keys pressKey;
        private Keys holdKey;
        private bool useHoldKey;
        /// <summary>
        /// Death count recorded when the outfit is switched on; the tick handler compares the live
        /// statistic against it, and it is set back to 0 whenever the outfit is removed.
        /// </summary>
        private int timesDiedWhenStarted = 0;
        /// <summary>
        /// Used as both the maximum and the current armour; with the default of 1000 that is ten
        /// times the 100 restored on reset.
        /// </summary>
        private int armorValue;
        /// <summary>
        /// Stays null until the first toggle plays a sound; IsClothesSoundPlaying reports null as
        /// not playing.
        /// </summary>
        private WMPLib.WindowsMediaPlayer wplayer;
        public Juggernaut()
        {
            GameMode gameMode = Game.MultiplayerGameMode;
            // In any other mode nothing below runs, so no handlers are attached and the script
            // stays idle.
            if (gameMode == GameMode.None || gameMode == GameMode.FreeMode || gameMode == GameMode.PartyMode)
            {
                // Defaults are written only when the ini is absent; an existing ini missing a key
                // still works because each read below supplies the same default.
                if (!File.Exists(Settings.Filename))
                {
                    Settings.SetValue("juggernaut_press_key", "keys", Keys.J);
                    Settings.SetValue("juggernaut_hold_key", "keys", Keys.RControlKey);
                    Settings.SetValue("use_juggernaut_hold_key", "keys", true);
                    Settings.SetValue("change_clothes_sound_location", "other", (System.Environment.CurrentDirectory + @"\scripts\juggernaut\clothesSound.mp3"));
                    Settings.SetValue("armor_value", "other", 1000);
                    Settings.SetValue("GTAVtexture_or_MWtexture", "other", "GTAVtexture");
                    Settings.Save();
                }
                pressKey = Settings.GetValueKey("juggernaut_press_key", "keys", Keys.J);
                holdKey = Settings.GetValueKey("juggernaut_hold_key", "keys", Keys.RControlKey);
                useHoldKey = Settings.GetValueBool("use_juggernaut_hold_key", "keys", true);
                clothesSoundFileLocation = Settings.GetValueString("change_clothes_sound_location", "other", (System.Environment.CurrentDirectory + @"\scripts\juggernaut\clothesSound.mp3"));
                armorValue = Settings.GetValueInteger("armor_value", "other", 1000);
                vtxtOrMWtxt = Settings.GetValueString("GTAVtexture_or_MWtexture", "other", "GTAVtexture");
                // A missing configured sound falls back to the default path, and that path is
                // written back into Settings.
                if (!File.Exists(clothesSoundFileLocation))
                {
                    if (File.Exists(System.Environment.CurrentDirectory + @"\scripts\juggernaut\clothesSound.mp3"))
                    {
                        clothesSoundFileLocation = System.Environment.CurrentDirectory + @"\scripts\juggernaut\clothesSound.mp3";
                        Settings.SetValue("change_clothes_sound_location", "other", System.Environment.CurrentDirectory + @"\scripts\juggernaut\clothesSound.mp3");
                        string message = "There wasn't a sound file at the location you specified in the ini file, so the default location has been used.";
                        Game.Console.Print(message);
                        Game.DisplayText(message);
                    }
                    else
                    {
                        string message = "There isn't a sound file at the location you specified in the ini file.";
                        Game.Console.Print(message);
                        Game.DisplayText(message);
                        // Returning here skips the handler subscriptions below, so the script
                        // never responds to keys or ticks.
                        return;
                    }
                    
                }
                KeyDown += new GTA.KeyEventHandler(Juggernaut_KeyDown);
                // Tick period in milliseconds, so a death is noticed within about a tenth of a
                // second.
                Interval = 100;
                Tick += new EventHandler(Juggernaut_Tick);
            }
        }

        private void Juggernaut_KeyDown(object sender, GTA.KeyEventArgs e)
        {
            // With useHoldKey false the press key alone toggles; otherwise holdKey must already be
            // down when pressKey arrives.
            if ((!useHoldKey || isKeyPressed(holdKey)) && (e.Key == pressKey)) // toggle juggernaut
            {
                // A press is ignored while the sound is still playing, which keeps a second toggle
                // from starting during a transition.
                if (!IsClothesSoundPlaying())
                {
                    if (!juggernautOn) // Make jugg
                    {
                        Game.FadeScreenOut(2000, true);
                        PlayClothesSound();
                        // The clothes are set after the model change so they apply to the new
                        // model.
                        Player.Model = new Model("PLAYER");
                        SetComponentsToJuggernaut(vtxtOrMWtxt);
                        Player.MaxArmor = armorValue;
                        Player.Character.Armor = armorValue;
                        // The reset paths call this with all five flags false, undoing whatever it
                        // turns on here.
                        Player.Character.MakeProofTo(false, true, false, true, true);
                        Wait(6000);
                        Game.FadeScreenIn(2000);
                        // Recorded after the six-second wait, so a death during the transition is
                        // absorbed into the baseline and does not trigger a revert.
                        timesDiedWhenStarted = Game.GetIntegerStatistic(IntegerStatistic.NUMBER_OF_TIMES_DIED);
                        juggernautOn = true;
                    }
                    else // Reset
                    {
                        juggernautOn = false;
                        timesDiedWhenStarted = 0;
                        Game.FadeScreenOut(2000, true);
                        PlayClothesSound();
                        // Multiplayer uses the generic multiplayer model with randomised clothes;
                        // single player goes back to PLAYER with every component at variation 0.
                        if (Game.isMultiplayer)
                        {
                            Player.Model = new Model("M_Y_MULTIPLAYER");
                            SetCharRandomComponentVariation(Player.Character);
                        }
                        else
                        {
                            Player.Model = new Model("PLAYER");
                            SetComponentBackToNormal();
                        }
                        // Armour is only lowered, never raised: for example 1000 becomes 100,
                        // while 60 stays 60.
                        Player.MaxArmor = 100;
                        if (Player.Character.Armor > 100)
                            Player.Character.Armor = 100;
                        Player.Character.MakeProofTo(false, false, false, false, false);
                        Wait(6000);
                        Game.FadeScreenIn(2000);
                    }
                }
                
            }
        }

        private void Juggernaut_Tick(object sender, EventArgs e)
        {
            // Reverts when the death count rose since activation, for example from a recorded 5 to
            // 6, or when health reads exactly -100. Unlike the key handler, this path has no fade,
            // sound or wait.
            if (juggernautOn && ((timesDiedWhenStarted < Game.GetIntegerStatistic(IntegerStatistic.NUMBER_OF_TIMES_DIED)) || (Player.Character.Health == -100)))
            {
                juggernautOn = false;
                timesDiedWhenStarted = 0;
                if (Game.isMultiplayer)
                {
                    Player.Model = new Model("M_Y_MULTIPLAYER");
                    SetCharRandomComponentVariation(Player.Character);
                }
                else
                {
                    Player.Model = new Model("PLAYER");
                    SetComponentBackToNormal();
                }
                Player.MaxArmor = 100;
                if (Player.Character.Armor > 100)
                    Player.Character.Armor = 100;
                Player.Character.MakeProofTo(false, false, false, false, false);
            }
        }

        /// <summary>
        /// With wait true, the method polls every 10 ms until playback ends; both callers use the
        /// default and return immediately.
        /// </summary>
        private void PlayClothesSound(bool wait = false)
        {
            // One player is created on the first call and reused, so players don't pile up.
            if (wplayer == null)
                wplayer = new WMPLib.WindowsMediaPlayer();
            wplayer.URL = clothesSoundFileLocation;
            wplayer.controls.play();
            if (wait)
            {
                while (IsClothesSoundPlaying())
                {
                    Wait(10);
                }
            }
        }

        private bool IsClothesSoundPlaying()
        {
            try
            {
                if(wplayer==null)
                {
                    return false;
                }
                else
                {
                    // Buffering counts as playing, so a sound that has just been started already
                    // blocks toggling.
                    return ((wplayer.playState == WMPLib.WMPPlayState.wmppsPlaying) || (wplayer.playState == WMPLib.WMPPlayState.wmppsBuffering));
                }
            }
            catch (Exception)
            {
                // Any error while reading the player state is reported as not playing, so toggling
                // is not blocked.
                return false;
            }
        }

        private void SetComponentsToJuggernaut(string vOrMW)
        {
            int upperBodyTexture;
            int lowerBodyTexture;
            int feetTexture;
            // Matches case-insensitively; any other value, including "GTAVtexture" or a
            // misspelling, selects texture 1.
            if(String.Equals("MWtexture",vOrMW,StringComparison.OrdinalIgnoreCase))
            {
                upperBodyTexture = 0;
                lowerBodyTexture = 0;
                feetTexture = 0;
            }
            else
            {
                upperBodyTexture = 1;
                lowerBodyTexture = 1;
                feetTexture = 1;
            }
            // The model variations are fixed. Only the upper body, lower body and feet textures
            // follow the setting, while Suse2 and Hand always use texture 0.
            SetCharComponentVariation(Player.Character, PedComponent.UpperBody, 18, upperBodyTexture);
            SetCharComponentVariation(Player.Character, PedComponent.LowerBody, 8, lowerBodyTexture);
            SetCharComponentVariation(Player.Character, PedComponent.Suse2, 8, 0);
            SetCharComponentVariation(Player.Character, PedComponent.Hand, 3, 0);
            SetCharComponentVariation(Player.Character, PedComponent.Feet, 7, feetTexture);
        }

        private void SetComponentBackToNormal()
        {
            
            // Sets every component touched by SetComponentsToJuggernaut back to model variation 0
            // and texture 0.
            SetCharComponentVariation(Player.Character, PedComponent.UpperBody, 0, 0);
            SetCharComponentVariation(Player.Character, PedComponent.LowerBody, 0, 0);
            SetCharComponentVariation(Player.Character, PedComponent.Suse2, 0, 0);
            SetCharComponentVariation(Player.Character, PedComponent.Hand, 0, 0);
            SetCharComponentVariation(Player.Character, PedComponent.Feet, 0, 0);
        }

        private void SetCharRandomComponentVariation(Ped Char)
        {
            // Lets the game pick random variations for all components of the given ped.
            Function.Call("SET_CHAR_RANDOM_COMPONENT_VARIATION", Char);
        }

        private void SetCharComponentVariation(Ped Char, PedComponent component, int modelVariation, int textureVariation)
        {
            // The native takes the component as an integer, hence the cast of the enum.
            Function.Call("SET_CHAR_COMPONENT_VARIATION", Char, (int)component, modelVariation, textureVariation);
        }

        /// <summary>
        /// Shows info as on-screen text for millisecs milliseconds, 1500 by default.
        /// </summary>
        private void Subtitle(string info, int millisecs = 1500)
        {
            Function.Call("PRINT_STRING_WITH_LITERAL_STRING_NOW", "STRING", info, millisecs, 1);
        }
    }
}
