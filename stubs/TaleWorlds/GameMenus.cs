// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using System.Collections.Generic;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class GameMenu
    {
        public delegate void OnInitDelegate(MenuCallbackArgs args);

        public delegate void OnTickDelegate(MenuCallbackArgs args, CampaignTime dt);

        public enum MenuAndOptionType
        {
            RegularMenuOption,
            WaitMenuShowProgressAndHoursOption
        }

        public enum MenuOverlayType
        {
            None,
            SettlementWithBoth
        }

        internal GameMenu(string stringId, string text, OnInitDelegate onInit, GameMenuOption.OnConsequenceDelegate onConsequence, OnTickDelegate onTick)
        {
            StringId = stringId;
            Text = new TextObject(text);
            OnInit = onInit;
            OnConsequence = onConsequence;
            OnTick = onTick;
        }

        public string StringId { get; }

        public TextObject Text { get; }

        public OnInitDelegate OnInit { get; }

        /// <summary>A wait menu's consequence, run by the host once the wait's target hours have passed.</summary>
        public GameMenuOption.OnConsequenceDelegate OnConsequence { get; }

        public OnTickDelegate OnTick { get; }

        public IEnumerable<GameMenuOption> MenuOptions => Options;

        internal List<GameMenuOption> Options { get; } = new List<GameMenuOption>();

        public float TargetWaitHours { get; private set; }

        public float Progress { get; private set; }

        public bool IsWaitActive { get; private set; }

        /// <summary>Makes the menu current and runs its init.</summary>
        public static void SwitchToMenu(string menuId)
        {
            Campaign campaign = Campaign.Current;
            GameMenu menu = campaign.Menus[menuId];
            if (campaign.CurrentMenuContext == null)
            {
                campaign.CurrentMenuContext = new MenuContext();
            }
            else if (campaign.CurrentMenuContext.GameMenu != null)
            {
                campaign.CurrentMenuContext.GameMenu.IsWaitActive = false;
            }

            campaign.CurrentMenuContext.GameMenu = menu;
            menu.OnInit?.Invoke(new MenuCallbackArgs(campaign.CurrentMenuContext));
        }

        public void SetTargetedWaitingTimeAndInitialProgress(float targetWaitHours, float initialProgress)
        {
            TargetWaitHours = targetWaitHours;
            Progress = initialProgress;
        }

        public void SetProgressOfWaitingInMenu(float progress)
        {
            Progress = progress;
        }

        public void StartWait()
        {
            IsWaitActive = true;
        }
    }

    public class GameMenuOption
    {
        public delegate bool OnConditionDelegate(MenuCallbackArgs args);

        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public enum LeaveType
        {
            Default,
            Leave,
            Manage,
            Continue
        }

        internal GameMenuOption(string idString, string text, OnConditionDelegate onCondition, OnConsequenceDelegate onConsequence)
        {
            IdString = idString;
            Text = new TextObject(text);
            OnCondition = onCondition;
            OnConsequence = onConsequence;
        }

        public string IdString { get; }

        public TextObject Text { get; }

        public OnConditionDelegate OnCondition { get; }

        public OnConsequenceDelegate OnConsequence { get; }
    }

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;

        public MenuCallbackArgs(MenuContext menuContext)
        {
            MenuContext = menuContext;
        }

        public MenuContext MenuContext { get; }

        public bool IsEnabled { get; set; } = true;
    }

    public class MenuContext
    {
        public GameMenu GameMenu { get; internal set; }

        public string BackgroundMeshName { get; private set; }

        public void SetBackgroundMeshName(string name)
        {
            BackgroundMeshName = name;
        }

        /// <summary>The host draws the current menu anew after each command, so nothing is kept to refresh.</summary>
        public void Refresh()
        {
        }
    }
}
