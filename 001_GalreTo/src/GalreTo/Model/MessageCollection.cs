/*
 * Holds the Message nodes that belong to one model node, loads them from that node's XML element
 * when constructed, and answers lookups by name, class and culture. When built with hashIndex,
 * AttachingToCollection and InsertItem feed each message to AttachToIndex. AttachToIndex files it
 * into per-name, per-class, per-culture and combined buckets, and each bucket is itself an
 * unindexed MessageCollection. RemoveItem and DetachingFromCollection undo this through
 * DetachFromIndex. Unless events are suppressed, inserts and removals also update the project's
 * AllMessages list. GetMessage resolves one message from composed model ids, with a single step of
 * parent-culture fallback, and GetMessageValue formats its text.
 */
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Reflection;
namespace GalreTo.Model
{
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class MessageCollection : ChildNodeCollection<Message>
    {
        /// <summary>
        /// Buckets keyed by message Name, compared case-insensitively under the current culture.
        /// All five indexes are null when the collection was built without hashIndex. AttachToIndex
        /// and DetachFromIndex test only this field, relying on the constructor creating all five
        /// together.
        /// </summary>
        private readonly Dictionary<string, MessageCollection> NameHashedIndex;
        /// <summary>
        /// Buckets keyed by message Class, case-insensitive, used by GetMessages(class, null).
        /// </summary>
        private readonly Dictionary<string, MessageCollection> ClassHashedIndex;
        /// <summary>
        /// Keyed by Class, then by culture LCID; its class keys are the source of the Classes
        /// array.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, MessageCollection>> NameClassHashedIndex;
        /// <summary>
        /// Buckets keyed by culture LCID, used by GetMessages(null, culture).
        /// </summary>
        private readonly Dictionary<int, MessageCollection> CultureHashedIndex;
        /// <summary>
        /// Keyed by culture LCID, then by Class (case-insensitive); its LCID keys are the source of
        /// the Cultures array.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, MessageCollection>> CultureClassHashedIndex;
        /// <summary>
        /// Cached result of Classes; set to null whenever the class keys may have changed, so the
        /// next read rebuilds it.
        /// </summary>
        private string[] arClasses;
        private CultureInfo[] arCultures;
        /// <summary>
        /// When true, list-changed events are off, clearing is refused and the project's
        /// AllMessages list is left untouched.
        /// </summary>
        private readonly bool NoEvents;

        internal MessageCollection(Node parent, bool hashIndex, bool noEvents) : base(parent)
        {
            NoEvents = noEvents;
            if (NoEvents)
            {
                RaiseListChangedEvents = false;
            }
            // Bucket collections and clones pass false here, so they carry no indexes of their own
            // and indexing does not recurse.
            if (hashIndex)
            {
                NameHashedIndex = new Dictionary<string, MessageCollection>(StringComparer.CurrentCultureIgnoreCase);
                ClassHashedIndex = new Dictionary<string, MessageCollection>(StringComparer.CurrentCultureIgnoreCase);
                NameClassHashedIndex = new Dictionary<string, Dictionary<int, MessageCollection>>(StringComparer.CurrentCultureIgnoreCase);
                CultureHashedIndex = new Dictionary<int, MessageCollection>();
                CultureClassHashedIndex = new Dictionary<int, Dictionary<string, MessageCollection>>();
            }
            // Loading runs after the indexes exist, so messages read from XML are indexed as they
            // are added.
            Initialize();
        }
        /// <summary>
        /// Rejects null. A message flagged IsGlobal is moved into the project's default global
        /// messages part when the parent, its project and that part all exist, and the message is
        /// then filed in the indexes.
        /// </summary>
        protected override void AttachingToCollection(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(624, Assembly.GetExecutingAssembly()));
            }
            base.AttachingToCollection(message);
            if (message.IsGlobal && Parent != null && Parent.Project != null && Parent.Project.DefaultGlobalMessagesPart != null)
            {
                message.Part = Parent.Project.DefaultGlobalMessagesPart;
            }
            AttachToIndex(message);
        }
        protected override void DetachingFromCollection(Message message)
        {
            base.DetachingFromCollection(message);
            DetachFromIndex(message);
        }
        /// <summary>
        /// Collections built with noEvents cannot be cleared. Otherwise the items are removed
        /// first, then every index dictionary and both cached arrays, so Classes and Cultures come
        /// back empty on their next read.
        /// </summary>
        protected override void ClearItems()
        {
            if(NoEvents)
            {
                throw new NotSupportedException();
            }
            base.ClearItems();
            if (NameHashedIndex != null)
            {
                NameHashedIndex.Clear();
            }
            if (ClassHashedIndex != null)
            {
                ClassHashedIndex.Clear();
            }
            if (NameClassHashedIndex != null)
            {
                NameClassHashedIndex.Clear();
                arClasses = null;
            }
            if (CultureHashedIndex != null)
            {
                CultureHashedIndex.Clear();
            }
            if (CultureClassHashedIndex != null)
            {
                CultureClassHashedIndex.Clear();
                arCultures = null;
            }
            arClasses = null;
            arCultures = null;
            if (!NoEvents && Parent != null && Parent.Project != null)
            {
                foreach (Message message in this)
                {
                    Parent.Project.AllMessages.Remove(message);
                }
            }
        }
        /// <summary>
        /// Clones start with no parent and no indexes, so Initialize loads nothing into them.
        /// </summary>
        protected override SortableBindingCollection<Message, string> CloneEmptyCollection()
        {
            return new MessageCollection(null, false, false);
        }
        /// <summary>
        /// Adds one Message per child element that is design-enabled for the parent's project and
        /// whose node type matches the expected message type. Child nodes that are not elements,
        /// such as text or comments, are ignored.
        /// </summary>
        internal static void LoadCollection(XmlElement parentElement, Node parent, MessageCollection collection)
        {
            // Only accepted elements advance the index: if the second child element is skipped,
            // the first and third get positions 0 and 1.
            int index = 0;
            foreach (XmlNode n in parentElement.ChildNodes)
            {
                XmlElement e = n as XmlElement;
                if (e != null)
                {
                    if (Project.IsDesignEnabled(parent == null ? null : parent.Project, e))
                    {
                        NodeType type = Node.GetNodeType(e, NodeType.Undefined);
                        if ((int)type == Handler.GetValue<int>(774, Assembly.GetExecutingAssembly()))
                        {
                            Message obj = new Message(parent, index++, e);
                            collection.Add(obj);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Nothing is loaded for a collection with no parent, or for a parent whose CanHaveMessages
        /// is false.
        /// </summary>
        private void Initialize()
        {
            if (Parent == null)
            {
                return;
            }
            if (!Parent.CanHaveMessages)
            {
                return;
            }
            LoadCollection(Parent.Element, Parent, this);
        }
        /// <summary>
        /// Built lazily from the keys of NameClassHashedIndex and cached until a new class key is
        /// added or a message is detached; empty for an unindexed collection. The same array
        /// instance is returned on every read until then, so callers share it.
        /// </summary>
        public string[] Classes
        {
            get
            {
                if (arClasses == null)
                {
                    if (NameClassHashedIndex != null)
                    {
                        arClasses = new string[NameClassHashedIndex.Count];
                        NameClassHashedIndex.Keys.CopyTo(arClasses, 0);
                    }
                    else
                    {
                        arClasses = new string[0];
                    }

                }
                return arClasses;
            }
        }
        /// <summary>
        /// Built lazily from the LCID keys of CultureClassHashedIndex. Any LCID that yields no
        /// culture is dropped and the array is shrunk to fit: three keys with one unresolvable LCID
        /// give a two-element array.
        /// </summary>
        public CultureInfo[] Cultures
        {
            get
            {
                if (arCultures == null)
                {
                    if (CultureClassHashedIndex != null)
                    {
                        arCultures = new CultureInfo[CultureClassHashedIndex.Count];
                        int index = 0;
                        foreach (int i in CultureClassHashedIndex.Keys)
                        {
                            // Each culture is recreated from its LCID where the LCID names a
                            // culture; otherwise a message's own culture with that LCID is used.
                            CultureInfo c = GetCultureForLcid(i);
                            if (c != null)
                            {
                                arCultures[index++] = c;
                            }
                        }
                        if (index < arCultures.Length)
                        {
                            Array.Resize(ref arCultures, index);
                        }
                    }
                    else
                    {
                        arCultures = new CultureInfo[0];
                    }
                }
                return arCultures;
            }
        }
        /// <summary>
        /// Returns null when the CultureInfo constructor rejects the LCID and no message in this
        /// collection carries a culture with that LCID.
        /// </summary>
        private CultureInfo GetCultureForLcid(int lcid)
        {
            try
            {
                return new CultureInfo(lcid);
            }
            catch (ArgumentException)
            {
            }
            foreach (Message m in this)
            {
                if (m.Culture != null && m.Culture.LCID == lcid)
                {
                    return m.Culture;
                }
            }
            return null;
        }
        /// <summary>
        /// Never returns null. With no index, or no bucket for the name, it returns a new empty
        /// collection with no parent. A found bucket is the live index collection, so changing it
        /// changes the index.
        /// </summary>
        public MessageCollection GetMessages(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));
            }
            if (NameHashedIndex == null)
            {
                return new MessageCollection(null, false, false);
            }
            MessageCollection mc;
            if (!NameHashedIndex.TryGetValue(name, out mc))
            {
                return new MessageCollection(null, false, false);
            }
            return mc;
        }
        /// <summary>
        /// A null class with a null culture returns this collection itself. Otherwise the index
        /// bucket is chosen by which arguments are set, and a miss or a missing index yields a new
        /// empty collection.
        /// </summary>
        public MessageCollection GetMessages(string @class, CultureInfo culture)
        {
            MessageCollection mc = null;
            if (culture == null)
            {
                if (@class == null)
                {
                    return this;
                }
                if (ClassHashedIndex != null)
                {
                    if (ClassHashedIndex.TryGetValue(@class, out mc))
                        return mc;
                }
            }
            else
            {
                if (@class == null)
                {
                    if (CultureHashedIndex != null)
                    {
                        if (CultureHashedIndex.TryGetValue(culture.LCID, out mc))
                        {
                            return mc;
                        }
                    }
                }
                else
                {
                    Dictionary<string, MessageCollection> dd;
                    if (CultureClassHashedIndex != null)
                    {
                        if (CultureClassHashedIndex.TryGetValue(culture.LCID, out dd))
                        {
                            if (dd.TryGetValue(@class, out mc))
                            {
                                return mc;
                            }
                        }
                    }
                }
            }
            // Each successful lookup has already returned, and a failed TryGetValue leaves mc
            // null, so this path produces the empty collection.
            if (mc == null)
            {
                return new MessageCollection(null, false, false);
            }
            return mc;
        }
        public string GetMessageValue(string name, string defaultValue, params object[] arguments)
        {
            return GetMessageValue(name, CultureInfo.CurrentUICulture, defaultValue, arguments);
        }
        /// <summary>
        /// The int is taken as an LCID. new CultureInfo throws for an LCID it does not recognise,
        /// before any lookup runs.
        /// </summary>
        public string GetMessageValue(string name, int culture, string defaultValue, params object[] arguments)
        {
            return GetMessageValue(name, "_default", new CultureInfo(culture), defaultValue, arguments);
        }
        public string GetMessageValue(string name, string cultureName, string defaultValue, params object[] arguments)
        {
            if (cultureName == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2587, Assembly.GetExecutingAssembly()));
            }
            return GetMessageValue(name, Handler.GetValue<string>(2023, Assembly.GetExecutingAssembly()), new CultureInfo(cultureName), defaultValue, arguments);
        }
        /// <summary>
        /// This overload and the LCID overload both look in the "_default" class.
        /// </summary>
        public string GetMessageValue(string name, CultureInfo culture, string defaultValue, params object[] arguments)
        {
            return GetMessageValue(name, "_default", culture, defaultValue, arguments);
        }
        /// <summary>
        /// Returns defaultValue when no message matches, and the raw Value when there are no
        /// arguments or Value is null. Otherwise Value is used as a composite format string with
        /// the lookup culture: "Total: {0:N2}" with argument 1234.5 under en-US gives "Total:
        /// 1,234.50". A Value whose placeholders outnumber the arguments makes string.Format throw
        /// FormatException.
        /// </summary>
        public string GetMessageValue(string name, string @class, CultureInfo culture, string defaultValue, params object[] arguments)
        {
            if (name == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));
            }
            if (culture == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2336, Assembly.GetExecutingAssembly()));
            }
            Message message = GetMessage(name, @class, culture);
            if (message == null)
            {
                return defaultValue;
            }
            if (arguments != null && arguments.Length > 0 && message.Value != null)
            {
                return string.Format(culture, message.Value, arguments);
            }
            return message.Value;
        }
        /// <summary>
        /// Tries the model id for the exact culture first, then the id for its parent culture.
        /// Unless the class is null, empty or equal to one reserved class name, it then tries both
        /// ids again with a suffix built from the culture name and the class. Only one parent level
        /// is tried, so fr-CA can fall back to fr but not further. Returns null when nothing
        /// matches.
        /// </summary>
        public Message GetMessage(string name, string @class, CultureInfo culture)
        {
            if (name == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));
            }
            if (culture == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2336, Assembly.GetExecutingAssembly()));
            }
            Message message = this[Message.GetModelId(name, @class, culture)];
            if (message != null) return message;
            // The cultures are compared by reference, so a culture object that is its own parent
            // gets no second lookup.
            if (culture != culture.Parent)
            {
                message = this[Message.GetModelId(name, @class, culture.Parent)];
                if (message != null) return message;
            }
            if (string.IsNullOrEmpty(@class) || @class == Handler.GetValue<string>(2023, Assembly.GetExecutingAssembly()))
                return null;
            message = this[Message.GetModelId(name, @class, culture) + Handler.GetValue<string>(2181, Assembly.GetExecutingAssembly()) + culture.Name + Handler.GetValue<string>(1737, Assembly.GetExecutingAssembly()) + @class + Handler.GetValue<string>(626, Assembly.GetExecutingAssembly())];
            if (message != null) return message;
            if (culture != culture.Parent)
            {
                message = this[Message.GetModelId(name, @class, culture.Parent) + Handler.GetValue<string>(2181, Assembly.GetExecutingAssembly()) + culture.Parent.Name + Handler.GetValue<string>(1737, Assembly.GetExecutingAssembly()) + @class + Handler.GetValue<string>(626, Assembly.GetExecutingAssembly())];
                if (message != null) return message;
            }
            return null;
        }
        /// <summary>
        /// The message is read before the base removal because afterwards that index points at a
        /// different item. An index at or beyond Count leaves m null, and detaching is skipped.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            Message m = null;
            if (index < Count)
            {
                m = base[index];
            }
            base.RemoveItem(index);
            if (m == null)
            {
                return;
            }
            DetachFromIndex(m);
        }
        /// <summary>
        /// Removes the message from AllMessages, unless events are off or no project is reachable,
        /// and from every bucket that holds it. Emptied buckets stay in the dictionaries, so
        /// Classes and Cultures still list their keys. Name, Class and Culture are expected to
        /// match the values they had when the message was attached, and a null Culture throws
        /// NullReferenceException here.
        /// </summary>
        internal void DetachFromIndex(Message m)
        {
            if (!NoEvents && Parent != null && Parent.Project != null)
            {
                Parent.Project.AllMessages.Remove(m);
            }
            if (NameHashedIndex == null)
            {
                return;
            }
            MessageCollection mc;
            if (NameHashedIndex.TryGetValue(m.Name, out mc))
            {
                mc.Remove(m);
            }
            if (CultureHashedIndex.TryGetValue(m.Culture.LCID, out mc))
            {
                mc.Remove(m);
            }
            if (ClassHashedIndex.TryGetValue(m.Class, out mc))
            {
                mc.Remove(m);
            }
            Dictionary<string, MessageCollection> dd;
            if (CultureClassHashedIndex.TryGetValue(m.Culture.LCID, out dd))
            {
                if (dd.TryGetValue(m.Class, out mc))
                {
                    mc.Remove(m);
                }
                // The cached arrays are dropped although no key is removed, so they are rebuilt
                // from the same keys on the next read.
                arCultures = null;
            }
            Dictionary<int, MessageCollection> dmc;
            if (NameClassHashedIndex.TryGetValue(m.Class, out dmc))
            {
                if (dmc.TryGetValue(m.Culture.LCID, out mc))
                {
                    mc.Remove(m);
                }
                arClasses = null;
            }
        }
        /// <summary>
        /// Files the message under its Name, its culture LCID, its Class, LCID then Class, and
        /// Class then LCID, creating any bucket that is missing. A null Name or Class makes
        /// Dictionary throw, and a null Culture gives NullReferenceException. Only the creation of
        /// a new class or culture key clears the matching cached array.
        /// </summary>
        internal void AttachToIndex(Message m)
        {
            if (NameHashedIndex == null)
            {
                return;
            }
            MessageCollection mc;
            if (!NameHashedIndex.TryGetValue(m.Name, out mc))
            {
                // Each bucket has no parent and no indexes, so adding to it neither recurses into
                // indexing nor touches AllMessages.
                mc = new MessageCollection(null, false, false);
                NameHashedIndex.Add(m.Name, mc);
            }
            mc.Add(m);
            if (!CultureHashedIndex.TryGetValue(m.Culture.LCID, out mc))
            {
                mc = new MessageCollection(null, false, false);
                CultureHashedIndex.Add(m.Culture.LCID, mc);
            }
            mc.Add(m);
            if (!ClassHashedIndex.TryGetValue(m.Class, out mc))
            {
                mc = new MessageCollection(null, false, false);
                ClassHashedIndex.Add(m.Class, mc);
            }
            mc.Add(m);
            Dictionary<string, MessageCollection> dd;
            if (!CultureClassHashedIndex.TryGetValue(m.Culture.LCID, out dd))
            {
                dd = new Dictionary<string, MessageCollection>(StringComparer.CurrentCultureIgnoreCase);
                CultureClassHashedIndex.Add(m.Culture.LCID, dd);
                arCultures = null;
            }
            if (!dd.TryGetValue(m.Class, out mc))
            {
                mc = new MessageCollection(null, false, false);
                dd.Add(m.Class, mc);
            }
            mc.Add(m);
            Dictionary<int, MessageCollection> dmc;
            if (!NameClassHashedIndex.TryGetValue(m.Class, out dmc))
            {
                dmc = new Dictionary<int, MessageCollection>();
                NameClassHashedIndex.Add(m.Class, dmc);
                arClasses = null;
            }
            if (!dmc.TryGetValue(m.Culture.LCID, out mc))
            {
                mc = new MessageCollection(null, false, false);
                dmc.Add(m.Culture.LCID, mc);
            }
            mc.Add(m);
        }
        /// <summary>
        /// When events are on and a project is reachable, the message is also registered in the
        /// project-wide AllMessages list before it is filed in the indexes.
        /// </summary>
        protected override void InsertItem(int index, Message message)
        {
            base.InsertItem(index, message);
            if (!NoEvents && Parent != null && Parent.Project != null)
            {
                Parent.Project.AllMessages.Add(message);
            }
            AttachToIndex(message);
        }
        /// <summary>
        /// Copies each message onto the given parent node and adds the copy to the target
        /// collection, whose own insert logic then indexes it. With isAutoGenerated set, the copies
        /// are flagged as generated.
        /// </summary>
        internal void Copy(Node parent, MessageCollection collection, bool isAutoGenerated)
        {
            foreach (Message s in this)
            {
                Message d = s.Copy(parent);
                if (isAutoGenerated)
                {
                    d.IsAutoGenerated = true;
                }
                collection.Add(d);
            }
        }
    }
}
