// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A campaign game: it holds the menus and the current menu; a new one starts with no event listeners.</summary>
    public class Campaign : GameType
    {
        public Campaign()
        {
            Current = this;
            CampaignEvents.Reset();
        }

        public static Campaign Current { get; private set; }

        public MenuContext CurrentMenuContext { get; internal set; }

        internal Dictionary<string, GameMenu> Menus { get; } = new Dictionary<string, GameMenu>();
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            CampaignBehaviors.Add(campaignBehavior);
        }

        public void AddGameMenu(string menuId, string menuText, GameMenu.OnInitDelegate initDelegate)
        {
            Campaign.Current.Menus[menuId] = new GameMenu(menuId, menuText, initDelegate, null, null);
        }

        /// <summary>
        /// Here the condition, menu type and overlay are ignored, while the game keeps them with
        /// the wait menu it builds.
        /// </summary>
        public void AddWaitGameMenu(
            string menuId,
            string menuText,
            GameMenu.OnInitDelegate initDelegate,
            GameMenuOption.OnConditionDelegate conditionDelegate,
            GameMenuOption.OnConsequenceDelegate consequenceDelegate,
            GameMenu.OnTickDelegate tickDelegate,
            GameMenu.MenuAndOptionType menuType,
            GameMenu.MenuOverlayType overlay)
        {
            Campaign.Current.Menus[menuId] = new GameMenu(menuId, menuText, initDelegate, consequenceDelegate, tickDelegate);
        }

        public void AddGameMenuOption(
            string menuId,
            string optionId,
            string optionText,
            GameMenuOption.OnConditionDelegate condition,
            GameMenuOption.OnConsequenceDelegate consequence,
            bool isLeave = false,
            int index = -1)
        {
            var option = new GameMenuOption(optionId, optionText, condition, consequence);
            List<GameMenuOption> options = Campaign.Current.Menus[menuId].Options;
            options.Insert(index < 0 || index > options.Count ? options.Count : index, option);
        }
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public interface IDataStore
    {
        bool IsLoading { get; }

        bool SyncData<T>(string key, ref T data);
    }

    public class CampaignEvent
    {
        private readonly List<Action> _listeners = new List<Action>();

        /// <summary>
        /// The owner is dropped here; in the game it is kept so that listeners can later be removed
        /// by owner.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action action)
        {
            _listeners.Add(action);
        }

        public void Invoke()
        {
            foreach (Action listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class CampaignEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void AddNonSerializedListener(object owner, Action<T> action)
        {
            _listeners.Add(action);
        }

        public void Invoke(T arg)
        {
            foreach (Action<T> listener in _listeners.ToArray())
            {
                listener(arg);
            }
        }
    }

    public class CampaignEvent<T1, T2, T3, T4, T5>
    {
        private readonly List<Action<T1, T2, T3, T4, T5>> _listeners = new List<Action<T1, T2, T3, T4, T5>>();

        public void AddNonSerializedListener(object owner, Action<T1, T2, T3, T4, T5> action)
        {
            _listeners.Add(action);
        }

        public void Invoke(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            foreach (Action<T1, T2, T3, T4, T5> listener in _listeners.ToArray())
            {
                listener(arg1, arg2, arg3, arg4, arg5);
            }
        }
    }

    /// <summary>The events the mod listens to; the host fires them.</summary>
    public static class CampaignEvents
    {
        public static CampaignEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; private set; }

        public static CampaignEvent HourlyTickEvent { get; private set; }

        /// <summary>recruiter, settlement, recruitment source, troop, count</summary>
        public static CampaignEvent<Hero, Settlement, Hero, CharacterObject, int> OnTroopRecruitedEvent { get; private set; }

        internal static void Reset()
        {
            OnSessionLaunchedEvent = new CampaignEvent<CampaignGameStarter>();
            HourlyTickEvent = new CampaignEvent();
            OnTroopRecruitedEvent = new CampaignEvent<Hero, Settlement, Hero, CharacterObject, int>();
        }
    }

    public struct CampaignTime
    {
        /// <summary>
        /// Time is a double count of hours in this stub, while the game's CampaignTime counts whole
        /// ticks.
        /// </summary>
        private readonly double _hours;

        private CampaignTime(double hours)
        {
            _hours = hours;
        }

        /// <summary>The campaign's clock; the host moves it on.</summary>
        public static CampaignTime Now { get; set; }

        public double ToHours => _hours;

        public double ToDays => _hours / 24.0;

        public static CampaignTime Hours(double hours)
        {
            return new CampaignTime(hours);
        }
    }

    public enum Occupation
    {
        Lord,
        Wanderer,
        Headman,
        Landlord
    }

    public class Hero : MBObjectBase
    {
        public enum CharacterStates
        {
            NotSpawned,
            Active,
            Dead
        }

        public Hero(string stringId, string name, Occupation occupation)
            : base(stringId)
        {
            Name = new TextObject(name);
            Occupation = occupation;
            CharacterObject = new CharacterObject(stringId, name, this);
        }

        public static Hero MainHero { get; set; }

        public TextObject Name { get; }

        public CharacterObject CharacterObject { get; }

        public Occupation Occupation { get; private set; }

        public CharacterStates State { get; private set; } = CharacterStates.Active;

        public bool IsActive => State == CharacterStates.Active;

        public bool IsDead => State == CharacterStates.Dead;

        public Settlement CurrentSettlement { get; internal set; }

        public Settlement HomeSettlement { get; set; }

        public MobileParty PartyBelongedTo { get; set; }

        public Clan Clan { get; set; }

        public bool HasMet { get; private set; }

        public int RelationWithPlayer { get; internal set; }

        public Dictionary<SkillObject, float> SkillXp { get; } = new Dictionary<SkillObject, float>();

        public void SetHasMet()
        {
            HasMet = true;
        }

        public void SetNewOccupation(Occupation occupation)
        {
            Occupation = occupation;
        }

        public void ChangeState(CharacterStates state)
        {
            State = state;
        }

        public void AddSkillXp(SkillObject skill, float xpAmount)
        {
            // This stub only adds to a total; in the game, skill xp goes through the hero's
            // developer and can raise skill levels.
            SkillXp.TryGetValue(skill, out float xp);
            SkillXp[skill] = xp + xpAmount;
        }
    }

    public class Clan : MBObjectBase
    {
        public Clan(string stringId, string name)
            : base(stringId)
        {
            Name = new TextObject(name);
        }

        public static Clan PlayerClan { get; set; }

        public TextObject Name { get; }

        public Hero Leader { get; set; }

        public float Renown { get; private set; }

        public void AddRenown(float value, bool shouldNotify = true)
        {
            Renown += value;
        }
    }

    public class CharacterObject : MBObjectBase
    {
        public CharacterObject(string stringId, string name, Hero heroObject = null)
            : base(stringId)
        {
            Name = new TextObject(name);
            HeroObject = heroObject;
        }

        public TextObject Name { get; }

        public Hero HeroObject { get; }

        public bool IsHero => HeroObject != null;
    }

    public static class HeroCreator
    {
        /// <summary>Makes a new notable of the settlement; it is not yet spawned or placed anywhere.</summary>
        public static Hero CreateNotable(Occupation occupation, Settlement settlement)
        {
            string id = settlement.StringId + "_notable_" + (settlement.Notables.Count + 1);
            var hero = new Hero(id, occupation + " " + (settlement.Notables.Count + 1), occupation)
            {
                HomeSettlement = settlement
            };
            hero.ChangeState(Hero.CharacterStates.NotSpawned);
            settlement.Notables.Add(hero);
            return hero;
        }
    }
}
