using System;
using System.Xml;

namespace GalreTo.Model
{
    /// <summary>
    /// Base class for all nodes composing a model: the state behind the element, parent, project,
    /// identity and cache properties.
    /// </summary>
    public abstract partial class Node
    {
        internal Project _project;
        private string _modelUniqueIdText;
        private string _modelUniqueShortId;
        private bool _isDirty;
        private string _originName;
        private string _relativeOriginName;
        private bool _computingPermanentModelId;
    }
}
