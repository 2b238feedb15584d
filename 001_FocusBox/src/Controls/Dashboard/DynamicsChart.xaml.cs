/*
 * Draws a column chart of progress over the dashboard's current period. The period is split into
 * buckets: three hours for a day, one day for a week, one week for a month. One ProgressModel is
 * built per bucket from the dashboard's Dordalia items, and each column is scaled against the
 * largest DordaliaRelative value. Column controls are cached by position and reused on later
 * UpdateCharts calls, and cached columns left over from an earlier call are hidden. A size-change
 * handler swaps the chart's style resources between big and base variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FocusBox.ViewModel;
using FocusBox.Data.ManualData;
using FocusBox.Variables;
using FocusBox.Client;
using FocusBox.Utils;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Extensions;

namespace FocusBox.Controls.Dashboard
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicsChart : Grid
    {
        public DynamicsChart(AppData appData)
        {
            this.AppData = appData;
            this.Dashboard = appData.Dashboard;

            InitializeComponent();
        }

        public DashboardModel Dashboard { get; }

        public AppData AppData { get; }

        /// <summary>
        /// Column controls keyed by bucket index, so repeated updates reuse existing children
        /// instead of adding new ones to the grid.
        /// </summary>
        Dictionary<int, SimpleCol> chartColumns = new Dictionary<int, SimpleCol>();

        public void UpdateCharts()
        {
            var datas = new Dictionary<string, ProgressModel>();

            Func<DateTime, string> getLabel;
            TimeSpan step;
            PeriodType pt;

            DateTime dateCurrent = Dashboard.Current.DateFrom.Date;

            // For a Day period from 00:00 to the next midnight, the loop below yields 24 / 3 = 8
            // buckets.
            if (Dashboard.Current.PeriodType == PeriodType.Day)
            {
                step = TimeSpan.FromHours(3);
                pt = PeriodType.ThreeHours;
                getLabel = beginTime =>
                {
                    return beginTime.GetHourIntervalString();
                };
            }
            else if (Dashboard.Current.PeriodType == PeriodType.Week)
            {
                step = TimeSpan.FromDays(1);
                pt = PeriodType.Day;
                getLabel = beginTime =>
                {
                    return beginTime.ToString("ddd");
                };
            }
            else if (Dashboard.Current.PeriodType == PeriodType.Month)
            {
                // For Month, the start is moved by GetFirstDayOfWeek so that each bucket begins at
                // a week boundary.
                dateCurrent = dateCurrent.GetFirstDayOfWeek();

                step = TimeSpan.FromDays(7);
                pt = PeriodType.Week;
                getLabel = beginTime =>
                {
                    return beginTime.GetWeekString();
                };
            }
            else
            {
                // Any other period type leaves the chart exactly as it was.
                return;
            }

            // For a Week period from Monday to the following Monday, this yields seven daily
            // buckets labelled by day name.
            while (dateCurrent < Dashboard.Current.DateTo.Date)
            {
                var label = getLabel(dateCurrent);

                var model = new ProgressModel(dateCurrent, pt, label);
                model.LoadProgressFromDordalia(Dashboard.Current.DordaliaItems);
                // Labels are the dictionary keys, so two buckets with the same label make Add
                // throw.
                datas.Add(label, model);

                dateCurrent += step;
            }

            // This check runs after the models are built, so with no items the grid is left
            // unchanged.
            if (Dashboard.Current.DordaliaItems == null)
            {
                return;
            }

            double max = GetMaxDordaliaRelative(datas);

            // Definitions are rebuilt on each call, so the index of the newly added definition
            // equals the bucket index.
            DynamicsGrid.ColumnDefinitions.Clear();

            foreach (var d in datas.Values.Select((value, i)=> new { i, value}))
            {
                DynamicsGrid.ColumnDefinitions.Add(new ColumnDefinition());

                if(chartColumns.ContainsKey(d.i))
                {
                    var col = chartColumns[d.i];
                    col.UpdateColumn(d.value, max);

                    col.IsVisible = true;
                    Grid.SetColumn(col, DynamicsGrid.ColumnDefinitions.Count - 1);
                }
                else
                {
                    var col = new SimpleCol(d.value, max);

                    DynamicsGrid.Children.Add(col);
                    Grid.SetColumn(col, DynamicsGrid.ColumnDefinitions.Count - 1);
                    chartColumns.Add(d.i, col);
                }
            }

            // Cached columns at indices from the new bucket count up to 7 are hidden and moved to
            // column 0.
            for (int i = DynamicsGrid.ColumnDefinitions.Count; i < 8; i++)
            {
                if (chartColumns.ContainsKey(i))
                {
                    chartColumns[i].IsVisible = false;
                    Grid.SetColumn(chartColumns[i], 0);
                }
            }

            // Lets the frame behind the bars stretch across every current column.
            Grid.SetColumnSpan(DynamicsFrame, DynamicsGrid.ColumnDefinitions.Count);
        }

        /// <summary>
        /// Returns 0 when the dictionary is empty or no value is positive.
        /// </summary>
        double GetMaxDordaliaRelative(Dictionary<string, ProgressModel> data)
        {
            double max = 0;

            foreach (var d in data.Values)
            {
                if (d.DordaliaRelative > max)
                {
                    max = d.DordaliaRelative;
                }
            }

            return max;
        }

        private void DynamicsChart_OnSizeChanged(object sender, EventArgs e)
        {
            // The big resource set applies only when the main page is both taller than 500 and
            // wider than 1024.
            if (Application.Current.MainPage.Height > 500 && Application.Current.MainPage.Width > 1024)
            {
                Resources["HistoryLabel"] = Resources["HistoryLabelBig"];
                Resources["ChartCol"] = Resources["ChartColBig"];
                Resources["ChartDash"] = Resources["ChartDashBig"];
            }
            else
            {
                Resources["HistoryLabel"] = Resources["HistoryLabelBase"];
                Resources["ChartCol"] = Resources["ChartColBase"];
                Resources["ChartDash"] = Resources["ChartDashBase"];
            }

            // The chart row height is reapplied on every size change, whichever resource set was
            // chosen.
            ChartBackRow.Height = PercentHeightConverter.DefaultChartHeight;
        }
    }
}
