/*
 * Record of a numeric target for one context over a period type from a date.
 */
using System;

namespace FocusBox.Data
{
	public class Goal
	{
		public string Id { get; set; }
		public DateTime Date { get; set; }
		public PeriodType PeriodType { get; set; }
		public Guid ContextId { get; set; }
		public int Target { get; set; }
	}
}
