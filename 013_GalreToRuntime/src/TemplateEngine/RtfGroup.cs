using System;
namespace GalreTo.Runtime.TemplateEngine
{
    public class RtfGroup : RtfObject
    {
        /// <summary>
        /// The opening and closing of one group carry n and -n; for the outermost group these are 1
        /// and -1.
        /// </summary>
        public RtfGroup(Int32 level) : base(level.ToString())
        {
            this.Level = level;
        }
        /// <remarks>level is &lt; 0 when level is closing.</remarks>
        public virtual Int32 Level { get; protected set; }
    }
}
