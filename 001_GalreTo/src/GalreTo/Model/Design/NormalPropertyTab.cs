using GalreTo.Runtime.Utilities;


using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Designer property tab class.
    /// </summary>
    public class NormalPropertyTab : LevelPropertyTab
    {
        #region Constructor

        /// <summary>
        /// Create a new designer property tab.
        /// </summary>
        public NormalPropertyTab() : base(GalreTo.Model.Common.Design.ModelLevel.Normal)
        { }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Gets the name of the tab.
        /// </summary>
        /// <value>The name of the tab.</value>
        public override string TabName
        {
            // The tab name comes from a shared constant, while the base constructor fixes the
            // level to Normal.
            get { return DesignConstants.NormalPropertyTab; }
        }

        #endregion
    }
}
