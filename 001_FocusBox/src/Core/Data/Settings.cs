/*
 * Holds user preferences. Each instance field starts from the matching constant in the nested
 * Default class, so a new instance, as returned by GetDefault, is the default configuration.
 * Static lists give the choices offered for several settings, static TimeSpans give fixed reset
 * intervals, and SupportedLanguages gives the selectable cultures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FocusBox.Data
{
	public class Settings
	{
		public class Default
		{
			public const int BreakChunkMinutes = 5;
			public const int LongBreakChunkMinutes = 20;
			public const int ShortBreaksCount = 3;
			public const int FocusedChunkMinutes = 20;
			public const int IdleChunkMinutes = 20;
			public const int PackingChunkMinutes = 1;
			public const int TargetDailyFocusedHours = 6;

			public const int DistractedChunkPercent = 50;

			public const bool NotifyBreakFinished = true;
			public const bool NotifyBrokenBox = true;

			public const ReminderType IdleReminder = ReminderType.Every_10_Minutes;

			public const bool SoundOnInterruptFocus = true;
			public const bool SoundOnPackedBox = true;
			public const bool SoundOnStartFocus = true;

			public const ReminderType FocusReminder = ReminderType.Every_10_Minutes;

			public const bool SoundsOnNotifyBox = true;
			public const bool IsSyncDeviceStateEnabled = true;
			public const bool IsFlowWithoutBreaks = true;
			public const int FirstDayOfWeek = 1;
		}
		
		public DateTime? UpdateTime { get; set; }

		/// <summary>
		/// Lower limit that drops from 5 to 1 when DeviceParameters reports debug mode.
		/// </summary>
		public static double MinBreakChunkLength => DeviceParameters.IsDebugMode ? 1 : 5;

		/// <summary>
		/// Public fields rather than properties; their initializers copy Default, so changing a
		/// default constant changes the starting value of every new instance.
		/// </summary>
		public int FocusedChunkMinutes = Default.FocusedChunkMinutes;
		public int DistractedChunkPercent = Default.DistractedChunkPercent;

		public int PackingChunkMinutes = Default.PackingChunkMinutes;
		public int BreakChunkMinutes = Default.BreakChunkMinutes;
		public int LongBreakChunkMinutes = Default.LongBreakChunkMinutes;
		public int ShortBreaksCount = Default.ShortBreaksCount;
		public int TargetDailyFocusedHours = Default.TargetDailyFocusedHours;

		public bool NotifyBreakFinished = Default.NotifyBreakFinished;
		public bool NotifyBrokenBox = Default.NotifyBrokenBox;
		public ReminderType IdleReminder = Default.IdleReminder;

		public bool SoundOnInterruptFocus = Default.SoundOnInterruptFocus;
		public bool SoundOnPackedBox = Default.SoundOnPackedBox;
		public bool SoundOnStartFocus = Default.SoundOnStartFocus;

		public string Id { get; set; }
		public ReminderType FocusReminder = Default.FocusReminder;

		public bool IsFlowWithoutBreaks = Default.IsFlowWithoutBreaks;

		public int? Level { get; set; }

		public bool SoundsOnNotifyBox = Default.SoundsOnNotifyBox;
		public bool IsSyncDeviceStateEnabled = Default.IsSyncDeviceStateEnabled;

		/// <summary>
		/// Allowed values offered for the matching settings. The defaults in Default for focused,
		/// break, long break, packing and distracted percent (20, 5, 20, 1, 50) each appear in
		/// their list.
		/// </summary>
		public static List<int> FocusedChunkLengths = new List<int>() {15, 20, 25, 30, 35, 40, 45, 50};
		public static List<int> BreakChunkLengths = new List<int>() {3, 5, 7, 10, 12, 15};
		public static List<int> LongBreakChunkLengths = new List<int>() {5, 10, 15, 20, 25, 30, 40};
		public static List<int> BreakSchedules = new List<int>() {0, 1, 2, 3, 4, 5};
		public static List<int> PackingChunkLengths = new List<int> {1, 2, 3};
		public static List<int> DistractedChunkPercents = new List<int>() {25, 50, 75};

		public static readonly TimeSpan BreaksStreakResetTime = TimeSpan.FromHours(2);
		public static readonly TimeSpan IncompleteIdleResetTime = TimeSpan.FromHours(4);

		public static readonly TimeSpan ActiveChunkResetTime = TimeSpan.FromHours(2);

		/// <summary>
		/// Returns a fresh instance, so callers can modify it without affecting others.
		/// </summary>
		public static Settings GetDefault()
		{
			return new Settings();
		}

		/// <summary>
		/// Sorted by NativeName after construction, so list order follows each language's native
		/// name, not the order written here.
		/// </summary>
		public static readonly List<CultureInfo> SupportedLanguages = new List<CultureInfo>
		{
			new CultureInfo("zh-Hans"),
			new CultureInfo("en"),
			new CultureInfo("ru"),
			new CultureInfo("pt"),
			new CultureInfo("de"),
			new CultureInfo("es"),
			new CultureInfo("fr"),
			new CultureInfo("tr"),
		}.OrderBy(c => c.NativeName).ToList();
		
		/// <summary>
		/// Native name of the first language after sorting; the static list is built before any
		/// instance initializer reads it.
		/// </summary>
		private readonly string getNativeName = SupportedLanguages[0].NativeName;
	}
}
