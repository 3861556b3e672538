/*
 * Drives the mod from the command line. The constructor resets every setting to its declared
 * default, loads the submodule class named in SubModule.xml by reflection, calls its
 * OnSubModuleLoad, builds two villages with their heroes and troops, and starts a campaign. Run
 * captures console output while Execute handles one command, then adds the current menu from
 * DrawMenu. StartCampaign creates a new Campaign, which clears all event listeners, and lets the
 * submodule add behaviors through OnGameStart. It then registers their events and, when loading,
 * feeds them saved values. Save and load pass one shared dictionary through the nested DataStore,
 * whose IsLoading flag sets the direction of each SyncData call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using MCM.Abstractions.Attributes;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace VillageFarming.Example
{
    /// <summary>
    /// Does the game's part and no more: loads the module named in SubModule.xml, builds a small
    /// world, starts a campaign and turns commands into the player's clicks and passing time.
    /// </summary>
    public class ExampleHost
    {
        /// <summary>
        /// Loaded once and kept, so each StartCampaign calls OnGameStart on the same submodule
        /// instance.
        /// </summary>
        private readonly MBSubModuleBase _subModule;

        public ExampleHost()
        {
            // Every start gets the settings page's defaults, as a fresh MCM page would.
            foreach (PropertyInfo property in SettingProperties())
            {
                // Values come from a new Settings, not a reset of the instance, so anything
                // changed by set before this host was built goes back to its declared default.
                property.SetValue(Settings.Instance, property.GetValue(new Settings()));
            }

            var manifest = new XmlDocument();
            manifest.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml"));
            // Only the first SubModule element is read; its DLLName and SubModuleClassType values
            // name the assembly and the class.
            XmlNode subModule = manifest.SelectSingleNode("/Module/SubModules/SubModule");
            string dllName = subModule.SelectSingleNode("DLLName/@value").Value;
            string classType = subModule.SelectSingleNode("SubModuleClassType/@value").Value;
            // Assembly.Load takes an assembly name, so the .dll extension is dropped from the file
            // name.
            Assembly assembly = Assembly.Load(Path.GetFileNameWithoutExtension(dllName));
            // With throwOnError true, GetType throws if the class is not found instead of
            // returning null.
            _subModule = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(classType, true));
            CallSubModule("OnSubModuleLoad");

            // The world is built before the campaign starts, because the village menu's init reads
            // the main hero's settlement; null means a new game with no saved values.
            BuildWorld();
            StartCampaign(null);
        }

        public Settlement AiVillage { get; private set; }

        public Settlement PlayerVillage { get; private set; }

        public Hero Lord { get; private set; }

        public Hero Companion { get; private set; }

        public CharacterObject Recruit { get; private set; }

        public CharacterObject Footman { get; private set; }

        public CampaignGameStarter Starter { get; private set; }

        /// <summary>What the last save wrote, by key.</summary>
        public Dictionary<string, object> Saved { get; private set; }

        /// <summary>Runs one command and returns what it printed: the messages shown, then the current menu.</summary>
        public string Run(string line)
        {
            // Console.Out is swapped for a StringWriter so that everything written during the
            // command is returned, including what the mod prints; the finally block restores it
            // even if a command throws.
            TextWriter previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The first word, lowercased, picks the command; an empty or all-space line gives
                // the empty string, which reaches the default case and prints the command list.
                Execute(words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty, words.Skip(1).ToArray());
                // Runs after every command, failed ones too, so the output always ends with the
                // menu or "[map]".
                DrawMenu();
            }
            finally
            {
                Console.SetOut(previous);
            }

            return output.ToString();
        }

        /// <summary>Starts a new campaign as the game does: the submodule adds its behaviors, which register their events.</summary>
        public void StartCampaign(Dictionary<string, object> saved)
        {
            // The constructor sets Campaign.Current and replaces every CampaignEvents event, so
            // behaviors from an earlier campaign stop receiving events.
            var campaign = new Campaign();
            Starter = new CampaignGameStarter();
            CallSubModule("OnGameStart", new Game(campaign), Starter);
            foreach (CampaignBehaviorBase behavior in Starter.CampaignBehaviors)
            {
                // Events are registered before SyncData; when loading, values are read back under
                // the keys written at save.
                behavior.RegisterEvents();
                if (saved != null)
                {
                    behavior.SyncData(new DataStore(saved, true));
                }
            }

            // Added before OnSessionLaunched fires, because AddGameMenuOption looks the menu up
            // directly in Menus and listeners adding options to "village" need it to exist; the
            // init uses an empty name when the hero is on the map.
            Starter.AddGameMenu("village", "You are in {CURRENT_SETTLEMENT}.", args =>
                MBTextManager.SetTextVariable("CURRENT_SETTLEMENT", Hero.MainHero.CurrentSettlement?.Name.ToString() ?? string.Empty, false));
            CampaignEvents.OnSessionLaunchedEvent.Invoke(Starter);
            // After a load, the party may still be in a village from before, so the menu is
            // reopened; on the first start the party is on the map and no menu opens.
            if (MobileParty.MainParty.CurrentSettlement != null)
            {
                GameMenu.SwitchToMenu("village");
            }
        }

        private void CallSubModule(string method, params object[] arguments)
        {
            // The hook is found among non-public instance methods and invoked with the arguments
            // in order.
            _subModule.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_subModule, arguments);
        }

        private void BuildWorld()
        {
            // Settlement.All is static, so it is cleared first; otherwise a second host would also
            // list the first host's villages.
            Settlement.All.Clear();
            // The clock starts at 2400 hours, which PrintStatus shows as day 100, hour 0.
            CampaignTime.Now = CampaignTime.Hours(100 * 24);

            Clan.PlayerClan = new Clan("player_clan", "Player Clan");
            Hero.MainHero = new Hero("main_hero", "Player", Occupation.Lord) { Clan = Clan.PlayerClan };
            Clan.PlayerClan.Leader = Hero.MainHero;
            Companion = new Hero("companion", "Companion", Occupation.Wanderer) { Clan = Clan.PlayerClan };
            MobileParty.MainParty = new MobileParty(Hero.MainHero, true);
            Companion.PartyBelongedTo = MobileParty.MainParty;
            Recruit = new CharacterObject("recruit", "Recruit");
            Footman = new CharacterObject("footman", "Footman");
            // The companion enters the roster as a hero troop, so PrintStatus also lists its skill
            // xp.
            MobileParty.MainParty.MemberRoster.AddToCounts(Companion.CharacterObject, 1);
            MobileParty.MainParty.MemberRoster.AddToCounts(Recruit, 80, 5);
            MobileParty.MainParty.MemberRoster.AddToCounts(Footman, 45, 2);

            var lordClan = new Clan("lord_clan", "Aldric Clan");
            Lord = new Hero("lord_aldric", "Aldric", Occupation.Lord) { Clan = lordClan };
            lordClan.Leader = Lord;
            // The lord's party is not stored in a field; recruit reaches it through
            // Lord.PartyBelongedTo.
            new MobileParty(Lord, true);

            // Hillfield belongs to the lord's clan and has two notables; Riverside belongs to the
            // player's clan and has one.
            AiVillage = AddVillage("hillfield", "Hillfield", lordClan, new ItemObject("grain", "Grain", 10), 300f, "Oren", "Bera");
            PlayerVillage = AddVillage("riverside", "Riverside", Clan.PlayerClan, new ItemObject("olives", "Olives", 30), 200f, "Tam");
        }

        private static Settlement AddVillage(string id, string name, Clan owner, ItemObject produce, float hearth, params string[] notables)
        {
            var settlement = new Settlement(id, name, new Village(new VillageType(produce), hearth), owner);
            foreach (string notable in notables)
            {
                // An id joins the village id and the lowercased name, for example hillfield_oren,
                // so the ids stay distinct across villages.
                var hero = new Hero(id + "_" + notable.ToLowerInvariant(), notable, Occupation.Headman) { HomeSettlement = settlement };
                EnterSettlementAction.ApplyForCharacterOnly(hero, settlement);
                settlement.Notables.Add(hero);
            }

            Settlement.All.Add(settlement);
            return settlement;
        }

        private void Execute(string command, string[] args)
        {
            switch (command)
            {
                // Guards are tried in order: a valid enter lands here, and any other enter falls
                // to the later enter case, which lists the settlements.
                case "enter" when args.Length == 1 && FindVillage(args[0]) != null:
                    EnterSettlementAction.ApplyForParty(MobileParty.MainParty, FindVillage(args[0]));
                    // Each entry starts a new encounter that replaces any earlier one.
                    PlayerEncounter.Current = new PlayerEncounter();
                    GameMenu.SwitchToMenu("village");
                    break;
                case "choose" when args.Length == 1:
                    Choose(args[0]);
                    break;
                // Zero, a negative value or text that is not a number fails this guard and reaches
                // the later wait case.
                case "wait" when args.Length == 1 && int.TryParse(args[0], out int hours) && hours > 0:
                    Wait(hours);
                    break;
                // The troops are added to the lord's party before the event fires. The village's
                // first notable is the source, or null if it has none: "recruit hillfield 10" adds
                // 10 Recruits and fires with Oren.
                case "recruit" when args.Length == 2 && FindVillage(args[0]) != null && int.TryParse(args[1], out int count) && count > 0:
                    Settlement village = FindVillage(args[0]);
                    Lord.PartyBelongedTo.MemberRoster.AddToCounts(Recruit, count);
                    CampaignEvents.OnTroopRecruitedEvent.Invoke(Lord, village, village.Notables.FirstOrDefault(), Recruit, count);
                    break;
                case "set" when args.Length == 2:
                    Set(args[0], args[1]);
                    break;
                case "save":
                    // Each save starts a fresh dictionary, so keys from an earlier save that no
                    // behavior writes now are dropped.
                    Saved = new Dictionary<string, object>();
                    foreach (CampaignBehaviorBase behavior in Starter.CampaignBehaviors)
                    {
                        behavior.SyncData(new DataStore(Saved, false));
                    }

                    Console.WriteLine("Game saved.");
                    break;
                // Only the campaign and its behaviors are rebuilt; heroes, villages, rosters and
                // the clock keep their current state.
                case "load" when Saved != null:
                    StartCampaign(Saved);
                    Console.WriteLine("Game loaded.");
                    break;
                case "load":
                    Console.WriteLine("There is no saved game.");
                    break;
                case "status":
                    PrintStatus();
                    break;
                // Reached by a recruit to a known village whose count is not a whole number above
                // 0, or by a wait with one bad argument. In both cases args.Last() is the bad
                // text.
                case "recruit" when args.Length == 2 && FindVillage(args[0]) != null:
                case "wait" when args.Length == 1:
                    Console.WriteLine("Not a whole number above 0: " + args.Last());
                    break;
                // Every other enter or recruit form gets the list of settlement ids, whether the
                // village is unknown or the word count is wrong.
                case "enter":
                case "recruit":
                    Console.WriteLine("Unknown village; the villages are: " + string.Join(", ", Settlement.All.Select(s => s.StringId)));
                    break;
                // This also catches choose and set with the wrong number of words, and wait with
                // no argument or more than one.
                default:
                    Console.WriteLine("Unknown command; the commands are: enter VILLAGE, choose OPTION_ID, wait HOURS, recruit VILLAGE COUNT, set SETTING VALUE, save, load, status");
                    break;
            }
        }

        private static Settlement FindVillage(string name)
        {
            // The id must match a village's StringId, ignoring case; otherwise the result is null.
            return Settlement.All.FirstOrDefault(s => s.IsVillage && string.Equals(s.StringId, name, StringComparison.OrdinalIgnoreCase));
        }

        private static void Choose(string optionId)
        {
            // With no open menu, menu and option stay null and the "no option" message is printed.
            GameMenu menu = Campaign.Current.CurrentMenuContext?.GameMenu;
            GameMenuOption option = menu?.MenuOptions.FirstOrDefault(o => o.IdString == optionId);
            // The condition runs on this args before IsEnabled is read, so if the condition
            // disables the option, the check below sees it.
            var args = new MenuCallbackArgs(Campaign.Current.CurrentMenuContext);
            // An option whose condition returns false counts as not shown, the same rule DrawMenu
            // uses.
            if (option == null || (option.OnCondition != null && !option.OnCondition(args)))
            {
                Console.WriteLine("The current menu shows no option " + optionId + ".");
            }
            else if (!args.IsEnabled)
            {
                Console.WriteLine("The option " + optionId + " is disabled: " + option.Text);
            }
            else
            {
                option.OnConsequence?.Invoke(args);
            }
        }

        /// <summary>Each hour: the clock moves on, the hourly tick fires, and an active wait menu ticks and finishes once its
        /// target hours have passed; the mod adds float fractions of an hour, so progress may fall just short of 1.</summary>
        private static void Wait(int hours)
        {
            for (int i = 0; i < hours; i++)
            {
                // The clock moves on before the hourly tick, so listeners see the new hour.
                CampaignTime.Now = CampaignTime.Hours(CampaignTime.Now.ToHours + 1);
                CampaignEvents.HourlyTickEvent.Invoke();
                GameMenu menu = Campaign.Current.CurrentMenuContext?.GameMenu;
                if (menu != null && menu.IsWaitActive)
                {
                    var args = new MenuCallbackArgs(Campaign.Current.CurrentMenuContext);
                    menu.OnTick?.Invoke(args, CampaignTime.Hours(1));
                    // The check is made on every hour of the loop: "wait 5" during a 2-hour wait
                    // finishes it after the second hour, and the other three hours run on whatever
                    // menu the consequence left open.
                    if (menu.Progress >= 0.999f)
                    {
                        menu.OnConsequence?.Invoke(args);
                    }
                }
            }
        }

        private static IEnumerable<PropertyInfo> SettingProperties()
        {
            // A property counts only if it is public and carries some subclass of
            // SettingPropertyAttribute, so Id, DisplayName and Instance are left out.
            return typeof(Settings).GetProperties().Where(p => p.GetCustomAttribute<SettingPropertyAttribute>() != null);
        }

        /// <summary>Changes a value on the settings page, within its slider's range, and shows its label.</summary>
        private static void Set(string name, string text)
        {
            // The name is matched ignoring case, so "set foo 3" and "set Foo 3" find the same
            // property.
            PropertyInfo property = SettingProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                Console.WriteLine("Unknown setting; the settings are: " + string.Join(", ", SettingProperties().Select(p => p.Name)));
                return;
            }

            object value;
            try
            {
                // The text is parsed with the invariant culture, so decimals need a point ("0.5"),
                // and bool settings take true or false in any case.
                value = Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                Console.WriteLine("Not a value for " + property.Name + ": " + text);
                return;
            }

            SettingPropertyAttribute attribute = property.GetCustomAttribute<SettingPropertyAttribute>();
            // Every type is compared as a double; a bool becomes 0 or 1, which its fixed 0 to 1
            // range always allows.
            double number = Convert.ToDouble(value);
            // Both ends are inclusive: with a range of 0 to 100, the values 0 and 100 pass and 150
            // is refused.
            if (number < attribute.MinValue || number > attribute.MaxValue)
            {
                Console.WriteLine(property.Name + " takes " + attribute.MinValue + " to " + attribute.MaxValue + ".");
                return;
            }

            property.SetValue(Settings.Instance, value);
            // The value is printed with the invariant culture, matching how it was parsed.
            Console.WriteLine(new TextObject(attribute.DisplayName) + " = " + Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static void DrawMenu()
        {
            GameMenu menu = Campaign.Current.CurrentMenuContext?.GameMenu;
            if (menu == null)
            {
                Console.WriteLine("[map]");
                return;
            }

            var options = new StringBuilder();
            foreach (GameMenuOption option in menu.MenuOptions)
            {
                // Each option gets fresh args, so one option's condition cannot mark another
                // option disabled.
                var args = new MenuCallbackArgs(Campaign.Current.CurrentMenuContext);
                if (option.OnCondition == null || option.OnCondition(args))
                {
                    options.AppendLine("  " + option.IdString + ": " + option.Text + (args.IsEnabled ? string.Empty : " (disabled)"));
                }
            }

            // The options were gathered first; they are written after the header and any wait
            // progress.
            Console.WriteLine("[" + menu.StringId + "] " + menu.Text);
            if (menu.IsWaitActive)
            {
                Console.WriteLine("  progress " + menu.Progress.ToString("0.00", CultureInfo.InvariantCulture) + " of " + menu.TargetWaitHours + " hour(s)");
            }

            Console.Write(options);
        }

        private void PrintStatus()
        {
            // The cast binds before the %, so the hour is the truncated total hours mod 24: 2400
            // hours prints "Day 100, hour 0".
            Console.WriteLine("Day " + (int)CampaignTime.Now.ToDays + ", hour " + (int)CampaignTime.Now.ToHours % 24);
            foreach (Settlement village in Settlement.All)
            {
                Console.WriteLine(village.Name + " (" + village.StringId + ", " + village.OwnerClan.Name + "): hearth " + village.Village.Hearth
                    + "; notables: " + string.Join(", ", village.Notables.Select(n => n.Name + " " + n.Occupation + " relation " + n.RelationWithPlayer)));
            }

            Console.WriteLine("Lord " + Lord.Name + ": relation " + Lord.RelationWithPlayer);
            foreach (TroopRosterElement element in MobileParty.MainParty.MemberRoster.GetTroopRoster())
            {
                // Healthy is the total number minus the wounded.
                Console.WriteLine("Troop " + element.Character.Name + ": " + (element.Number - element.WoundedNumber) + " healthy, " + element.WoundedNumber + " wounded, xp " + element.Xp);
                if (element.Character.IsHero)
                {
                    Console.WriteLine("  skill xp: " + string.Join(", ", element.Character.HeroObject.SkillXp.Select(s => s.Key.StringId + " " + s.Value)));
                }
            }

            Console.WriteLine("Items: " + string.Join(", ", MobileParty.MainParty.ItemRoster.Counts.Select(i => i.Key.Name + " x" + i.Value)));
            Console.WriteLine("Renown: " + Clan.PlayerClan.Name + " " + Clan.PlayerClan.Renown + ", " + Lord.Clan.Name + " " + Lord.Clan.Renown);
        }

        /// <summary>The game's save: what the behaviors sync, kept by key.</summary>
        private class DataStore : IDataStore
        {
            /// <summary>
            /// The dictionary belongs to the host through Saved; save writes into it and load reads
            /// from the same object.
            /// </summary>
            private readonly Dictionary<string, object> _data;

            public DataStore(Dictionary<string, object> data, bool isLoading)
            {
                _data = data;
                IsLoading = isLoading;
            }

            public bool IsLoading { get; }

            public bool SyncData<T>(string key, ref T data)
            {
                // Saving stores the value by key, and a key written twice keeps the last value.
                // Loading changes data only when the key exists, so a missing key leaves the
                // behavior's current value.
                if (!IsLoading)
                {
                    _data[key] = data;
                }
                else if (_data.TryGetValue(key, out object value))
                {
                    data = (T)value;
                }

                // The result is true in both directions, even when loading finds no key.
                return true;
            }
        }
    }
}
