/*
 * Works out which app features are available and keeps them in two lists: one for all active
 * features and one for features that are only active on trial. Initialize must be called first. It
 * stores the log tracer and subscribes to level changes. ActivateFeatures then rebuilds both lists
 * in a set order: default free features, trial features, the Pomodoro grant and finally purchased
 * products. Because ActivateFeature takes a feature off the trial list, a later purchase turns a
 * trial feature into a full one. The static members map each Feature to its localized name and
 * description texts for the UI.
 */
using FocusBox.Data;
using FocusBox.Extensions;
using FocusBox.Helpers;
using FocusBox.Logic;
using FocusBox.Model.DordaliaClientModels;
using FocusBox.Model.DordaliaServiсeModels;
using FocusBox.Services;
using FocusBox.Store;
using FocusBox.Store.DordaliaClient;
using FocusBox.ViewModel;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FocusBox.Dependencies
{
    public abstract class BaseFeatureManager: IFeatureManager
    {
        /// <summary>
        /// Resolved once in the constructor from Startup.ServiceProvider, so the service provider
        /// must be built before any subclass is created.
        /// </summary>
        private readonly IStorage storage;
        /// <summary>
        /// Null until Initialize runs, and ActivateFeatures and ActivateFeature log through it, so
        /// Initialize has to be called before them.
        /// </summary>
        private ILogTracer tracer;
        private AppData AppData => (Application.Current as App)?.AppData;
        public bool IsTrialActivated => GetTrialActivated();
        /// <summary>
        /// Every feature in activeTrialFeatures is also in this list. The trial list only marks
        /// which active features are trial-only.
        /// </summary>
        private readonly List<Feature> activeFeatures = new List<Feature>();
        private readonly List<Feature> activeTrialFeatures = new List<Feature>();
        protected BaseFeatureManager()
        {
            this.storage = Startup.ServiceProvider.GetService<IStorage>();
        }

        /// <summary>
        /// Also returns true for trial features, because ActivateTrialFeature adds them here too.
        /// Use TrialFeatureIsActive to tell the two apart.
        /// </summary>
        public bool FeatureIsActive(Feature feature)
        {
            return this.activeFeatures.Contains(feature);
        }

        public bool TrialFeatureIsActive(Feature feature)
        {
            return this.activeTrialFeatures.Contains(feature);
        }

        public async Task ActivateFeatures()
        {
            // Both lists are cleared first, so each call rebuilds the state from scratch instead
            // of adding to the result of an earlier run.
            this.activeFeatures.Clear();
            this.activeTrialFeatures.Clear();

            ActivateDefaultFreeFeatures();
            ActivateLevelTrialFeatures();
            // Purchases are handled after the free and trial steps so that ActivateFeature can
            // move a bought feature off the trial list.
            await ActivatePomodoroForOldUsers();

            foreach (var purchase in storage.Purchases)
            {
                // Only purchases in the Purchased state count. Purchases with a product key that
                // ProductResourceInfos doesn't know are skipped without logging.
                if (purchase.State == PurchaseState.Purchased)
                {
                    if (BasePurchaseManager.ProductResourceInfos.TryGetValue(purchase.ProductKey, out var resource))
                    {
                        foreach (var feature in resource.Features)
                        {
                            // The source text carries the purchase id and transaction id, so the
                            // log shows which purchase unlocked each feature.
                            ActivateFeature(feature, $"purchase {purchase.Id}; {purchase.TransactionId}");
                        }
                    }
                }
            }

            tracer.CollectLog("Features activated");
            tracer.CollectLog(() => $"IsTrialActivated={IsTrialActivated}");

            tracer.CollectLog(()=> $"ActiveFeatures: {String.Join(",", activeFeatures)}");
            tracer.CollectLog(()=> $"ActiveTrialFeatures: {String.Join(",", activeTrialFeatures)}");
        }
        /// <summary>
        /// Returns the localized name from FeatureResourceInfos. If the feature isn't registered,
        /// it logs a NotRegisteredFeature error and returns the fixed text "No text".
        /// </summary>
        public static string GetFeatureName(Feature feature)
        {
            if (FeatureResourceInfos.TryGetValue(feature, out var featureResourceInfo))
            {
                return featureResourceInfo.Name;
            }
            (Application.Current as App)?.LogError(new NotRegisteredFeature($"Feature name not found, feature: {feature}"), "", true);
            return "No text";
        }

        /// <summary>
        /// Returns an empty list when the feature isn't registered, or when its entry has no
        /// description keys, such as Productivity or Steps.
        /// </summary>
        public static List<FormattedString> GetFeatureDescription(Feature feature)
        {
            var result = new List<FormattedString>();
            if (FeatureResourceInfos.TryGetValue(feature, out var featureResourceInfo))
            {
                result.AddRange(featureResourceInfo.Descriptions.Select(description => (FormattedString)description));
            }

            return result;
        }

        public static FormattedString[] GetTrialDescription()
        {
            // Builds three paragraphs: body 1, then body 2 followed by an underlined body 3 in one
            // FormattedString, then body 4.
            return new[]
            {
                (FormattedString)Resx.XAMLResources.FeatureUnavailable_Trial_Body_1,
                new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = Resx.XAMLResources.FeatureUnavailable_Trial_Body_2 },
                        new Span { Text = Resx.XAMLResources.FeatureUnavailable_Trial_Body_3, TextDecorations = TextDecorations.Underline }
                    }
                },
                (FormattedString) Resx.XAMLResources.FeatureUnavailable_Trial_Body_4
            };
        }

        /// <summary>
        /// Store feature resources
        /// </summary>
        protected static readonly IDictionary<Feature, FeatureResourceInfo> FeatureResourceInfos = new Dictionary<Feature, FeatureResourceInfo>
        {
            {Feature.None, new FeatureResourceInfo()},
            {
                Feature.Productivity,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_Productivity"
                )
            },
            {
                Feature.Contexts,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_Contexts"
                )
            },
            {
                Feature.Steps,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_Steps"
                )
            },
            {
                Feature.Tasks,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_Tasks",
                    descriptionResourceKeys: new[]
                    {
                        "Feature_Tasks_Description_1",
                        "Feature_Tasks_Description_2",
                        "Feature_Tasks_Description_3"
                    }
                )
            },
            {
                Feature.PlusFive,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_PlusFive"
                )
            },
            {
                Feature.Synchronization,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_Synchronization",
                    descriptionResourceKeys: new[]
                    {
                        "Feature_Synchronization_Description_1",
                        "Feature_Synchronization_Description_2",
                        "Feature_Synchronization_Description_3"
                    }
                )
            },
            {
                Feature.AutoPickUp,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_AutoPickUp"
                )
            },
            {
                Feature.ManualAddChunk,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_ManualAddChunk",
                    descriptionResourceKeys: new[]
                    {
                        "Feature_ManualAddChunk_Description_1",
                        "Feature_ManualAddChunk_Description_2"
                    }
                )
            },
            {
                Feature.UnlimitReports,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_UnlimitReports"
                )
            },
            {
                Feature.PomodoroTimer,
                new FeatureResourceInfo(
                    nameResourceKey: "Features_PomodoroTimer",
                    descriptionResourceKeys: new[]
                    {
                        "Feature_PomodoroTimer_Description_1",
                        "Feature_PomodoroTimer_Description_2"
                    }
                )
            },
        };

        /// <summary>
        /// Keeps the tracer and subscribes to LevelChanged on the current App's settings, so
        /// activation reruns when the level reaches order 6.
        /// </summary>
        public void Initialize(ILogTracer tracer)
        {
            this.tracer = tracer;
            AppData.Settings.LevelChanged += Settings_LevelChanged;
        }
        /// <summary>
        /// Trial counts as active when purchases aren't implemented on the device, when there is no
        /// current level, or when the level order is below 6. For example, order 5 gives true and
        /// order 6 gives false.
        /// </summary>
        private bool GetTrialActivated()
        {
            if (!DeviceParameters.IsPurchaseImplemented)
            {
                return true;
            }
            var level = AppData.CurrentLevel;
            return level == null || level.Order < 6;
        }
        
        /// <summary>
        /// Adds the feature once, and if it was trial-only, takes it off the trial list so it
        /// counts as a full feature.
        /// </summary>
        protected void ActivateFeature(Feature feature, string source)
        {
            tracer.CollectLog(()=> $"ActivateFeature {feature} [{source}]");
            this.activeFeatures.AddIfNotContains(feature);
            if (activeTrialFeatures.Contains(feature))
            {
                activeTrialFeatures.Remove(feature);
            }
        }

        /// <summary>
        /// Does nothing unless App.IsUITestRun is set.
        /// </summary>
        public void ActivateFeatureForUITests(Feature feature)
        {
            if (App.IsUITestRun)
            {
                ActivateFeature(feature, "UITest");
            }
        }

        /// <summary>
        /// Puts the feature in both lists. A later ActivateFeature call for the same feature
        /// removes the trial mark.
        /// </summary>
        protected void ActivateTrialFeature(Feature feature)
        {
            this.activeFeatures.AddIfNotContains(feature);
            this.activeTrialFeatures.AddIfNotContains(feature);
        }
        /// <summary>
        /// Only the step into order 6 triggers a rebuild, which is where GetTrialActivated turns
        /// false and the trial features drop out. Because this is an async void handler, exceptions
        /// are caught and logged here instead of being left to escape.
        /// </summary>
        private async void Settings_LevelChanged(object sender, LevelChangedEventArgs e)
        {
            try
            {
                if (e.PreviousLevel.Order != 6 && e.NewLevel.Order == 6)
                {
                    await ActivateFeatures();
                }
            }
            catch (Exception ex)
            {
                (Application.Current as App)?.LogError(ex, "LevelChanged ActivateFeatures");
            }
        }

        /// <summary>
        /// Virtual, so subclasses can change the set of features that every user gets for free.
        /// </summary>
        protected virtual void ActivateDefaultFreeFeatures()
        {
            ActivateFeature(Feature.Steps, "DefaultFree");
            ActivateFeature(Feature.Contexts, "DefaultFree");
            ActivateFeature(Feature.PlusFive, "DefaultFree");
        }

        /// <summary>
        /// Adds Synchronization, Tasks, AutoPickUp, UnlimitReports and ManualAddChunk as trial
        /// features, but only while GetTrialActivated returns true.
        /// </summary>
        private void ActivateLevelTrialFeatures()
        {
            if (!IsTrialActivated)
            {
                return;
            }

            ActivateTrialFeature(Feature.Synchronization);
            ActivateTrialFeature(Feature.Tasks);
            ActivateTrialFeature(Feature.AutoPickUp);
            ActivateTrialFeature(Feature.UnlimitReports);
            ActivateTrialFeature(Feature.ManualAddChunk);
        }

        private async Task ActivatePomodoroForOldUsers()
        {
            // The cutoff is a fixed release date plus seven days. A user whose first chunk began
            // on or before the cutoff gets PomodoroTimer as a full feature. A user with no chunks,
            // or whose first chunk is later, doesn't.
            var dateRelease = new DateTime(2020, 6, 29).AddDays(7);
            var chunk = await AppData.GetFirstChunk();
            if (chunk == null)
            {
                return;
            }

            if (chunk.BeginTime > dateRelease)
            {
                return;
            }

            ActivateFeature(Feature.PomodoroTimer, "PomodoroForOldUsers");
        }


    }
}
