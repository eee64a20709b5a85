using System;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Project members the load, the search and the production server use.
    /// </summary>
    public sealed partial class Project
    {
        /// <summary>
        /// Gets the host part of the namespace URLs of the project's types (model attribute
        /// "namespaceUrl"; the default namespace, lower case, when absent).
        /// </summary>
        public string NamespaceUrl
        {
            get
            {
                string url = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "namespaceUrl", (string)null), true);
                if (url == null && DefaultNamespace != null)
                    url = DefaultNamespace.ToLowerInvariant();
                return url;
            }
        }

        /// <summary>
        /// Searches the project's search index: nodes whose indexed text holds the words of
        /// <paramref name="text"/> (all of them with <see cref="ProjectSearchOptions.CombineWithAnds"/>),
        /// at most <paramref name="maxCount"/> nodes.
        /// </summary>
        public IEnumerable<Node> Search(string text, ProjectSearchOptions options, int minTokenSize, int maxCount)
        {
            List<Node> nodes = new List<Node>();
            if (modelState == null || string.IsNullOrEmpty(text))
                return nodes;

            foreach (string id in modelState.Find(text, (options & ProjectSearchOptions.CombineWithAnds) == ProjectSearchOptions.CombineWithAnds, minTokenSize))
            {
                Guid guid;
                Node node;
                if (Guid.TryParse(id, out guid) && PermanentNodes.TryGetValue(guid, out node) && !nodes.Contains(node))
                {
                    nodes.Add(node);
                    if (nodes.Count >= maxCount)
                        break;
                }
            }
            return nodes;
        }

        /// <summary>
        /// Gets the path of the build program for a platform and framework version; null with the
        /// reason in <paramref name="error"/> when it can't be found.
        /// </summary>
        internal static string GetBuilderPath(OptionsBuildPlatform buildPlatform, Version clrVersion, out string error)
        {
            error = null;
            try
            {
                string executable;
                return GetCodeFluentBuildFile(buildPlatform, clrVersion, out executable);
            }
            catch (CodeFluentException ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Reports an entity whose set would have the full name of another type of the project.
        /// </summary>
        internal void CheckForDuplicatedSetsAndInterfaces(Entity entity)
        {
            if (entity == null || entity.IsLightWeight || entity.Set == null)
                return;

            foreach (BaseType type in Types)
            {
                if (type != entity.Set && type != entity && string.Compare(type.ClrFullTypeName, entity.Set.ClrFullTypeName, StringComparison.Ordinal) == 0)
                {
                    Throw(this, new CodeFluentException(entity, MessageFormatter.Format(Strings.GetString("SetNameConflictsWithType"), entity.ClrFullTypeName, entity.Set.ClrFullTypeName)));
                    return;
                }
            }
        }
    }
}
