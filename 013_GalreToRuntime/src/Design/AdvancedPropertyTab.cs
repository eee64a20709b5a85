namespace GalreTo.Runtime.Design {
    /// <summary>
    /// Property tab for advanced design-level properties.
    /// </summary>
    public class AdvancedPropertyTab: LevelPropertyTab {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedPropertyTab"/> class.
        /// </summary>
        public AdvancedPropertyTab() : base(DesignLevel.Advanced) {
        }
    }
}
