/*
 * Fills a ProgressModel from a list of items. It keeps only the items for the given context, if
 * one is given, and, unless the period is Total, only the items whose Time lies in the half-open
 * range [DateFrom, DateTo). It then stores the kept items, sums their Dordalia values and counts
 * the Focused, Distracted and Idle chunk types.
 */
using FocusBox.Data;
using FocusBox.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FocusBox.Extensions
{
    /// <summary>
    /// Методы обновления модели прогресса
    /// </summary>
    public static class ProgressModelUpdater
    {
        /// <summary>
        /// Загрузить данные производительности
        /// </summary>
        public static void LoadProgressFromDordalia(
            this ProgressModel progressModel,
            IReadOnlyList<DordaliaItem> dordaliaItems,
            string contextId = null)
        {
            IEnumerable<DordaliaItem> filteredDordaliaItems = dordaliaItems;

            if (contextId != null)
            {
                filteredDordaliaItems = filteredDordaliaItems.Where(r => r.ContextId == contextId);
            }

            DateTime? dateFrom = progressModel.PeriodType == PeriodType.Total ? (DateTime?) null : progressModel.DateFrom;
            DateTime? dateTo = progressModel.PeriodType == PeriodType.Total ? (DateTime?) null : progressModel.DateTo;

            if (dateFrom != null && dateTo != null)
            {
                // The upper bound is exclusive, so an item timed exactly at DateTo belongs to the
                // next period.
                filteredDordaliaItems = filteredDordaliaItems.Where(
                    r => r.Time >= dateFrom && r.Time < dateTo);
            }

            progressModel.DordaliaItems = filteredDordaliaItems.ToList();

            // Every ChunkType value is added with a count of 0, so the lookups below never fail,
            // even for types that no item has.
            var countByType = new Dictionary<ChunkType, int>();
            foreach (ChunkType value in Enum.GetValues(typeof(ChunkType)))
            {
                countByType.Add(value, 0);
            }

            progressModel.Dordalia = 0;
            foreach (var item in filteredDordaliaItems)
            {
                // Items without a chunk type still add to the Dordalia total but aren't counted
                // under any type.
                if (item.ChunkType != null)
                {
                    countByType[item.ChunkType.Value]++;
                }

                progressModel.Dordalia += item.Dordalia;
            }
            progressModel.FocusCount = countByType[ChunkType.Focused];
            progressModel.DistractedCount = countByType[ChunkType.Distracted];
            progressModel.IdleCount = countByType[ChunkType.Idle];
        }
    }
}
