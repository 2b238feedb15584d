/*
 * Generates test chunks in bulk from counts of focused, distracted and idle chunks, writing them
 * in random order to local storage through AppData and then refreshing progress. Chunks follow
 * each other with short random gaps. Once a day's chunk minutes pass five hours, the next chunk
 * moves to the following morning. The counts are used up as chunks are written, so an instance
 * produces its chunks only once.
 */
using System;
using FocusBox.ViewModel;
using Xamarin.Forms;
using System.Linq;
using FocusBox.Data;
using System.Threading.Tasks;

namespace FocusBox.TestsHelpers
{
    public class BoxHelper
    {
        /// <summary>
        /// Exclusive upper bound for random.Next, so gaps between chunks on the same day are 0 to 9
        /// minutes.
        /// </summary>
        const int minutesBetweenChunksMax = 10;
        const int chunkMinutesPerDay = 5 * 60;
        /// <summary>
        /// The first chunk of each day starts at random.Next(360, 600) minutes after midnight, that
        /// is 06:00 up to 09:59.
        /// </summary>
        const int startDayMinuteMin = 6 * 60;
        const int startDayMinuteMax = 10 * 60;

        AppData AppData => (Application.Current as App)?.AppData;

        int Focused { get; set; }
        int Distracted { get; set; }
        int Idle { get; set; }
        DateTime? StartDate { get; set; }
        ContextModel Context { get; set; }

        public BoxHelper(
            int focusedCount, 
            int distractedCount, 
            int idleCount, 
            DateTime? firstChunkDate,
            ContextModel context)
        {
            Focused = focusedCount;
            Distracted = distractedCount;
            Idle = idleCount;
            StartDate = firstChunkDate;
            Context = context;
        }

        public async Task AddNewBoxes(int idleChunkSeconds, int focusedChunkMinutes)
        {
            AppData.RegisterSessionEvent($"AddNewBoxes input. Focused: {Focused}, Distracted: {Distracted}, Idle: {Idle}");
            var appData = (Application.Current as App).AppData;
            var settings = appData.Settings;
            if(Context == null)
            {
                // Falls back first to the context with the default name, then to the first
                // context; with no contexts at all Context stays null.
                Context = appData.Dashboard.FocusContexts
                    .FirstOrDefault(x => x.Name.Equals(AppData.DefaultContextName, StringComparison.InvariantCultureIgnoreCase));
            }

            if (Context == null)
            {
                Context = appData.Dashboard.FocusContexts.FirstOrDefault();
            }

            // Integer estimate of the days covered, e.g. 24 focused chunks at 25 minutes gives 600
            // / 300 = 2, so without StartDate the first chunk lands yesterday morning.
            var dayCount = (Focused *settings.FocusedChunkMinutes
                            + Distracted * settings.DistractedChunkMinutes
                            + Idle * settings.IdleChunkMinutes) 
                           / chunkMinutesPerDay;
            
            var random = new Random();
            var beginTime = StartDate ?? AppData.Now.AddDays(1 - dayCount).Date.AddMinutes(random.Next(startDayMinuteMin, startDayMinuteMax));

            var totalChunks = Focused + Distracted + Idle;
            int dayChunkMinutes = 0;
            AppData.RegisterSessionEvent($"AddNewBoxes total chunks added: {totalChunks}");
            for (var i = 0; i < totalChunks; ++i)
            {
                // Picks a type in proportion to its remaining count: with 2 focused, 1 distracted
                // and 1 idle, random1 of 0–1 is focused, 2 is distracted and 3 is idle. The chosen
                // counter is then decremented.
                var count = Focused + Distracted + Idle;
                var random1 = random.Next(count);
                var type = ChunkType.Focused;
                while (Focused + Distracted + Idle > 0)
                {
                    if (random1 < Focused)
                    {
                        if (Focused <= 0)
                        {
                            continue;
                        }

                        type = ChunkType.Focused;
                        --Focused;
                        break;
                    }

                    if (random1 < Focused + Distracted)
                    {
                        if (Distracted <= 0)
                        {
                            continue;
                        }

                        type = ChunkType.Distracted;
                        --Distracted;
                        break;
                    }

                    if (Idle > 0)
                    {
                        type = ChunkType.Idle;
                        --Idle;
                        break;
                    }
                }

                var chunkLength = settings.StandardChunkLength;
                var endTime = beginTime + chunkLength;
                var chunk = Data.Chunk.Create(type, Context, beginTime, endTime, idleChunkSeconds, focusedChunkMinutes);
                await appData.SaveLocal(chunk);
                // Every chunk uses the standard length whatever its type, and that length is added
                // to the day's total.
                dayChunkMinutes += (int)chunkLength.TotalMinutes;
                // The move to the next day happens after the chunk that pushes the day past 300
                // minutes, so a day can run slightly over that total.
                if (dayChunkMinutes > chunkMinutesPerDay)
                {
                    beginTime = beginTime.AddDays(1).Date.AddMinutes(random.Next(startDayMinuteMin, startDayMinuteMax));
                    dayChunkMinutes = 0;
                }
                else
                {
                    beginTime = endTime.AddMinutes(random.Next(minutesBetweenChunksMax));
                }
            }

            await AppData.UpdateProgress();
        }
    }
}
