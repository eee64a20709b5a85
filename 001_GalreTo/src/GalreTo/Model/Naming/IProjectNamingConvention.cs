namespace GalreTo.Model.Naming
{
    using GalreTo.Model.Common.Naming;

    /// <summary>
    /// Common settings for ALL naming convention.
    /// </summary>
    public interface IProjectNamingConvention : INamingConvention
    {
        /// <summary>
        /// Gets or sets a Project.
        /// </summary>
        /// <value>A <see cref="Project"/> instance.</value>
        Project Project { get; set; }
    }
}
