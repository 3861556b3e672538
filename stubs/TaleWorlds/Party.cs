// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.Party
{
    public class MobileParty
    {
        public MobileParty(Hero leaderHero, bool isLordParty)
        {
            LeaderHero = leaderHero;
            IsLordParty = isLordParty;
            leaderHero.PartyBelongedTo = this;
            MemberRoster.AddToCounts(leaderHero.CharacterObject, 1);
        }

        public static MobileParty MainParty { get; set; }

        public Hero LeaderHero { get; }

        public bool IsLordParty { get; }

        public Settlement CurrentSettlement { get; internal set; }

        public TroopRoster MemberRoster { get; } = new TroopRoster();

        public ItemRoster ItemRoster { get; } = new ItemRoster();

        public bool IsHolding { get; private set; }

        /// <summary>
        /// In this stub holding only sets IsHolding, while the game's version changes the party's
        /// movement mode so the party stays in place on the map.
        /// </summary>
        public void SetMoveModeHold()
        {
            IsHolding = true;
        }
    }
}

namespace TaleWorlds.CampaignSystem.Roster
{
    public class TroopRosterElement
    {
        internal TroopRosterElement(CharacterObject character)
        {
            Character = character;
        }

        public CharacterObject Character { get; }

        public int Number { get; internal set; }

        public int WoundedNumber { get; internal set; }

        public int Xp { get; internal set; }
    }

    public class TroopRoster
    {
        private static readonly Random Random = new Random();
        private readonly List<TroopRosterElement> _elements = new List<TroopRosterElement>();

        public int TotalRegulars => _elements.Where(e => !e.Character.IsHero).Sum(e => e.Number);

        public int TotalWoundedRegulars => _elements.Where(e => !e.Character.IsHero).Sum(e => e.WoundedNumber);

        public int TotalHeroes => _elements.Where(e => e.Character.IsHero).Sum(e => e.Number);

        public int TotalWoundedHeroes => _elements.Where(e => e.Character.IsHero).Sum(e => e.WoundedNumber);

        public int TotalHealthyCount => _elements.Sum(e => e.Number - e.WoundedNumber);

        /// <summary>A copy, so the roster may change while the caller loops over it.</summary>
        public List<TroopRosterElement> GetTroopRoster()
        {
            return new List<TroopRosterElement>(_elements);
        }

        public void AddToCounts(CharacterObject character, int count, int woundedCount = 0)
        {
            TroopRosterElement element = _elements.Find(e => e.Character == character);
            if (element == null)
            {
                element = new TroopRosterElement(character);
                _elements.Add(element);
            }

            element.Number += count;
            element.WoundedNumber += woundedCount;
        }

        public void AddXpToTroop(CharacterObject character, int xpAmount)
        {
            TroopRosterElement element = _elements.Find(e => e.Character == character);
            if (element != null)
            {
                element.Xp += xpAmount;
            }
        }

        /// <summary>Wounds that many healthy regulars, each picked at random among those left.</summary>
        public void WoundNumberOfNonHeroTroopsRandomly(int numberOfMen)
        {
            for (int i = 0; i < numberOfMen; i++)
            {
                int pick = Random.Next(Math.Max(1, TotalRegulars - TotalWoundedRegulars));
                foreach (TroopRosterElement element in _elements.Where(e => !e.Character.IsHero))
                {
                    int healthy = element.Number - element.WoundedNumber;
                    if (pick < healthy)
                    {
                        element.WoundedNumber++;
                        break;
                    }

                    pick -= healthy;
                }
            }
        }
    }

    public class ItemRoster
    {
        public Dictionary<ItemObject, int> Counts { get; } = new Dictionary<ItemObject, int>();

        public void AddToCounts(ItemObject item, int number)
        {
            Counts.TryGetValue(item, out int count);
            Counts[item] = count + number;
        }
    }
}
