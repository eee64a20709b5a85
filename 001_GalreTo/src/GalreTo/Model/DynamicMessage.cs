/*
 * Edits one Message, or in project-edit mode a list of messages, as a DynamicObject whose property
 * values are read by name. EndEdit copies data into those properties: from the list, the first
 * message's name and class plus each message's value under its culture name; otherwise each
 * property takes the same-named property of Message, read by reflection. ValidateMember adds an
 * error for a missing value, and for a blank name when a name is required. Equals compares the
 * edited name, class and culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;


namespace GalreTo.Model
{
    internal class DynamicMessage : DynamicObject
    {
        public DynamicMessage(Project project, bool isProjectEdit, Message message, bool isNameRequired, bool isClassRequired)
        {
            Project = project;
            Message = message;
            _isNameRequired = isNameRequired;
            _isClassRequired = isClassRequired;

            // The flag itself is not stored; IsProjectEdit is inferred from Messages being
            // non-null.
            if (isProjectEdit)
                Messages = new List<Message>();
        }

        public bool Equals(DynamicMessage m)
        {
            // Two cultures match when both are null, or when Equals on the other's culture is
            // true. Name and class are compared with string equality.
            return m.EditorName == EditorName && m.EditorClass == EditorClass && (m.EditorCulture == null && EditorCulture == null || m.EditorCulture != null && m.EditorCulture.Equals(EditorCulture));
        }

        public bool IsProjectEdit { get { return Messages != null; } }

        public CultureInfo EditorCulture
        {
            get { return GetPropertyValue<CultureInfo>("EditorCulture", null); }
        }

        public string EditorName { get { return GetPropertyValue<string>("EditorName", null); } }

        public string EditorClass { get { return GetPropertyValue<string>("EditorClass", null); } }

        public Project Project
        {
            get
            {
                return this._project;
            }
            private set
            {
                this._project = value;
            }
        }

        public Message Message
        {
            get
            {
                return this._message;
            }
            private set
            {
                this._message = value;
            }
        }

        public List<Message> Messages
        {
            get
            {
                return this._messages;
            }
            private set
            {
                this._messages = value;
            }
        }

        public bool IsNameRequired
        {
            get
            {
                return this._isNameRequired;
            }
            private set
            {
                this._isNameRequired = value;
            }
        }

        public bool IsClassRequired
        {
            get
            {
                return this._isClassRequired;
            }
            private set
            {
                this._isClassRequired = value;
            }
        }

        public static string GetCultureName(CultureInfo culture)
        {
            // The invariant culture has an empty Name, so it maps to "Invariant"; "fr-FR" stays
            // "fr-FR". The result is used as a property name in EndEdit.
            if (culture.Name == string.Empty)
                return "Invariant";
            return culture.Name;
        }

        public void EndEdit()
        {
            if (IsProjectEdit)
            {
                // The counter only marks whether the first message has been handled; it stops at
                // 1.
                int index = 0;

                foreach (Message m in Messages)
                {
                    if (index == 0)
                    {
                        // EditorName is copied only when a name or class is required, but
                        // EditorClass is always copied from the first message.
                        if (IsNameRequired || IsClassRequired)
                            SetPropertyValue("EditorName", m.EditorName);

                        SetPropertyValue("EditorClass", m.EditorClass);

                        ++index;
                    }

                    // Every message, the first included, stores its Value under its culture name.
                    // Two messages with the same culture name set the same property again. An
                    // empty list sets nothing.
                    SetPropertyValue(GetCultureName(m.Culture), m.Value);
                }
            }
            else
            {
                foreach (PropertyDescriptor property in Properties)
                {
                    // Message's runtime type must have a public instance property with each
                    // descriptor's name. Otherwise GetProperty returns null and the call throws.
                    property.SetValue(this, Message.GetType().GetProperty(property.Name).GetValue(Message, null));
                }
            }
        }

        public override void ValidateMember(CultureInfo culture, IList<GalreToValidationException> list, string memberName)
        {
            if (IsNameRequired)
            {
                // A null memberName means validate every member. Inside this branch the name read
                // is always "EditorName".
                if (memberName == null || memberName == "EditorName")
                {
                    if (ConvertUtilities.Nullify(this.GetPropertyValue<string>(memberName ?? "EditorName", null), true) == null)
                        list.Add(new GalreToValidationException(Res.GetString(culture, Res.MessageNameIsRequired)));
                }
            }
            
            // This check does not depend on IsNameRequired. Unlike the name check, it tests only
            // for null, without ConvertUtilities.Nullify.
            if (memberName == null || memberName == "EditorValue")
            {
                if (this.GetPropertyValue<string>(memberName ?? "EditorValue", null) == null)
                    list.Add(new GalreToValidationException(Res.GetString(culture, Res.ValueIsRequired)));
            }
        }

        private Project _project;
        private Message _message;
        private List<Message> _messages;
        private bool _isNameRequired;
        private bool _isClassRequired;
    }
}
