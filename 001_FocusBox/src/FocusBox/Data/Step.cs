/*
 * A unit of work within a context: its Dordalia count, accumulated seconds, completion flag, begin
 * time and UTC creation time, plus nullable completion times kept both locally and in UTC.
 */
using System;

namespace FocusBox.Data
{
    public class Step
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ContextId { get; set; }
        public int Dordalia { get; set; }
        public int LengthSeconds { get; set; }
        public bool IsCompleted { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime CreateTimeUTC { get; set; }
        public DateTime? CompleteTime { get; set; }
        public DateTime? CompleteTimeUTC { get; set; }
        public bool? deleted { get; set; }
    }
}
