using System;

namespace FocusBox.Data
{
    public class Context
    {

        public string Id { get; set; }

        public string Name { get; set; }

        public int IncompleteIdleTimeSeconds { get; set; }

        public DateTime? LastActivityTime { get; set; }

        public DateTime? LastActivityTimeUTC { get; set; }

        public string TodoBindings { get; set; }

        public DateTime? CreatedAt { get; set; }
        public bool? deleted { get; set; }
    }
}
