/*
 * Totals dordalia items over one time window: total dordalia, counts of focused, distracted and
 * idle boxes, and optionally the items themselves. Append adds or subtracts one item when its time
 * falls in the window, while a Total period takes every item. Derived values compare counts or
 * focused time with the daily target from the app settings, scaled to the window length.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FocusBox.Data;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    public class ProgressModel : INotifyPropertyChanged
    {
        private int dordalia;
        private int focusCount;
        private int distractedCount;
        private int idleCount;
        private List<DordaliaItem> dordaliaItems;

        public event PropertyChangedEventHandler PropertyChanged;

        public ProgressModel(DateTime dateFrom, PeriodType periodType, string title = null)
        {
            PeriodType = periodType;
            Title = title;
            DateFrom = dateFrom;
            // DateTo follows from the period type. For example, a Week starting Monday 00:00 ends
            // the next Monday 00:00, and Total ends at DateTime.MaxValue.
            DateTo = GetDateTo(dateFrom, periodType);
        }

        public PeriodType PeriodType { get; }

        public string Title { get; }

        public string ColumnAutomationID => "Column_" + Title;

        public DateTime DateFrom { get; private set; }

        public DateTime DateTo { get; private set; }

        public List<DordaliaItem> DordaliaItems
        {
            get => dordaliaItems;
            set
            {
                dordaliaItems = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ProductivityAbsolute));
            }
        }

        public int Dordalia
        {
            get => dordalia;
            set
            {
                dordalia = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DordaliaRelative));
            }
        }

        public int FocusCount
        {
            get => focusCount;
            set
            {
                focusCount = value;
                OnCountChanged();
            }
        }

        public int DistractedCount
        {
            get => distractedCount;
            set
            {
                distractedCount = value;
                OnCountChanged();
            }
        }

        public int IdleCount
        {
            get => idleCount;
            set
            {
                idleCount = value;
                OnCountChanged();
            }
        }

        /// <summary>
        /// Share of focused boxes among all boxes of the period (0..1)
        /// </summary>
        public double Productivity
        {
            get
            {
                var count = FocusCount + DistractedCount + IdleCount;
                // For example, 6 focused, 2 distracted and 2 idle give 0.6. With no boxes the
                // result is 0 rather than a division by zero.
                return count == 0 ? 0 : (double)FocusCount / count;
            }
        }

        /// <summary>
        /// Focused time of the period compared with the daily target (1 = target reached)
        /// </summary>
        public double ProductivityAbsolute
        {
            get
            {
                if (DordaliaItems == null)
                {
                    return 0;
                }
                // Focused work minutes are summed as seconds. For example, 150 focused minutes
                // against a 5-hour target on a one-day window give 9000 / 18000 = 0.5.
                var focusedSeconds = DordaliaItems.Where(x => x.ChunkType == ChunkType.Focused).Sum(x => x.WorkMinutes * 60d);
                return focusedSeconds / TargetSeconds;
            }
        }

        /// <summary>
        /// Dordalia of the period compared with the dordalia of the daily target
        /// </summary>
        public double DordaliaRelative => Dordalia * 12d / TargetSeconds;

        private double TargetSeconds
        {
            get
            {
                // Falls back to the default setting when the app or its settings are missing, and
                // a target below one hour is raised to one. A Total period counts as one day;
                // other periods use their window length in days, such as 7 for a week or 0.125 for
                // three hours.
                var targetHours = (Application.Current as App)?.AppData?.Settings?.TargetDailyFocusedHours ?? Data.Settings.Default.TargetDailyFocusedHours;
                var days = PeriodType == PeriodType.Total ? 1 : (DateTo - DateFrom).TotalDays;
                return Math.Max(1, targetHours) * 3600 * days;
            }
        }

        internal void SetDates(DateTime dateFrom, DateTime dateTo)
        {
            DateFrom = dateFrom;
            DateTo = dateTo;
            OnPropertyChanged(nameof(DateFrom));
            OnPropertyChanged(nameof(DateTo));
        }

        internal void Append(DordaliaItem item, bool isSum)
        {
            // Items outside the window are ignored, with the end excluded; a Total period skips
            // this check.
            if (PeriodType != PeriodType.Total && (item.Time < DateFrom || item.Time >= DateTo))
            {
                return;
            }

            // When isSum is false the addition is reversed: dordalia and the matching count go
            // down by the same amounts. Chunk types other than the three leave the counts alone.
            var sign = isSum ? 1 : -1;
            Dordalia += sign * item.Dordalia;
            switch (item.ChunkType)
            {
                case ChunkType.Focused:
                    FocusCount += sign;
                    break;
                case ChunkType.Distracted:
                    DistractedCount += sign;
                    break;
                case ChunkType.Idle:
                    IdleCount += sign;
                    break;
            }

            // Without a loaded item list, only the totals change.
            if (DordaliaItems == null)
            {
                return;
            }
            if (isSum)
            {
                // The list is kept newest first: the item goes before the first older item, or at
                // the end when there is none. For example, with times 12:00 and 10:00, a new 11:00
                // goes in at index 1.
                var index = DordaliaItems.FindIndex(x => x.Time < item.Time);
                DordaliaItems.Insert(index < 0 ? DordaliaItems.Count : index, item);
            }
            else
            {
                // Removal drops the same instance and every item sharing its non-null chunk id or
                // step id, so several entries may go while the totals changed once.
                DordaliaItems.RemoveAll(x => x == item
                    || (item.ChunkId != null && item.ChunkId == x.ChunkId)
                    || (item.StepId != null && item.StepId == x.StepId));
            }
            // The list was changed in place, bypassing the setter, so its notification is raised
            // here.
            OnPropertyChanged(nameof(DordaliaItems));
            OnPropertyChanged(nameof(ProductivityAbsolute));
        }

        private static DateTime GetDateTo(DateTime dateFrom, PeriodType periodType)
        {
            switch (periodType)
            {
                case PeriodType.ThreeHours:
                    return dateFrom.AddHours(3);
                case PeriodType.Day:
                    return dateFrom.AddDays(1);
                case PeriodType.Week:
                    return dateFrom.AddDays(7);
                case PeriodType.Month:
                    return dateFrom.AddMonths(1);
                case PeriodType.Year:
                    return dateFrom.AddYears(1);
                default:
                    return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Passes on the caller's property name, then Productivity, which depends on all three
        /// counts.
        /// </summary>
        private void OnCountChanged([CallerMemberName] string name = null)
        {
            OnPropertyChanged(name);
            OnPropertyChanged(nameof(Productivity));
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
