/*
 * Defines the fixed chain of progression levels a user moves through as collected points grow.
 * Each level introduces a feature flag and carries its welcome-screen texts, its actions and a
 * factory for its view. The static constructor builds every level once and picks the first level
 * from the app's no-pomodoro setting. It appends the reports level only when purchases are
 * implemented, then links the levels through Next and Previous and folds each level's features
 * into the next. Lookups by point total or by order walk the resulting All array, and
 * UpdateFirstElementOfLevelCollection re-picks the first entry from the current setting.
 */
using System;
using System.Collections.Generic;
using FocusBox.Controls.Levels;
using FocusBox.Data;
using FocusBox.Resx;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace FocusBox.Logic
{
    public class Level
    {
        /// <summary>
        /// Ordered chain of active levels built in the static constructor: five levels, or six when
        /// purchases are implemented.
        /// </summary>
        public static Level[] All;

        /// <summary>
        /// There are two candidate first levels, DordaliaLevel and SavingTimeLevel, and only the
        /// one chosen by FirstLevel is placed in All.
        /// </summary>
        public static readonly Level DordaliaLevel;
        public static readonly Level SavingTimeLevel;
        public static readonly Level ProductivityLevel;
        public static readonly Level StepsLevel;
        public static readonly Level ContextsLevel;
        public static readonly Level TasksLevel;
        public static readonly Level ReportsLevel;

        public bool ShowBasicLabels { get; private set; }

        public bool ShowContextsDescriptions { get; private set; }

        /// <summary>
        /// Features holds the accumulated flags, so once a check is true it stays true on every
        /// later level in All.
        /// </summary>
        public bool EnabledProductivity => (Features & Feature.Productivity) != Feature.None;

        public bool EnabledContexts => (Features & Feature.Contexts) != Feature.None;

        public bool EnabledSteps => (Features & Feature.Steps) != Feature.None;

        public bool EnabledTasks => (Features & Feature.Tasks) != Feature.None;

        public bool IsReportsEnabled => (Features & Feature.UnlimitReports) != Feature.None;

        /// <summary>
        /// The flag is read and written through DeviceParameters under this level's _key, so it is
        /// stored separately for each level.
        /// </summary>
        public bool WelcomeScreenShown => Data.DeviceParameters.GetLevelWelcomeShown(_key);
        public void SetWelcomeScreenShown(bool val = true)
        {
            Data.DeviceParameters.SetLevelWelcomeShown(_key, val);
        }
        public Feature Features { get; private set; }

        /// <summary>
        /// With Order 3 this gives the Level resource text, then "3. " and the name; an Order of 0
        /// yields the name alone.
        /// </summary>
        public string HelpTitle =>
            Order != default
                ? $@"{AppResources.Level} {Order}. {Name}"
                : Name;
        public string Name { get; set; }

        public int Order { get; set; }

        public string WelcomeTitle { get; private set; }

        public string WelcomeSubtitle { get; private set; }

        public string WelcomeFooter { get; private set; }

        public ViewModel.WelcomeAction WelcomePrimaryAction { get; private set; }

        public ViewModel.WelcomeAction WelcomeSecondaryAction { get; private set; }

        /// <summary>
        /// This is a factory, so each call builds a fresh view.
        /// </summary>
        public Func<View> GetControl { get; set; }

        /// <summary>
        /// This is the point total at which a user leaves the level; GetForDordalia compares totals
        /// against it with a strict less-than.
        /// </summary>
        public int PointsToNextLevel { get; set; }

        private Level _next;

        private readonly string _key;

        public Level Previous { get; private set; }

        public Level Next
        {
            get => _next;
            // Setting Next also sets the back link on the assigned level, which keeps Previous
            // consistent without a separate call.
            set 
            {
                _next = value;
                value.Previous = this;
            }
        }

        /// <summary>
        /// Reads the running App's settings, so Application.Current must already be the App with
        /// its AppData when Level is first touched and the static constructor evaluates this.
        /// </summary>
        public static Level FirstLevel =>
            (Application.Current as App).AppData.Settings.IsNoPomodoroFlow == false
                ? DordaliaLevel
                : SavingTimeLevel;


        static Level()
        {
            DordaliaLevel = new Level("DordaliaLevel", Feature.None)
            {
                Order = 1,
                Name = AppResources.Level_Dordalia,
                GetControl = () =>
                {
                    return new DordaliaLevelControl();
                },
                PointsToNextLevel = 500,
                WelcomeTitle = XAMLResources.FirstLaunch_Welcome,
                WelcomeSubtitle = XAMLResources.FirstLaunch_Collect,
                WelcomeFooter = XAMLResources.FirstLaunch_SyncNote,
                WelcomePrimaryAction = ViewModel.WelcomeAction.GetStarted,
                WelcomeSecondaryAction = ViewModel.WelcomeAction.Sync,
                ShowBasicLabels = true,
            };

            SavingTimeLevel = new Level("SavingTime", Feature.None)
            {
                Order = 1,
                Name = AppResources.Level_SavingTime,
                GetControl = () =>
                {
                    return new SavingTimeLevelControl();
                },
                PointsToNextLevel = 500,
                WelcomeTitle = XAMLResources.FirstLaunch_Welcome,
                WelcomeSubtitle = XAMLResources.FirstLaunch_Collect,
                WelcomeFooter = XAMLResources.FirstLaunch_SyncNote,
                WelcomePrimaryAction = ViewModel.WelcomeAction.GetStarted,
                WelcomeSecondaryAction = ViewModel.WelcomeAction.Sync,
                ShowBasicLabels = true,
            };

            ProductivityLevel = new Level("ProductivityLevel", Feature.Productivity)
            {
                Order = 2,
                Name = AppResources.Level_Productivity,
                GetControl = () =>
                {
                    return new ProductivityLevelControl();
                },
                PointsToNextLevel = 3500,
                WelcomeTitle = XAMLResources.Dordalia_Level_Achieved,
                WelcomeSubtitle = XAMLResources.WelcomeProductivity_Explain1,
                WelcomeFooter = XAMLResources.WelcomeProductivity_Explain2,
                WelcomePrimaryAction = ViewModel.WelcomeAction.ViewDynamics,
                WelcomeSecondaryAction = ViewModel.WelcomeAction.Hidden,
            };

            StepsLevel = new Level("StepsLevel", Feature.Steps)
            {
                Order = 3,
                Name = AppResources.Level_Steps,
                GetControl = () =>
                {
                    return new StepsLevelControlv2();
                },
                PointsToNextLevel = 7000,
                WelcomeTitle = XAMLResources.Dordalia_Level_Achieved,
                WelcomeSubtitle = AppResources.Level_Steps_WelcomeSubtitle,
                WelcomeFooter = AppResources.Level_Steps_WelcomeFooter,
                WelcomePrimaryAction = ViewModel.WelcomeAction.Proceed,
                WelcomeSecondaryAction = ViewModel.WelcomeAction.Hidden,
            };

            ContextsLevel = new Level("ContextsLevel", Feature.Contexts)
            {
                Order = 4,
                Name = AppResources.Level_Contexts,
                GetControl = () =>
                {
                    return new ContextsLevelControl();
                },
                PointsToNextLevel = 15000,
                WelcomeTitle = XAMLResources.Dordalia_Level_Achieved,
                WelcomeSubtitle = XAMLResources.WelcomeContexts_AnalyzeProductivity,
                WelcomeFooter = XAMLResources.WelcomeContexts_Context_Ability_Explain,
                WelcomePrimaryAction = ViewModel.WelcomeAction.CreateContext,
                WelcomeSecondaryAction = ViewModel.WelcomeAction.Skip,
                ShowContextsDescriptions = true,
            };
            
            TasksLevel = new Level("TasksLevel", Feature.Tasks)
            {
                Order = 5,
                Name = AppResources.Level_Tasks,
                GetControl = () =>
                {
                    return new TasksLevelControl();
                },
                PointsToNextLevel = 30000,
                WelcomeTitle = XAMLResources.Dordalia_Level_Achieved,
                WelcomeSubtitle = AppResources.Level_Tasks_WelcomeSubtitle,
                WelcomeFooter = AppResources.Level_Tasks_WelcomeFooter,
                WelcomePrimaryAction = ViewModel.WelcomeAction.Proceed,
                WelcomeSecondaryAction = ViewModel.WelcomeAction.Hidden,
            };

            ReportsLevel = new Level("ReportsLevel", Feature.UnlimitReports)
            {
                Order = 6,
                Name = AppResources.Level_Reports,
                GetControl = () =>
                {
                    return new ReportsLevelControl();
                },
                PointsToNextLevel = 30000,
                WelcomeTitle = XAMLResources.Dordalia_Level_Achieved,
                WelcomeSubtitle = AppResources.Level_Reports_WelcomeSubtitle,
                WelcomeFooter = string.Empty,
                WelcomePrimaryAction = ViewModel.WelcomeAction.Proceed,
                WelcomeSecondaryAction = ViewModel.WelcomeAction.Hidden,
            };

            // The capacity of 6 leaves room for the optional reports level.
            var levels = new List<Level>(6)
            {
                FirstLevel, ProductivityLevel, StepsLevel, ContextsLevel, TasksLevel,
            };

            if (DeviceParameters.IsPurchaseImplemented)
            {
                levels.Add(ReportsLevel);
            }

            All = levels.ToArray();

            // The loop stops one before the end because each step writes to the following level.
            // Features accumulate forward: Steps ends with Productivity and Steps, Contexts with
            // Productivity, Steps and Contexts, and so on.
            for (int i = 0; i < All.Length - 1; i++)
            {
                All[i].Next = All[i + 1];
                All[i].Next.Features |= All[i].Features;
            } 
        }

        /// <summary>
        /// Replaces slot 0 with the level FirstLevel now selects and links it to slot 1, which also
        /// repoints slot 1's Previous. Both first-level candidates introduce Feature.None, so no
        /// feature folding has to be redone.
        /// </summary>
        internal static void UpdateFirstElementOfLevelCollection()
        {
            All[0] = FirstLevel;
            All[0].Next = All[1];

        }


        /// <summary>
        /// The constructor is private, so only this class creates levels. introducedFeatures is the
        /// level's own flag before the static constructor accumulates earlier flags into it.
        /// </summary>
        private Level(string key, Feature introducedFeatures)
        {
            _key = key;
            Features = introducedFeatures;
        }

        /// <summary>
        /// Returns the first level in chain order whose threshold exceeds the total. For example,
        /// 600 does not pass the first level's 500 but passes Productivity's 3500, so Productivity
        /// is returned.
        /// </summary>
        internal static Level GetForDordalia(int totalDordalia)
        {
            foreach (var level in All)
                if (totalDordalia < level.PointsToNextLevel)
                    return level;

            // Totals at or above every threshold, such as 30000 or more, fall through to the last
            // level in All.
            return All[All.Length - 1];
        }

        /// <summary>
        /// Matches Order only within All, so order 1 returns whichever first level is active.
        /// </summary>
        public static Level GetByOrder(int order)
        {
            foreach (var level in All)
            {
                if (order == level.Order)
                {
                    return level;
                }
            }

            // An order with no match, such as 0 or 7, falls back to the last level instead of
            // null.
            return All[All.Length - 1];
        }
    }
}
