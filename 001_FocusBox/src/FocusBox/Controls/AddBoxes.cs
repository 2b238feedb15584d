using System;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Xamarin.Forms;

namespace FocusBox.Controls
{
    /// <summary>
    /// Form of DordaliaHistory to add a box by hand
    /// </summary>
    public class AddBoxes : StackLayout
    {
        private readonly DordaliaHistory owner;
        private readonly Picker contextPicker;
        private readonly Picker chunkTypePicker;
        private readonly TimePicker startTimePicker;

        public AppData AppData => (Application.Current as App)?.AppData;

        /// <summary>
        /// Builds the fields in this order: context, result type, start time, then Save. Both
        /// pickers preselect their first item.
        /// </summary>
        public AddBoxes(DordaliaHistory owner)
        {
            this.owner = owner;
            Padding = new Thickness(12);

            contextPicker = new Picker
            {
                AutomationId = "AddBoxesContextPicker",
                ItemsSource = AppData.Dashboard.FocusContexts,
                ItemDisplayBinding = new Binding(nameof(ContextModel.Name)),
                SelectedIndex = 0
            };
            chunkTypePicker = new Picker
            {
                AutomationId = "AddBoxesChunkTypePicker",
                ItemsSource = new[] { ChunkType.Focused, ChunkType.Distracted, ChunkType.Idle },
                ItemDisplayBinding = new Binding { Converter = new ChunkStateToTextConverter() },
                SelectedIndex = 0
            };
            // The default start is the beginning of the current hour, e.g. 10:00 when it is 10:37.
            startTimePicker = new TimePicker
            {
                AutomationId = "AddBoxesStartTimePicker",
                Time = new TimeSpan(AppData.Now.Hour, 0, 0)
            };
            var saveButton = new Label { Text = XAMLResources.Save, AutomationId = "AddBoxesSave" };
            saveButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Save) });

            AddField(XAMLResources.Chunk_ContextName, contextPicker, "SettingsPicker");
            AddField(XAMLResources.Chunk_ResultType, chunkTypePicker, "SettingsPicker");
            AddField(XAMLResources.Chunk_StartTime, startTimePicker, "SettingsTimePicker");
            saveButton.SetDynamicResource(StyleProperty, "SaveButton");
            Children.Add(saveButton);
        }

        private void AddField(string title, View input, string inputStyle)
        {
            var label = new Label { Text = title };
            label.SetDynamicResource(StyleProperty, "SettingsLabel");
            input.SetDynamicResource(StyleProperty, inputStyle);
            Children.Add(label);
            Children.Add(input);
        }

        /// <summary>
        /// Saving does nothing unless both a context and a result type are selected.
        /// </summary>
        private async void Save()
        {
            if (!(contextPicker.SelectedItem is ContextModel context) || chunkTypePicker.SelectedItem == null)
            {
                return;
            }

            var chunkType = (ChunkType)chunkTypePicker.SelectedItem;
            var settings = AppData.Settings;
            // Idle boxes last IdleChunkSeconds. Focused and distracted boxes last
            // FocusedChunkMinutes.
            var length = chunkType == ChunkType.Idle
                ? TimeSpan.FromSeconds(settings.IdleChunkSeconds)
                : TimeSpan.FromMinutes(settings.FocusedChunkMinutes);
            var startTime = AppData.Now.Date + startTimePicker.Time;
            // A box may not end in the future, so its start is pulled back until it ends now. For
            // example, at 10:20 with 25-minute boxes and a start of 10:00, the end would be 10:25,
            // so the start becomes 9:55.
            if (startTime + length > AppData.Now)
            {
                startTime = AppData.Now - length;
            }

            var chunk = Chunk.Create(chunkType, context, startTime, startTime + length, settings.IdleChunkSeconds, settings.FocusedChunkMinutes);
            AppData.Dashboard.AppendToProgressModels(chunk, context, true, null, null);
            await AppData.SaveLocal(chunk, context);
            // Inserted at index 0 so the new box shows first in the history.
            owner.DordaliaHistoryModel.DordaliaItems.Insert(0, DordaliaItem.FromChunk(chunk, null, null));
            App.TraceCustomEvent("BoxAddedManually");

            owner.ToggleHistory(this, EventArgs.Empty);
            owner.ToggleHistoryAfterAddBoxes();
            // The remote push runs last, after the local save and the history update.
            await AppData.PushRemoteMetaData();
        }
    }
}
