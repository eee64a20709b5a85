using System;
using System.Collections;
using System.IO;
using GalreTo.Model;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.UI;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.SmartClient.Resources;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.SmartClient
{
    /// <summary>
    /// Finds the template that renders a typed object in the smart client: the model's renderer
    /// for the object and renderer type names the template file, "&lt;renderer name&gt;.tpl", in the
    /// renderer mapping directory of the source directory. The template runs with the caller's
    /// context plus the renderer and the typed object.
    /// </summary>
    internal class RendererMapping
    {
        private static readonly Hashtable _contextTypes = CreateContextTypes();
        private readonly SmartClientProducer _producer;

        public RendererMapping(SmartClientProducer producer, IDictionary context, TypedObject typedObject, RendererType rendererType)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");
            if (typedObject == null)
                throw new ArgumentNullException("typedObject");

            _producer = producer;
            TypedObject = typedObject;
            RendererType = rendererType;
            Context = context != null ? new Hashtable(context) : new Hashtable();
            Renderer = Renderer.GetRenderer(typedObject, rendererType, Context);
            // Without a model renderer the object's UI type names the template, e.g. "Date".
            RendererName = Renderer != null ? Renderer.Name : typedObject.UIType.ToString();
            Context["Renderer"] = Renderer;
            Context["TypedObject"] = typedObject;
        }

        public TypedObject TypedObject { get; private set; }

        public RendererType RendererType { get; private set; }

        public Renderer Renderer { get; private set; }

        public string RendererName { get; private set; }

        public IDictionary Context { get; private set; }

        protected SmartClientProducer Producer
        {
            get
            {
                return _producer;
            }
        }

        /// <summary>
        /// Gets the directory the templates are read from: the producer's "rendererMappingDirectory"
        /// ("[Skip]RendererMapping", which the file copy skips) under the source directory.
        /// </summary>
        protected virtual string TemplateDirectory
        {
            get
            {
                return Path.Combine(_producer.SourceDirectory, XmlUtilities.GetAttribute(_producer.Element, "rendererMappingDirectory", "[Skip]RendererMapping"));
            }
        }

        public Template GetRendererTemplate()
        {
            string path = Path.Combine(TemplateDirectory, RendererName + ".tpl");
            if (!File.Exists(path))
                throw new CodeFluentSmartClientProducerException(SR.GetString(SR.rendererTemplateNotFound, path, TypedObject.Name));

            return BaseProducer.LoadTemplate(_producer, path, _contextTypes);
        }

        private static Hashtable CreateContextTypes()
        {
            // Names and types of the context values renderer templates may read.
            Hashtable types = new Hashtable();
            types.Add("TargetPath", typeof(string));
            types.Add("Renderer", typeof(Renderer));
            types.Add("TypedObject", typeof(TypedObject));
            return types;
        }
    }

    /// <summary>
    /// Finds the template of a user control that renders a typed object: it lies in the
    /// "UserControls" folder of the renderer mapping directory, and its file name holds the
    /// renderer name that the object name replaces in the produced control.
    /// </summary>
    internal sealed class RendererUserControlMapping : RendererMapping
    {
        public RendererUserControlMapping(SmartClientProducer producer, IDictionary context, TypedObject typedObject, RendererType rendererType, string objectName)
            : base(producer, context, typedObject, rendererType)
        {
            if (objectName == null)
                throw new ArgumentNullException("objectName");

            ObjectName = objectName;
            Context["ObjectName"] = objectName;
        }

        public string ObjectName { get; private set; }

        protected override string TemplateDirectory
        {
            get
            {
                return Path.Combine(base.TemplateDirectory, "UserControls");
            }
        }
    }
}
