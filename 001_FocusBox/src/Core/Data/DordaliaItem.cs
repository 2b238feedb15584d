/*
 * Builds display records for timeline entries from either a chunk or a step, and later adjusts
 * chunk-based records in place. FromChunk fills the chunk-specific fields (ChunkId, ChunkType,
 * work length), while FromStep leaves them unset. So the two mutators, which require ChunkId, only
 * act on chunk-based items; for step-based items they log an error and return without changing
 * anything.
 */
using System;
using FocusBox.Converters;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FocusBox.Data
{
	public class DordaliaItem
	{
		public string ContextId { get; set; }
		public int Dordalia { get; set; }
		public string Name { get; set; }
		public string Icon { get; set; }
		public DateTime Time { get; set; }
		public Color Color { get; set; }
		public Step RelatedStep { get; set; }
		public TodoItem RelatedTask { get; set; }
		public string StepName { get; set; }
		public ChunkType? ChunkType { get; set; }
		/// <summary>
		/// Integer division truncates: 150 seconds gives 2 minutes. Only FromChunk sets
		/// WorkSeconds, so step-based items report 0.
		/// </summary>
		public int WorkMinutes => WorkSeconds / 60;
		private int WorkSeconds { get; set; }
		public string ChunkId { get; set; }
		public string StepId { get; set; }

		public static DordaliaItem FromChunk(Chunk chunk, Step step, TodoItem todoItem)
		{
			return new DordaliaItem
			{
				Icon = ChunkTypeToContainerImageConverter.GetImageSourceForChunkType(chunk.ChunkType),
				Name = ContextIdToContextNameConverter.GetContextNameById(chunk.ContextId),
				Dordalia = chunk.Dordalia,
				Time = chunk.BeginTime.ToUniversalTime(),
				Color = ChunkTypeToColorConverter.GetColor(chunk.ChunkType),
				ChunkType = chunk.ChunkType,
				WorkSeconds = chunk.LengthSeconds,
				ChunkId = chunk.Id,
				ContextId = chunk.ContextId,
				RelatedStep = step,
				RelatedTask = todoItem
			};
		}

		public static DordaliaItem FromStep(Step step)
		{
			return new DordaliaItem
			{
				Icon = "ic_step_24.png",
				Name = $"{ContextIdToContextNameConverter.GetContextNameById(step.ContextId)} • {step.Name}",
				Dordalia = step.Dordalia,
				Time = step.CompleteTimeUTC ?? step.CreateTimeUTC,
				Color = Colors.FocusColor,
				StepId = step.Id,
				ContextId = step.ContextId,
				StepName = step.Name
			};
		}

		public void SetDordaliaChunkToFocused()
		{
			if (ChunkId == null)
			{
				var ex = new Exception("ChunkId is null. Can't set dordalia to focused." +
				                       JsonConvert.SerializeObject(this));
				(Application.Current as App)?.LogError(ex, "", true);
				return;
			}

			Icon = ChunkTypeToContainerImageConverter.GetImageSourceForChunkType(Data.ChunkType.Focused);
			// Derives the value from a temporary Focused chunk of the same length, so the result
			// follows Chunk's own rule rather than being computed here.
			Dordalia = new Chunk {ChunkType = Data.ChunkType.Focused, LengthSeconds = WorkSeconds}.Dordalia;
			Color = ChunkTypeToColorConverter.GetColor(Data.ChunkType.Focused);
			ChunkType = Data.ChunkType.Focused;
		}

		public void UpdateContextProperties(string newContextId)
		{
			if (ChunkId == null)
			{
				var ex = new Exception("ChunkId is null. Can't update context for dordalia. " +
				                       JsonConvert.SerializeObject(this));
				(Application.Current as App)?.LogError(ex, "", true);
				return;
			}

			Name = ContextIdToContextNameConverter.GetContextNameById(newContextId);
			ContextId = newContextId;
		}
	}
}
