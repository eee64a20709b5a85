/*
 * Wraps model messages in a DynamicObject whose named properties can be edited, either as one
 * message or as a group of per-culture messages. ApplyToProperties fills the properties, and
 * ValidateMember then checks required values. IsSameEditor compares two instances by the editor
 * name, class and culture read back from those properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

internal class MessageEditorObject : DynamicObject
{
    private GalreTo.Model.Project ownerProject;
    private GalreTo.Model.Message sourceMessage;
    private List<GalreTo.Model.Message> messages;
    private bool nameRequired;
    private bool copyName;

    /// <summary>
    /// Messages is created empty only when hasMessages is true; otherwise it stays null and
    /// HasMessages reports false.
    /// </summary>
    public MessageEditorObject(GalreTo.Model.Project project, bool hasMessages, GalreTo.Model.Message message, bool nameRequired, bool copyName)
    {
        this.Project = project;
        this.Message = message;
        this.NameRequired = nameRequired;
        this.CopyName = copyName;
        if (hasMessages)
        {
            this.Messages = new List<GalreTo.Model.Message>();
        }
    }

    public bool IsSameEditor(MessageEditorObject other)
    {
        // Uses non-short-circuit & so every comparison is evaluated; cultures match when both are
        // null or Equals holds, and other must not be null.
        return other.EditorName == this.EditorName & other.EditorClass == this.EditorClass & (other.EditorCulture == null && this.EditorCulture == null || other.EditorCulture != null && other.EditorCulture.Equals((object)this.EditorCulture));
    }

    public bool HasMessages
    {
        get
        {
            return this.Messages != null;
        }
    }

    public CultureInfo EditorCulture
    {
        get
        {
            return this.GetPropertyValue<CultureInfo>("EditorCulture", null);
        }
    }

    public string EditorName
    {
        get
        {
            return this.GetPropertyValue<string>("EditorName", null);
        }
    }

    public string EditorClass
    {
        get
        {
            return this.GetPropertyValue<string>("EditorClass", null);
        }
    }

    public static string GetCultureName(CultureInfo culture)
    {
        // The invariant culture has an empty Name, so it is reported as "Invariant", while a
        // culture such as fr-FR keeps its own name; culture must not be null.
        if (!(culture.Name == string.Empty))
        {
            return culture.Name;
        }
        return "Invariant";
    }

    public GalreTo.Model.Project Project
    {
        get { return ownerProject; }
        private set { ownerProject = value; }
    }

    public GalreTo.Model.Message Message
    {
        get { return sourceMessage; }
        private set { sourceMessage = value; }
    }

    public List<GalreTo.Model.Message> Messages
    {
        get { return messages; }
        private set { messages = value; }
    }

    public bool NameRequired
    {
        get { return nameRequired; }
        private set { nameRequired = value; }
    }

    public bool CopyName
    {
        get { return copyName; }
        private set { copyName = value; }
    }

    public void ApplyToProperties()
    {
        if (HasMessages)
        {
            // num only marks the first message, which alone supplies the editor class and, when
            // NameRequired or CopyName is set, the editor name.
            int num = 0;
            foreach (GalreTo.Model.Message message in Messages)
            {
                if (num == 0)
                {
                    if (NameRequired || CopyName)
                    {
                        SetPropertyValue(SytaRa.License.Handler.GetValue<string>(2211, System.Reflection.Assembly.GetExecutingAssembly()), message.EditorName);
                    }
                    SetPropertyValue(SytaRa.License.Handler.GetValue<string>(1848, System.Reflection.Assembly.GetExecutingAssembly()), message.EditorClass);
                    num++;
                }

                // Each value is stored under its culture name, so two messages of the same culture
                // leave the later value.
                SetPropertyValue(GetCultureName(message.Culture), message.Value);
            }
        }
        else
        {
            foreach (PropertyDescriptor propertyDescriptor in base.Properties)
            {
                // Each descriptor name must match a public property on the runtime type of
                // Message, whose value is read by reflection and copied across.
                propertyDescriptor.SetValue(this, Message.GetType().GetProperty(propertyDescriptor.Name).GetValue(Message, null));
            }
        }
    }

    /// <summary>
    /// A null memberName checks every member; otherwise only the matching one is checked, and each
    /// failure adds an exception to list instead of throwing.
    /// </summary>
    public override void ValidateMember(CultureInfo culture, IList<GalreToValidationException> list, string memberName)
    {
        if (NameRequired && (memberName == null || memberName == SytaRa.License.Handler.GetValue<string>(2211, System.Reflection.Assembly.GetExecutingAssembly())))
        {
            // The name counts as missing when ConvertUtilities.Nullify returns null for it.
            if (ConvertUtilities.Nullify(GetPropertyValue<string>(memberName ?? SytaRa.License.Handler.GetValue<string>(2211, System.Reflection.Assembly.GetExecutingAssembly()), null), true) == null)
            {
                list.Add(new GalreToValidationException(SytaRa.License.Handler.GetValue<string>(2630, System.Reflection.Assembly.GetExecutingAssembly())));
            }
        }
        if (memberName == null || memberName == SytaRa.License.Handler.GetValue<string>(1557, System.Reflection.Assembly.GetExecutingAssembly()))
        {
            // This property fails only when its value is null.
            if (GetPropertyValue<string>(memberName ?? SytaRa.License.Handler.GetValue<string>(1557, System.Reflection.Assembly.GetExecutingAssembly()), null) == null)
            {
                list.Add(new GalreToValidationException(SytaRa.License.Handler.GetValue<string>(1220, System.Reflection.Assembly.GetExecutingAssembly())));
            }
        }
    }
}
