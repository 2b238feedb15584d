/*
 * Records one timed interval against a context, with optional to-do item and step ids and a length
 * in seconds. There are two factory methods: one builds a chunk from the live ContextModel, the
 * other from saved ChunkData. Both get the length through GetChunkLengthSeconds, and each chunk
 * gets a new Guid id formatted as 32 hex digits with no dashes. Dordalia is computed from the type
 * and length and is left out of JSON.
 */
using FocusBox.ViewModel;
using Newtonsoft.Json;
using System;

namespace FocusBox.Data
{
    public class Chunk
    {
        public string Id { get; set; }
        public string ContextId { get; set; }
        public string TodoItemId { get; set; }
        public string StepId { get; set; }
        public ChunkType ChunkType { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime BeginTimeUTC { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime EndTimeUTC { get; set; }
        public int LengthSeconds { get; set; }
        /// <summary>
        /// Idle chunks give a fixed 10. Focused and Distracted divide the length and truncate: 1500
        /// focused seconds gives 125, and 1500 distracted seconds gives 41. Any other type gives 0.
        /// </summary>
        [JsonIgnore]
        public int Dordalia
        {
            get
            {
                var result = 0d;
                switch (this.ChunkType)
                {
                    case ChunkType.Idle:
                        result = 10;
                        break;
                    case ChunkType.Focused:
                        result = LengthSeconds / 12d;
                        break;
                    case ChunkType.Distracted:
                        result = LengthSeconds / 36d;
                        break;
                    default:
                        return 0;
                }

                return (int)result;
            }
        }

        public bool? deleted { get; set; }

        public static Chunk Create(ChunkType chunkType, ContextModel context,
            DateTime startTime, DateTime endTime, int idleChunkSeconds,
            int focusedChunkMinutes, int plusFiveCount = 0, int plusFiveLengthMinutes = 0)
        {
            var lengthSeconds = GetChunkLengthSeconds(chunkType, plusFiveLengthMinutes, plusFiveCount, idleChunkSeconds, focusedChunkMinutes);

            // BeginTime and EndTime take the given clock values relabelled as UTC without
            // conversion, while the ...UTC properties keep the values with whatever kind the
            // caller passed.
            return new Chunk
            {
                Id = Guid.NewGuid().ToString("N"),
                ChunkType = chunkType,
                ContextId = context.Id,
                TodoItemId = context.CurrentTodoItem?.Id,
                StepId = context.CurrentStep?.Id,
                BeginTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc),
                BeginTimeUTC = startTime,
                EndTime = DateTime.SpecifyKind(endTime, DateTimeKind.Utc),
                EndTimeUTC = endTime,
                LengthSeconds = lengthSeconds,
            };
        }

        /// <summary>
        /// Idle length is the configured idle seconds. Focused and Distracted use the focus minutes
        /// plus every +5 extension, e.g. 25 minutes with 2 extensions of 5 gives 60 × 35 = 2100
        /// seconds. Other types give 0.
        /// </summary>
        private static int GetChunkLengthSeconds(ChunkType chunkType, int plusFiveLengthMinutes,
            int plusFiveCount, int idleChunkSeconds, int focusedChunkMinutes)
        {
            switch (chunkType)
            {
                case ChunkType.Idle:
                    return idleChunkSeconds;
                case ChunkType.Focused:
                case ChunkType.Distracted:
                    return 60 * (focusedChunkMinutes + (plusFiveLengthMinutes * plusFiveCount));
            }

            return 0;
        }

        public static Chunk Create(ChunkType chunkType, ChunkData chunkData, int idleChunkSeconds, int focusedChunkMinutes)
        {
            var lengthSeconds = GetChunkLengthSeconds(chunkType, chunkData.PlusFiveLengthMinutes,
                chunkData.PlusFiveCount, idleChunkSeconds, focusedChunkMinutes);

            // When the saved timer was still in the focused state, the remaining time is
            // subtracted so only elapsed seconds count, e.g. 2100 − 300 left = 1800.
            if(chunkData.TimerState == TimerState.Focused)
            {
                lengthSeconds-=(int)chunkData.TimerLeftTime.TotalSeconds;
            }

            return new Chunk
            {
                Id = Guid.NewGuid().ToString("N"),
                ChunkType = chunkType,
                ContextId = chunkData.ContextId,
                TodoItemId = chunkData.TodoItemId,
                BeginTime = DateTime.SpecifyKind(chunkData.StartTime, DateTimeKind.Utc),
                BeginTimeUTC = chunkData.StartTime,
                EndTime = DateTime.SpecifyKind(chunkData.EndTime, DateTimeKind.Utc),
                EndTimeUTC = chunkData.EndTime,
                LengthSeconds = lengthSeconds,
                StepId = chunkData.StepId,
            };
        }
    }
}
