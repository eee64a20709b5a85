/*
 * An abstract SharePoint web part base for parts that edit a business entity. Each ASP.NET
 * lifecycle override (OnInit, CreateChildControls, OnPreRender, Render, RenderContents,
 * CreateEditorParts) is sealed. Each one switches the thread culture with
 * SetLanguage/ResetLanguage, records any exception in a list and hands the real work to a virtual
 * Safe* method. The entity descriptor comes from the persisted EntityClrFullTypeName or, failing
 * that, from a search through the part's web part connections. A storage key and a Base64 storage
 * id tie the part to its page for the static save and lookup helpers. At render time, collected
 * exceptions win over messages, and messages win over the normal content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using GalreTo.Runtime.Web;
using GalreTo.Runtime.Web.Utilities;
using Microsoft.SharePoint;
using System.Security.Permissions;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.Utilities;
using System.Text;
using System.Configuration;
using GalreTo.Runtime.SharePoint;
using System.Security;

namespace GalreTo.Runtime.SharePoint.WebControls
{
	/// <summary>
	/// A SharePoint WebPart used to edit a business entity.
	/// </summary>
	public abstract class EntityPart : System.Web.UI.WebControls.WebParts.WebPart, System.Web.UI.WebControls.WebParts.IVersioningPersonalizable, System.Web.UI.WebControls.WebParts.ITrackingPersonalizable, IProjectObject
	{
		/// <summary>
		/// GetEntityClrFullTypeName strips this prefix: "cf_e_My.Type" gives "My.Type", and a value
		/// without the prefix gives null.
		/// </summary>
		public const string EntityValuePrefix = "cf_e_";

		/// <summary>
		/// Gets the entity part owner.
		/// </summary>
		/// <param name="control">The control where we start to lookup.</param>
		/// <returns>The entity part owner instance.</returns>
		public static EntityPart GetOwnerPart(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			// IsOwnerPartValid treats a null result as a control that sits outside any EntityPart.
			return WebUtilities.FindParentControl<EntityPart>(control);
		}

		/// <summary>
		/// Check if control's owner part is valid.
		/// </summary>
		/// <param name="control">The control to test.</param>
		/// <returns>True if the control's owner part is valid or non existent.</returns>
		public static bool IsOwnerPartValid(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			EntityPart ep = GetOwnerPart(control);
			// A control with no owning part counts as valid. Otherwise the part is valid only
			// while its validation button holds no messages.
			if (ep == null)
				return true;
			else
				return !ep.ValidationButton.HasMessages;
		}

		/// <summary>
		/// Created once in the constructor. AddValidationMessage and AddToolbar use this field
		/// directly, while IsOwnerPartValid goes through the virtual ValidationButton property.
		/// </summary>
		private ValidationButton _validationButton;

		public EntityPart()
		{
            // Exports every property when the part is exported, and shows the toolbar unless a
            // subclass or setter turns it off.
            this.ExportMode = WebPartExportMode.All;
			this.ShowToolbar = true;

            _validationButton = new ValidationButton();
		}

		public virtual ValidationButton ValidationButton
		{
			get { return _validationButton; }
		}

		/// <summary>
		/// When set, Entity searches connections on this page path instead of the current request
		/// path.
		/// </summary>
		internal string _storagePage;
		/// <summary>
		/// Static, so the result of the permission check is shared by every part in the application
		/// domain and computed at most once.
		/// </summary>
		private static bool? _restrictedSecurity;

		/// <summary>
		/// Adds a new exception to the exceptions list of the part.
		/// </summary>
		/// <param name="exception">The exception to add.</param>
		protected virtual void AddValidationMessage(Exception exception)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");
			
			// The full exception text, with stack trace, or only its message goes to the
			// validation button. Neither goes into the exception list that RenderContents shows.
			if (this.Project.Configuration.ShowValidationStackTrace)
				this.AddValidationMessage(exception.ToString());
			else
				this.AddValidationMessage(exception.Message);
		}

		/// <summary>
		/// Adds a new validation message to the messages list of the part.
		/// </summary>
		/// <param name="message">The validation message to add.</param>
		protected virtual void AddValidationMessage(string message)
		{
			if (message == null)
				throw new ArgumentNullException("message");
		
			// Validation messages live on the toolbar button, apart from _messages, so they don't
			// replace the part's content.
			_validationButton.AddMessage(message);
		}

		/// <summary>
		/// Adds a new message to the messages list of the part.
		/// </summary>
		/// <param name="message">The message to add.</param>
		protected virtual void AddMessage(string message)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			// At render time any message here replaces the normal content, unless exceptions are
			// present, which take precedence.
			_messages.Add(message);
		}

		/// <summary>
		/// Filled by the sealed lifecycle wrappers when a Safe* override throws, and by
		/// AddException. A nonempty list makes RenderContents show only the error report.
		/// </summary>
		private List<Exception> _exceptions = new List<Exception>();
		private List<string> _messages = new List<string>();

		/// <summary>
		/// Gets all displayed exceptions.
		/// </summary>
		public IEnumerable<Exception> Exceptions
		{
			get { return _exceptions; }
		}

		/// <summary>
		/// Gets all displayed messages.
		/// </summary>
		public IEnumerable<string> Messages
		{
			get { return _messages; }
		}

		/// <summary>
		/// Adds a new exception to the exceptions list of the part.
		/// </summary>
		/// <param name="exception">The exception to add.</param>
		protected virtual void AddException(Exception exception)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");

			_exceptions.Add(exception);
		}

		/// <summary>
		/// Persisted string form of Buttons. The Buttons setter keeps it in sync, but setting this
		/// string does not clear an array that Buttons has already deserialized.
		/// </summary>
		[WebPartStorageAttribute(Storage.Shared)]
		[Personalizable(PersonalizationScope.Shared)]
		public string SerializedButtons
		{
			get { return _serializedButtons; }
			set { _serializedButtons = value; }
		}

		[WebPartStorageAttribute(Storage.None)]
		public virtual GalreToButton[] Buttons
		{
			get
			{
				// Deserialized lazily, once per instance. Without a storage key, the string is
				// parsed directly. With one, the timeout cache entry "Buttons" for this part is
				// tried first, and a freshly parsed array is added to it. A null or empty string
				// leaves the result null, so the lookup runs again on the next read.
				if (_buttons == null)
				{
					if (this.TentativeStorageKey == Guid.Empty)
					{
						if (!string.IsNullOrEmpty(_serializedButtons))
							_buttons = GalreToButton.DeserializeArray(this.SerializedButtons, false);
					}
					else
					{
						_buttons = this.Project.TimeoutCacheManager.Get(this, "Buttons") as GalreToButton[];
						if (_buttons == null)
						{
							if (!string.IsNullOrEmpty(_serializedButtons))
								_buttons = GalreToButton.DeserializeArray(this.SerializedButtons, false);

							if (_buttons != null)
								this.Project.TimeoutCacheManager.Add(this, "Buttons", _buttons);
						}
					}
				}
				return _buttons;
			}
			set
			{
				_buttons = value;
				// Re-serializes at once so that personalization persists the new array.
				this.SerializedButtons = GalreToButton.SerializeArray(_buttons);
			}
		}

		/// <summary>
		/// True when this part is the provider of at least one connection. It is false without a
		/// WebPartManager.
		/// </summary>
		public bool HasConsumers()
		{
			if (this.WebPartManager == null)
				return false;

			foreach (WebPartConnection con in this.WebPartManager.Connections)
			{
				if (con.Provider == this)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The mirror of HasConsumers: true when this part consumes at least one connection.
		/// </summary>
		public bool HasProviders()
		{
			if (this.WebPartManager == null)
				return false;

			foreach (WebPartConnection con in this.WebPartManager.Connections)
			{
				if (con.Consumer == this)
					return true;
			}
			return false;
		}

		[System.Web.UI.WebControls.WebParts.Personalizable(PersonalizationScope.Shared)]
		[WebPartStorageAttribute(Storage.Shared)]
		public string AllowedCommand
		{
			// Comma-separated list read once by CommandFilterDictionary; null when it was never
			// set.
			get
			{
				// this.AllowedCommand could be set to "save,saveas"...
				object obj = ViewState["AllowedCommand"];
				if (obj != null)
					return (string)obj;
				return null;
			}
			set
			{
				// this.AllowedCommand could be set to "save,saveas"...
				ViewState["AllowedCommand"] = value;
			}
		}

		/// <summary>
		/// Command values are read from the request through WebUtilities on first access and then
		/// reused for the rest of the request.
		/// </summary>
		[NonSerialized]
		private string _commandName;
		[NonSerialized]
		private string _commandTarget;
		[NonSerialized]
		private string _commandArguments;

		/// <summary>
		/// Guid.Empty means not resolved yet. Both StorageKey and TentativeStorageKey fill and
		/// reuse this field.
		/// </summary>
		[NonSerialized]
		private Guid _storageKey = Guid.Empty;

		[NonSerialized]
		private string _tempStore;

		[NonSerialized]
		private ToolBar _toolbar;

		/// <summary>
		/// Set between the ITrackingPersonalizable Begin and End calls, so the
		/// EntityClrFullTypeName setter keeps the cached entity during personalization load or
		/// save.
		/// </summary>
		[NonSerialized]
		private bool _loadingProperties;

		[NonSerialized]
		private bool _savingProperties;

		/// <summary>
		/// Gets or sets the serialized buttons.
		/// </summary>
		private string _serializedButtons;

		/// <summary>
		/// Gets or sets the buttons as an array of objects.
		/// </summary>
		private GalreToButton[] _buttons;

		private GalreToEntityDescriptor _entity;

		/// <summary>
		/// When it has subscribers, FilterCommand asks them and ignores AllowedCommand.
		/// </summary>
		public event EventHandler<FilterCommandEventArgs> CommandFilter;

		private DistinctDictionary<string> _commandFilterDictionary;

		private DistinctDictionary<string> CommandFilterDictionary
		{
			get
			{
				// Built once per instance from AllowedCommand split on commas, so "save,saveas"
				// gives two entries. Later changes to AllowedCommand are not seen.
				if (_commandFilterDictionary == null)
					_commandFilterDictionary = ConvertUtilities.SplitToDistinctDictionary(this.AllowedCommand, ',');
				return _commandFilterDictionary;
			}
		}

		/// <summary>
		/// Returns true when a command must be filtered out. For example, with AllowedCommand
		/// "save,saveas", "delete" gives true and "save" gives false.
		/// </summary>
		protected virtual bool FilterCommand(string commandName)
		{
			// All handlers share one args object, and its Filter value after they have all run is
			// the answer.
			if (this.CommandFilter != null)
			{
				FilterCommandEventArgs args = new FilterCommandEventArgs(commandName, null);
				this.CommandFilter(this, args);
				return args.Filter;
			}

			// Each check from here allows the command: an empty list, the wildcards "all" or "*",
			// or an empty command name. Only a named command that is missing from a nonempty list
			// gets filtered.
			if (this.CommandFilterDictionary.Count == 0)
				return false;

			if (this.CommandFilterDictionary.Contains("all"))
				return false;

			if (this.CommandFilterDictionary.Contains("*"))
				return false;

			if (string.IsNullOrEmpty(commandName))
				return false;

			return !this.CommandFilterDictionary.Contains(commandName);
		}

		/// <summary>
		/// Prefix match on UniqueID, so a postback raised by any child control of this part also
		/// counts.
		/// </summary>
		public virtual bool IsEventTarget
		{
			get
			{
				if (string.IsNullOrEmpty(this.UniqueID))
					return false;

				// Read straight from the posted form, so a non-postback request gives null and
				// false.
				string eventTarget = EntityPart.GetEventTarget();
				if (eventTarget == null)
					return false;
				return eventTarget.StartsWith(this.UniqueID);
			}
		}

		public static string GetEventTarget()
		{
			// Needs HttpContext.Current to be non-null.
			return HttpContext.Current.Request.Form["__EVENTTARGET"];
		}

		public bool IsRowProviderAutobindable
		{
			get
			{
				// False when there is no row provider or it does not implement IAutobindable.
				IAutobindable a = _rowProvider as IAutobindable;
				return a != null;
			}
		}

		public bool IsRowProviderEventTarget
		{
			get
			{
				// Only an EntityPart provider can report that it raised the postback, and any
				// other provider gives false.
				EntityPart ep = _rowProvider as EntityPart;
				if (ep == null)
					return false;
				return ep.IsEventTarget;
			}
		}

		[NonSerialized]
		private IWebPartRow _rowProvider;

		/// <summary>
		/// The connected row provider that IsRowProviderAutobindable and IsRowProviderEventTarget
		/// inspect.
		/// </summary>
		protected internal virtual IWebPartRow RowProvider
		{
			get { return _rowProvider; }
			set { _rowProvider = value; }
		}

		internal static GalreToEntityDescriptor FindEntity(string path, EntityPart ep)
		{
			// The part's own entity wins. Otherwise a fresh visited set starts a search through
			// the connection graph.
			if (ep.InternalEntity != null)
				return ep.InternalEntity;
			DistinctDictionary<EntityPart> dic = new DistinctDictionary<EntityPart>();
			return FindConnectionEntity(ep.WebPartManager, dic, path, ep);
		}

		/// <summary>
		/// Depth-first search over connections for the first neighbouring EntityPart with an
		/// entity, in the order of mgr.Connections. A null mgr means the page is loaded through
		/// SPLimitedWebPartManager and the search recurses with its inner manager.
		/// </summary>
		private static GalreToEntityDescriptor FindConnectionEntity(WebPartManager mgr, DistinctDictionary<EntityPart> dic, string path, EntityPart ep)
		{
			// The path is only needed when no manager is given, because it names the page to load.
			if (mgr == null && path == null)
				throw new ArgumentNullException("path");

			if (ep == null)
				throw new ArgumentNullException("ep");
			

			GalreToEntityDescriptor entity;

			if (mgr == null)
			{
				SPWeb web = Microsoft.SharePoint.SPContext.Current.Web;
				using (SPLimitedWebPartManager manager = web.GetLimitedWebPartManager(path, PersonalizationScope.Shared))
				{
					// Reads the nonpublic WebPartManager property through reflection. The
					// recursion runs inside the using block, so the limited manager stays open for
					// the whole search.
					mgr = (WebPartManager)manager.GetType().InvokeMember("WebPartManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty, null, manager, null);
					if (mgr == null)
						throw new GalreToRuntimeSharePointException(GalreTo.Runtime.SharePoint.Resources.SR.GetString("webPartHasBeenDeleted", ep.StorageKey));
					return FindConnectionEntity(mgr, dic, path, ep);
				}
			}
			else
			{
				// wp1 -> wp2 -> wp1
				if (dic.Contains(ep))
					return null;

				dic.Add(ep);

				// mgr.Connections will be lazy loaded...
				foreach (WebPartConnection con in mgr.Connections)
				{
					// ep consumes
					if ((con.Provider == ep))
					{
						// Connected parts that are not EntityParts are skipped on either side.
						EntityPart cons = con.Consumer as EntityPart;
						if (cons == null)
							continue;

						if (cons.InternalEntity != null)
							return cons.InternalEntity;

						entity = FindConnectionEntity(mgr, dic, path, cons);
						if (entity != null)
							return entity;
					}
					else if (con.Consumer == ep)
					{
						// ep provides
						EntityPart prod = con.Provider as EntityPart;
						if (prod != null)
						{
							if (prod.InternalEntity != null)
								return prod.InternalEntity;

							entity = FindConnectionEntity(mgr, dic, path, prod);
							if (entity != null)
								return entity;
						}
					}
				}
				return null;
			}
		}

		internal GalreToEntityDescriptor InternalEntity
		{
			get
			{
				// Resolved lazily through the project from the type name and cached in _entity.
				// Setting Entity to null forces a reload on the next read.
				if (_entity == null && !string.IsNullOrEmpty(this.EntityClrFullTypeName))
					_entity = this.Project.GetEntity(this.EntityClrFullTypeName);
				return _entity;
			}
		}

        /// <summary>
        /// Gets the Entity, based on <see cref="EntityClrFullTypeName"/>.
        /// </summary>
        /// <value>
        /// The entity.
        /// </value>
		public virtual GalreToEntityDescriptor Entity
		{
			// Resolution order: the stored page path, then the current request path (both search
			// connections), and only without a Page the part's own entity.
			get
			{
				// A trick for ModalTabPanel that does not allow us to set the path...
				if (_storagePage != null)
					return FindEntity(_storagePage, this);

				if (this.Page != null)
					return FindEntity(this.Page.Request.Path, this);

				return this.InternalEntity;
			}
			set
			{
				// Writes only the cache, so assigning null makes InternalEntity rebuild the
				// descriptor from EntityClrFullTypeName.
				_entity = value;
			}
		}

		public virtual IGalreToEntity CreateInstance(EntityDataSourceView view)
		{
			// Uses the view owner's entity descriptor, not this part's. An owner or descriptor
			// that is missing throws InvalidOperationException.
			if (view == null)
				throw new ArgumentNullException("view");

			if (view.Owner == null)
				throw new InvalidOperationException();

			if (view.Owner.Entity == null)
				throw new InvalidOperationException();

			// The entity type needs a public parameterless constructor and must implement
			// IGalreToEntity, or this throws.
			IGalreToEntity entity = (IGalreToEntity)Activator.CreateInstance(view.Owner.Entity.EntityType);

            // The new instance goes through the descriptor's CopyFromContext before it is
            // returned.
            view.Owner.Entity.CopyFromContext(entity);

			return entity;
		}

		public string CommandTarget
		{
			get
			{
				// A null result from WebUtilities is not cached, so the request is queried again
				// on the next access. CommandName and CommandArguments behave the same way.
				if (_commandTarget == null)
					_commandTarget = WebUtilities.GetCommandTarget();
				return _commandTarget;
			}
		}

		public string CommandName
		{
			get
			{
				if (_commandName == null)
					_commandName = WebUtilities.GetCommandName();
				return _commandName;
			}
		}

		public string CommandArguments
		{
			get
			{
				if (_commandArguments == null)
					_commandArguments = WebUtilities.GetCommandArguments();
				return _commandArguments;
			}
		}

		public static bool IsSecurityRestricted
		{
			get
			{
				// Demands unrestricted EnvironmentPermission. A SecurityException means restricted
				// trust, and the answer is kept in the static field.
				if (!_restrictedSecurity.HasValue)
				{
					try
					{
						EnvironmentPermission permissions = new EnvironmentPermission(PermissionState.Unrestricted);
						permissions.Demand();
						_restrictedSecurity = false;
					}
					catch (SecurityException)
					{
						_restrictedSecurity = true;
					}
				}
				return _restrictedSecurity.Value;
			}
		}

		/// <summary>
		/// Saves the web part.
		/// </summary>
		public virtual void Save()
		{
			// Reloads the stored copy of this part through StorageId and copies only
			// EntityClrFullTypeName onto it before saving. Other in-memory changes are not written
			// by this method.
			SaveWebPart(this.StorageId, delegate(System.Web.UI.WebControls.WebParts.WebPart part)
			{
				EntityPart ep = part as EntityPart;
				if (ep != null)
					ep.EntityClrFullTypeName = this.EntityClrFullTypeName;
			});
		}

		public delegate void WebPartHandler(System.Web.UI.WebControls.WebParts.WebPart webPart);

		/// <summary>
		/// Returns false when the storage id cannot be parsed. Otherwise it loads the part by
		/// storage key, lets the handler change it and saves it.
		/// </summary>
		public static bool SaveWebPart(string storageId, WebPartHandler handler)
		{
			Guid storageKey;
			string page;

			if (!ParseStorageId(storageId, out storageKey, out page))
				return false;

			SPWeb web = Microsoft.SharePoint.SPContext.Current.Web;
			// Unsafe updates are turned on only if they were off, and the finally block turns them
			// off again even when the save throws.
			bool allowUnsafeUpdates = web.AllowUnsafeUpdates;
			if (!allowUnsafeUpdates)
				web.AllowUnsafeUpdates = true;
			try
			{
				using (SPLimitedWebPartManager manager = web.GetLimitedWebPartManager(page, PersonalizationScope.Shared))
				{
					System.Web.UI.WebControls.WebParts.WebPart part = manager.WebParts[storageKey];

					if (handler != null)
						handler(part);

					manager.SaveChanges(part);

					return true;
				}
			}
			finally
			{
				if (!allowUnsafeUpdates)
					web.AllowUnsafeUpdates = false;
			}
		}

		/// <summary>
		/// Prefixes a name with the storage key as 32 hex digits ("N" format). For example, "id"
		/// gives the 32 digits followed by "id", and a null name gives the digits alone.
		/// </summary>
		public string GetRequestParameterName(string name)
		{
			if (name == null)
				return this.StorageKey.ToString("N");
			return this.StorageKey.ToString("N") + name;
		}

		/// <summary>
		/// Gets the current StorageId. Is a Base64Uri-encoded concatenation of StorageKey and current request path.
		/// </summary>
		public string StorageId
		{
			get
			{
				// "N" format is exactly 32 characters, which ParseStorageId relies on when it
				// splits the decoded string. Needs Page to be non-null.
				return ConvertUtilities.ToBase64(this.StorageKey.ToString("N") + Page.Request.Path);
			}
		}

		internal static bool ParseStorageId(string storageId, out Guid storageKey, out string page)
		{
			// The out values are reset first, so every failure leaves Guid.Empty and null.
			storageKey = Guid.Empty;
			page = null;
			if (string.IsNullOrEmpty(storageId))
				return false;
			storageId = ConvertUtilities.FromBase64(storageId);
			if (storageId == null)
				return false;
			// A decoded string of 32 characters or fewer has no page path and is rejected. For
			// "<32 hex>/Pages/Edit.aspx", the page is "/Pages/Edit.aspx".
			if (storageId.Length <= 32)
				return false;

			storageKey = ConvertUtilities.ToGuid(storageId.Substring(0, 32));
			page = storageId.Substring(32);

			return true;
		}

		public static EntityPart GetEntityPart(string storageId)
		{
			Guid storageKey;
			string page;

			// Unparseable ids give null. A stored part that isn't an EntityPart, or no part at
			// all, throws with a distinct message.
			if (!ParseStorageId(storageId, out storageKey, out page))
				return null;

			SPWeb web = Microsoft.SharePoint.SPContext.Current.Web;
			using (SPLimitedWebPartManager manager = web.GetLimitedWebPartManager(page, PersonalizationScope.Shared))
			{
				System.Web.UI.WebControls.WebParts.WebPart part = manager.WebParts[storageKey];
				EntityPart cp = part as EntityPart;
				if (cp == null)
				{
					if (part != null)
                        throw new GalreToRuntimeSharePointException(GalreTo.Runtime.SharePoint.Resources.SR.GetString("notAnEntityPart", storageKey, part.GetType().FullName));
                    throw new GalreToRuntimeSharePointException(GalreTo.Runtime.SharePoint.Resources.SR.GetString("webPartHasBeenDeleted", storageKey));
				}
				return cp;
			}
		}
		
		/// <summary>
		/// Like StorageKey but never throws for an unknown ID. It gives Guid.Empty with no Page, no
		/// ID, an unknown ID or a FileNotFoundException. Buttons uses it to decide whether the
		/// timeout cache applies.
		/// </summary>
		public Guid TentativeStorageKey
		{
			get
			{
				if (_storageKey != Guid.Empty)
					return _storageKey;

				// Handle normal postback or async callback clientside - No auto creation in that case.
				if (this.Page == null)
					return Guid.Empty;

				if (string.IsNullOrEmpty(this.ID))
					return Guid.Empty;

				SPWeb web = Microsoft.SharePoint.SPContext.Current.Web;
				try
				{
					using (SPLimitedWebPartManager manager = web.GetLimitedWebPartManager(this.Page.Request.Path, PersonalizationScope.Shared))
					{
						System.Web.UI.WebControls.WebParts.WebPart p = manager.WebParts[this.ID];
						if (p == null)
							return Guid.Empty;
						// Only a successful lookup is cached, so an empty result is tried again on
						// the next read.
						_storageKey = manager.GetStorageKey(p);
					}
				}
				catch (FileNotFoundException)
				{
					_storageKey = Guid.Empty;
					return Guid.Empty;
				}

				return _storageKey;
			}
		}

		/// <summary>
		/// Gets the sharepoint storage key based on WebPart.ID and current Request.Path.
		/// </summary>
		public Guid StorageKey
		{
			get
			{
				// Looks the key up only when it is not cached, a Page exists and the ID is set.
				// Otherwise the cached value, possibly Guid.Empty, is returned.
				if ((_storageKey == Guid.Empty) && (this.Page != null) && !string.IsNullOrEmpty(this.ID))
				{
					SPWeb web = Microsoft.SharePoint.SPContext.Current.Web;
					try
					{
						using (SPLimitedWebPartManager manager = web.GetLimitedWebPartManager(this.Page.Request.Path, PersonalizationScope.Shared))
						{
							System.Web.UI.WebControls.WebParts.WebPart p = manager.WebParts[this.ID];
							if (p == null)
								throw new GalreToRuntimeSharePointException(GalreTo.Runtime.SharePoint.Resources.SR.GetString("unknownWebPartID", this.GetType().FullName, this.ID, this.Page.Request.Path));
							_storageKey = manager.GetStorageKey(p);
						}
					}
					catch (FileNotFoundException) // When there is refresh of the page it causes a gui refresh exception...
					{
					}
				}
				return _storageKey;
			}
		}

		public static string GetEntityClrFullTypeName(string value)
		{
			if (value == null)
				return null;

			// Ordinal, so the prefix check is case-sensitive.
			if (!value.StartsWith(EntityValuePrefix, StringComparison.Ordinal))
				return null;

			return value.Substring(EntityValuePrefix.Length);
		}

		public static string GetWebResourceUrl(Page page, string fileName)
		{
			// Resources are embedded under the "GalreTo.Runtime.SharePoint.Resources." prefix, so
			// "verror.gif" becomes "GalreTo.Runtime.SharePoint.Resources.verror.gif". Without a
			// page, WebUtilities builds the URL.
			if (page == null)
				return WebUtilities.GetWebResourceUrl(typeof(EntityPart), "GalreTo.Runtime.SharePoint.Resources." + fileName);

			return page.ClientScript.GetWebResourceUrl(typeof(EntityPart), "GalreTo.Runtime.SharePoint.Resources." + fileName);
		}

		public virtual string GetWebResourceUrl(string fileName)
		{
			return GetWebResourceUrl(this.Page, fileName);
		}

		public static bool InEditMode(Page page)
		{
			if (HttpContext.Current == null)
			{
				return false;
			}
			// Reads the SharePoint display mode and tool pane button from the request values.
			string val = HttpContext.Current.Request["MSOSPWebPartManager_DisplayModeName"];
			string txt = HttpContext.Current.Request["MSOTlPn_Button"];
			// Edit mode needs a display mode that is missing or other than "Browse", and a tool
			// pane button value that is present and not "save". With no button value the answer is
			// always false.
			return ((val == null) || (val != "Browse")) && (txt != null) && (txt != "save");
		}

        /// <summary>
        /// Gets or sets the temporary storage of content.
        /// </summary>
		[WebPartStorageAttribute(Storage.Shared)]
		public string TempStore
		{
			// Cleared together with the cached entity when EntityClrFullTypeName changes.
			get { return _tempStore; }
			set { _tempStore = value; }
		}

		#region IPersonalization

        /// <summary>
        /// Gets or sets the entity from its full CLR type name.
        /// </summary>
		[Personalizable(PersonalizationScope.Shared)]
		[WebPartStorageAttribute(Storage.Shared)]
		public string EntityClrFullTypeName
		{
			get
			{
				object val = this.ViewState["EntityClrFullTypeName"];
				if (val != null)
					return (string)val;

				return null;
			}
			set
			{
				// Assigning the same name again clears nothing. During personalization load or
				// save, or under restricted security, the cached entity and TempStore are kept.
				if ((string)this.ViewState["EntityClrFullTypeName"] != value)
				{
					this.ViewState["EntityClrFullTypeName"] = value;
					
					// Ensures it is reload from scratch...
					if (!IsLoadingProperties && !IsSavingProperties && !IsSecurityRestricted)
					{
						this.Entity = null;
						this.TempStore = null;
					}
				}
			}
		}

		
		[WebPartStorageAttribute(Storage.None)]
		public int Lcid
		{
			get
			{
				// Maps Language to an LCID: -1 picks the best browser culture among the project's
				// cultures, 0 uses the server UI culture, and any other value is used as is. For
				// example, Language 1036 gives 1036.
				int currentLanguage = this.Language;

				if (currentLanguage == -1) // Browser language - defines CurrentCulture and CurrentUICulture...
				{
					CultureInfo ci = WebUtilities.GetClientBrowserCulture(this.Project.Cultures);
					
					// Falls back to the server UI culture when no browser culture matches.
					if (ci != null)
						return ci.LCID;
					else
						return CultureInfo.CurrentUICulture.LCID;
				}

				// Server language - defines CurrentThread.CurrentUICulture...
				if (currentLanguage == 0)
					return CultureInfo.CurrentUICulture.LCID;

				return currentLanguage; // Use existing language
			}
		}

		[WebPartStorageAttribute(Storage.Shared)]
		[Personalizable(PersonalizationScope.Shared)]
        public virtual bool ShowActionsMenu
        {
            get
            {
                // Defaults to true when never set. UseQueryString below defaults to false.
                object val = this.ViewState["ShowActionsMenu"];
                if (val == null)
                    return true;
                return (bool)val;
            }
            set
            {
                this.ViewState["ShowActionsMenu"] = value;
            }
        }

		[WebPartStorageAttribute(Storage.Shared)]
		[Personalizable(PersonalizationScope.Shared)]
        public virtual bool UseQueryString
        {
            get
            {
                object val = this.ViewState["UseQueryString"];
                if (val == null)
                    return false;
                return (bool)val;
            }
            set
            {
                this.ViewState["UseQueryString"] = value;
            }
        }

		[WebPartStorageAttribute(Storage.Shared)]
		[Personalizable(PersonalizationScope.Shared)]
		public int Language
		{
			get
			{
				// A positive project-wide GlobalLcid overrides the per-part setting. So -1 or 0
				// reach Lcid only when stored explicitly, because an unset value gives the current
				// UI culture LCID.
				if (this.Project.Configuration.GlobalLcid > 0)
					return this.Project.Configuration.GlobalLcid;

				object val = this.ViewState["Language"];
				if (val != null)
					return (int)val;
				return CultureInfo.CurrentUICulture.LCID;
			}
			set
			{
				this.ViewState["Language"] = value;
			}
		}

		[NonSerialized]
		private EntityPartAuthorization _entityPartAuthorization;

		[WebPartStorageAttribute(Storage.Shared)]
		[Personalizable(PersonalizationScope.Shared)]
		public string SerializedEntityPartAuthorization
		{
			get { return _serializedEntityPartAuthorization; }
			set { _serializedEntityPartAuthorization = value; }
		}

		/// <summary>
		/// Persisted form of EntityPartAuthorization. Setting it directly does not refresh an
		/// object that has already been deserialized.
		/// </summary>
		private string _serializedEntityPartAuthorization;

		[WebPartStorageAttribute(Storage.None)]
		public EntityPartAuthorization EntityPartAuthorization
		{
			get
			{
				// Deserialized once on first read. The setter keeps the string in sync, and null
				// clears both.
				if (_entityPartAuthorization == null && _serializedEntityPartAuthorization != null)
					_entityPartAuthorization = EntityPartAuthorization.Deserialize(_serializedEntityPartAuthorization);
				return _entityPartAuthorization;
			}
			set
			{
				_entityPartAuthorization = value;
				if (_entityPartAuthorization != null)
					_serializedEntityPartAuthorization = _entityPartAuthorization.Serialize();
				else
					_serializedEntityPartAuthorization = null;
			}
		}

		public virtual bool UserCanRead
		{
			get
			{
				// Evaluated on every read against the current SharePoint user, and nothing is
				// cached here. The Write, Create and Delete checks below work the same way.
				return EntityPartAuthorization.HasRight(this, this.EntityPartAuthorization, Microsoft.SharePoint.SPContext.Current.Web.CurrentUser, EntityPartRight.Read);
			}
		}

		public virtual bool UserCanWrite
		{
			get
			{
				return EntityPartAuthorization.HasRight(this, this.EntityPartAuthorization, Microsoft.SharePoint.SPContext.Current.Web.CurrentUser, EntityPartRight.Write);
			}
		}

		public virtual bool UserCanCreate
		{
			get
			{
				return EntityPartAuthorization.HasRight(this, this.EntityPartAuthorization, Microsoft.SharePoint.SPContext.Current.Web.CurrentUser, EntityPartRight.Create);
			}
		}

		public virtual bool UserCanDelete
		{
			get
			{
				return EntityPartAuthorization.HasRight(this, this.EntityPartAuthorization, Microsoft.SharePoint.SPContext.Current.Web.CurrentUser, EntityPartRight.Delete);
			}
		}

		protected virtual EntityEditorPart CreateEntityEditorPart()
		{
			return new EntityEditorPart();
		}

		/// <summary>
		/// Adds your custom edit pane to those that ASP.NET supplies
		/// </summary>
		/// <returns>
		/// A combined list of your custom editor parts 
		/// and those that were returned from CreateEditorParts.
		/// </returns>
        public sealed override EditorPartCollection CreateEditorParts()
		{
            // Any failure is recorded and an empty collection is returned instead of being thrown.
            try
            {
                return SafeCreateEditorParts();
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
                return new EditorPartCollection();
            }
		}

        protected virtual EditorPartCollection SafeCreateEditorParts()
        {
            List<EditorPart> editorPartCollection = new List<EditorPart>();

            EntityEditorPart EntityEditorPart = CreateEntityEditorPart();
            // The editor part ID is its full type name, so it stays the same across requests for a
            // given editor type.
            EntityEditorPart.ID = EntityEditorPart.GetType().FullName;
            editorPartCollection.Add(EntityEditorPart);

            // The custom editor part comes after the ones the base class supplies.
            return new EditorPartCollection(base.CreateEditorParts(), editorPartCollection);
        }

        protected sealed override void CreateChildControls()
        {
            // The part's culture is in force for all child creation and is restored in finally
            // even on failure.
            SetLanguage();
            try
            {
                try
                {
                    AddDebugInfoToMenu();

                    // Users without read rights get no child controls, toolbar included. The debug
                    // menu item is still added.
                    if (UserCanRead) SafeCreateChildControls();
                }
                catch (Exception ex)
                {
                    _exceptions.Add(ex);
                }
            }
            finally
            {
                ResetLanguage();
            }
        }

        /// <summary>
        /// Controls whether RenderContents appends the link that opens the tool pane after
        /// messages.
        /// </summary>
        private bool _showOpenToolPaneOnMessages = true;

        /// <summary>
        /// Gets or sets the value indicating whether a messages in red to open the WebPart's tool pane is shown.
        /// </summary>
        [WebPartStorageAttribute(Storage.None)]
        protected virtual bool ShowOpenToolPaneOnMessages
        {
			get { return _showOpenToolPaneOnMessages; }
			set { _showOpenToolPaneOnMessages = value; }
        }

        public static void RenderExceptions(HtmlTextWriter writer, IList<Exception> exceptions)
        {
            // A null writer renders nothing. Each exception's full text is HTML-encoded inside a
            // pre block and numbered from 0.
            if (writer == null)
                return;

            writer.Write("<h4><span style=\"color:red\">");
            writer.Write(Resources.SR.GetString("webPartErrorsOccured"));
            writer.Write("</span></h4>");

            for (int i = 0; i < exceptions.Count; i++)
            {
                writer.Write("<h5>");
                writer.Write(Resources.SR.GetString("error"));
                writer.Write(" [");
                writer.Write(i);
                writer.Write("]:</h5><pre>");
                writer.WriteLine(HttpUtility.HtmlEncode(exceptions[i].ToString()));
                writer.Write("</pre><br/>");
            }
        }

        protected sealed override void RenderContents(HtmlTextWriter writer)
        {
            try
            {
                // Precedence: collected exceptions, then messages, and only when both lists are
                // empty the normal content. A failure while rendering writes a fatal error block
                // instead.
                if (_exceptions.Count > 0)
                {
                    RenderExceptions(writer, _exceptions);
                }
                else if (_messages.Count > 0)
                {
                    for (int i = 0; i < _messages.Count; i++)
                    {
                        writer.Write(HttpUtility.HtmlEncode(_messages[i]));
                        writer.Write("<br/>");
                    }

                    // The link that opens the tool pane is only offered outside edit mode.
                    if (ShowOpenToolPaneOnMessages && !InEditMode(Page))
                    {
                        writer.WriteLine();
                        RenderEditPartLink(writer);
                    }
                }
                else
                {
                    SafeRenderContents(writer);
                }
            }
            catch (Exception ex)
            {
                writer.Write("A fatal error occured:<br/><pre>" + HttpUtility.HtmlEncode(ex.ToString()) + "</pre>");
            }
        }

        protected virtual void SafeRenderContents(HtmlTextWriter writer)
        {
            // In edit mode RenderPreview, empty by default, replaces the normal content.
            if (!InEditMode(this.Page))
            {
                base.RenderContents(writer);
                return;
            }
            RenderPreview(writer);
        }

        protected virtual void RenderPreview(HtmlTextWriter writer)
        {
        }

        public virtual bool ShowToolbar
        {
            get;
            set;
        }

        protected virtual void SafeCreateChildControls()
        {
            // The toolbar is added before the base child controls, so it comes first in Controls.
            AddToolbar();
            base.CreateChildControls();
        }

        protected virtual ToolBar CreateToolbar()
        {
            // Loads SharePoint's ToolBar user control, so Page must be non-null. The fixed ID
            // "toolbar" keeps its client IDs stable.
            ToolBar tb = (ToolBar)this.Page.LoadControl("~/_controltemplates/ToolBar.ascx");
            tb.ID = "toolbar";
            return tb;
        }

        protected ToolBar Toolbar
        {
            get { return _toolbar; }
        }

        protected virtual void AddToolbar()
        {
            // With the toolbar off, no toolbar, menu, custom buttons or validation button are
            // created.
            if (!this.ShowToolbar)
                return;
            
            // Nested inside the culture set by CreateChildControls. The page-level stack lets the
            // pairs unwind in reverse order.
            this.SetLanguage();

            try
            {
                _toolbar = CreateToolbar();

                if (_toolbar != null)
                {
                    this.Controls.Add(_toolbar);

                    AddEarlyToolbarButtons();

					// In edit mode the buttons are added at once. Otherwise they wait for the
					// toolbar's PreRender, which runs after postback events have been handled.
					if (InEditMode(Page))
						InternalAddToolbarButtons();
					else
						_toolbar.PreRender += OnToolbarPreRender;

                    // The validation button is added now, so buttons added later at PreRender come
                    // after it in the toolbar.
                    _validationButton.ImageUrl = this.GetWebResourceUrl("verror.gif");
                    _toolbar.Buttons.Controls.Add(_validationButton);
                }
            }
            finally
            {
                this.ResetLanguage();
            }
        }

        /// <summary>
        /// Runs at once in both modes, before the validation button is added.
        /// </summary>
        protected virtual void AddEarlyToolbarButtons()
        {
        }

        protected virtual void AddToolbarButtons()
        {
        }

        protected virtual void AddCustomToolbarButtons()
        {
            if (this.Buttons == null)
                return;

            if (Toolbar == null)
                return;

            foreach (GalreToButton button in this.Buttons)
            {
                // Hidden buttons are skipped. Text, image and client script are resolved through
                // project resource strings against Entity, which may search connections.
                if (button.Visible)
                {
                    // Only a client click script is set, and no server click handler is attached
                    // here.
                    SPLinkButton linkButton = new SPLinkButton();
                    linkButton.Text = Project.GetPrefixedResourceString(button.DisplayName, this.Entity);
                    linkButton.ImageUrl = Project.GetPrefixedResourceString(button.ImageUrl, this.Entity);
                    linkButton.EnableViewState = button.EnableViewState;
                    linkButton.OnClientClick = Project.GetPrefixedResourceString(button.OnClientClick, this.Entity);
                    Toolbar.Buttons.Controls.Add(linkButton);
                }
            }
        }
		
		void OnToolbarPreRender(object sender, EventArgs e)
		{
			InternalAddToolbarButtons();
		}
		
		void InternalAddToolbarButtons()
		{
            // Buttons are added in a fixed order: subclass buttons, the actions menu, then the
            // configured custom buttons.
            this.SetLanguage();
            try
            {
                AddToolbarButtons();
                AddStandardToolbarMenus();
                AddCustomToolbarButtons();
            }
            finally
            {
                this.ResetLanguage();
            }
		}

        protected virtual ActionsToolBarMenu CreateActionsToolbarMenu()
        {
            return new ActionsToolBarMenu();
        }

		/// <summary>
		/// Add the standard 'actions' menu.
		/// </summary>
        protected virtual void AddStandardToolbarMenus()
        {
            // The menu needs read rights and ShowActionsMenu. In edit mode it is added but hidden.
            if (this.UserCanRead && this.ShowActionsMenu)
            {
                if (Toolbar != null)
                {
                    ActionsToolBarMenu menu = CreateActionsToolbarMenu();
                    if (menu != null)
                    {
                        Toolbar.Buttons.Controls.Add(menu);
                        bool editMode = InEditMode(Page);
                        menu.Visible = !editMode;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current part culture requested use ResetLanguage to revert this change. 
        /// </summary>
        public virtual void SetLanguage()
        {
            // One stack in Page.Items under "_cf_cultures" is shared by every part on the page.
            // Without a Page, the stack is discarded, so ResetLanguage cannot restore the previous
            // cultures.
            Stack<Pair<CultureInfo, CultureInfo>> st = (Page != null ? Page.Items["_cf_cultures"] as Stack<Pair<CultureInfo, CultureInfo>> : null);

            if (st == null)
            {
                st = new Stack<Pair<CultureInfo, CultureInfo>>();
                if (Page != null)
                    Page.Items["_cf_cultures"] = st;
            }
            st.Push(new Pair<CultureInfo, CultureInfo>(Thread.CurrentThread.CurrentCulture, Thread.CurrentThread.CurrentUICulture));

			// Switches the thread to Lcid after the previous culture pair has been saved.
			ConvertUtilities.SetCurrentThreadCulture(Lcid);
        }

        /// <summary>
        /// Reverts the current part culture set with SetLanguage call. 
        /// </summary>
        public virtual void ResetLanguage()
        {
            // Each SetLanguage call needs exactly one ResetLanguage call. With a Page, a missing
            // or empty stack throws cultureStackEmpty. Without a Page, it returns and leaves the
            // thread culture unchanged.
            Stack<Pair<CultureInfo, CultureInfo>> st = (Page != null ? Page.Items["_cf_cultures"] as Stack<Pair<CultureInfo, CultureInfo>> : null);

            if (Page != null)
            {
                if (st == null || st.Count == 0)
                    throw new GalreToRuntimeSharePointException(Resources.SR.GetString("cultureStackEmpty"));
            }

            if (st == null)
                return;

            // Pops the newest pair, so nested calls such as CreateChildControls then AddToolbar
            // restore in reverse order.
            Pair<CultureInfo, CultureInfo> cultures = st.Pop();

            Thread.CurrentThread.CurrentCulture = cultures.First;
            Thread.CurrentThread.CurrentUICulture = cultures.Second;
        }

        protected sealed override void OnPreRender(EventArgs e)
        {
            // Same wrapper pattern as OnInit: set the culture, run the Safe method, record
            // exceptions and always reset the culture.
            this.SetLanguage();
            try
            {
                try
                {
                    SafeOnPreRender(e);
                }
                catch (Exception ex)
                {
                    _exceptions.Add(ex);
                }
            }
            finally
            {
                this.ResetLanguage();
            }
        }

        protected virtual void SafeOnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            
            // Validation runs after the base PreRender and, by default, does nothing.
            HandleValidation();
        }

        protected virtual void HandleValidation()
        {
        }

        protected sealed override void Render(HtmlTextWriter writer)
        {
            this.SetLanguage();
            try
            {
                try
                {
                    SafeRender(writer);
                }
                catch (Exception ex)
                {
                    _exceptions.Add(ex);
                }
            }
            finally
            {
                this.ResetLanguage();
            }
        }

        protected virtual void SafeRender(HtmlTextWriter writer)
        {
            // Runs before rendering, so its messages appear when base.Render calls RenderContents.
            CheckConfiguration();
            base.Render(writer);
        }

        protected virtual void CheckConfiguration()
        {
            // A type name that doesn't resolve gives unknownEntityConfigured, and no entity at all
            // gives noEntityConfigured. Because Entity searches connections, a connected part's
            // entity avoids both. Either message makes RenderContents skip the normal content.
            if (!string.IsNullOrEmpty(this.EntityClrFullTypeName) && this.Entity == null)
            {
                this.AddMessage(Resources.SR.GetString("unknownEntityConfigured", this.EntityClrFullTypeName));
                return;
            }

            if (this.Entity == null)
                this.AddMessage(Resources.SR.GetString("noEntityConfigured"));
        }

        protected sealed override void OnInit(EventArgs e)
        {
            SetLanguage();
            try
            {
                try
                {
                    SafeOnInit(e);
                }
                catch (Exception ex)
                {
                    _exceptions.Add(ex);
                }
            }
            finally
            {
                this.ResetLanguage();
            }
        }

        protected virtual void SafeOnInit(EventArgs e)
        {
            base.OnInit(e);

            // The key is the concrete type's full name, so each subclass registers its own
            // include.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.GetType().FullName))
                this.Page.ClientScript.RegisterClientScriptInclude(this.GetType().FullName, GetWebResourceUrl("cf-wp.js"));

            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.GetType().FullName + "r"))
            {
                int lang = this.Language;

                // Picks a script localized by Language. For example, 1036 gives "cf-wp_1036.js"
                // when that resource is embedded, and otherwise "cf-wp_1033.js". 1033 is never
                // checked.
                string res = "cf-wp_" + lang + ".js";

                if (lang != 1033 && !GalreTo.Runtime.SharePoint.Resources.SR.ExistWebResource("GalreTo.Runtime.SharePoint.Resources." + res))
                    res = "cf-wp_1033.js";

                this.Page.ClientScript.RegisterClientScriptInclude(this.GetType().FullName + "r", GetWebResourceUrl(res));
            }

            if (Project.Configuration.PageTraces)
            {
                this.Page.Trace.IsEnabled = true;
            }

            this.Page.MaintainScrollPositionOnPostBack = true;

            if ((this.WebPartManager != null))
            {
                // Activating validates the connections, and WebPartsConnected copies the entity
                // type between the connected parts.
                WebPartManager.ConnectionsActivating += new EventHandler(OnWebPartManagerConnectionsActivating);
                WebPartManager.ConnectionsActivated += new EventHandler(OnWebPartManagerConnectionsActivated);
                WebPartManager.WebPartsConnected += new WebPartConnectionsEventHandler(OnWebPartManagerWebPartsConnected);
            }

            if (this.Page.Header != null)
            {
                HtmlLink link = new HtmlLink();
                // Adds the project's stylesheet to the page head for each part instance.
                link.Href = this.Project.Configuration.CssPath;
                link.Attributes.Add("type", "text/css");
                link.Attributes.Add("rel", "stylesheet");
                this.Page.Header.Controls.Add(link);
            }
        }

        protected virtual bool IsEntityConfigurable
        {
            get
            {
                // When true and this part has an entity, a new connection pushes this part's
                // entity to the other part instead of pulling the other's.
                return false;
            }
        }

		void OnWebPartManagerWebPartsConnected(object sender, WebPartConnectionsEventArgs e)
		{
            GalreToEntityDescriptor entity = null;
            EntityPart part = null;

            if (e.Provider == this)
            {
                part = e.Consumer as EntityPart;
            }
            else if (e.Consumer == this)
            {
                part = e.Provider as EntityPart;
            }
            if (part == null)
                return;

            EntityPart clientPart = null;

            // Chooses the side that receives the entity. A non-configurable part, or one without
            // an entity, takes the other part's entity. Otherwise the other part takes this one's.
            if (!this.IsEntityConfigurable || this.InternalEntity == null )
            {
                clientPart = this;
                entity = part.InternalEntity;
            }
            else
            {
                clientPart = part;
                entity = this.InternalEntity;
            }
            if (entity != null)
            {
                // save the entity class full name in the role part !
                clientPart._entity = entity;
                clientPart.EntityClrFullTypeName = _entity.EntityType.FullName;
                clientPart.Save();
            }
		}

		void OnWebPartManagerConnectionsActivated(object sender, EventArgs e)
		{
			// Exceptions from the overridable hook are recorded rather than thrown.
			SetLanguage();
			try
			{
				try
				{
					OnWebPartManagerConnectionsActivated();
				}
				catch (Exception ex)
				{
					this._exceptions.Add(ex);
				}
			}
			finally
			{
				this.ResetLanguage();
			}
		}

		protected virtual void OnWebPartManagerConnectionsActivated()
		{
		}

		protected virtual void OnWebPartManagerConnectionsActivating(object sender, EventArgs e)
		{
			CheckConnections();
		}

		/// <summary>
		/// Check all the connections of the entity part as a consumer.
		/// </summary>
		protected virtual void CheckConnections()
		{
			// Runs only when this part resolves an entity. Each provider that isn't an EntityPart
			// adds a notEntityPart message.
			if ((Entity != null) && (WebPartManager != null))
			{
				foreach (WebPartConnection con in WebPartManager.Connections)
				{
					if (con.Consumer == this)
					{
						EntityPart part = con.Provider as EntityPart;
						if (part == null)
						{
							AddMessage(Resources.SR.GetString("notEntityPart"));
							continue;
						}

						CheckConnection(part);
					}
				}
			}
		}

		protected virtual void CheckConnection(EntityPart entityPart)
		{
			if (entityPart.Entity != null)
			{
				// Descriptors are compared by reference, and the message names both entity types.
				if (entityPart.Entity != Entity)
					this.AddMessage(Resources.SR.GetString("wrongEntity", this.Entity.EntityType.FullName, entityPart.Entity.EntityType.FullName));
			}
		}

		#endregion

		#region IVersioningPersonalizable Members

		void IVersioningPersonalizable.Load(System.Collections.IDictionary unknownProperties)
		{
			// Unknown persisted properties are enumerated and not kept.
			foreach (System.Collections.DictionaryEntry entry in unknownProperties)
			{
			}
		}

		#endregion

		#region ITrackingPersonalizable Members

		void ITrackingPersonalizable.BeginLoad()
		{
			// Brackets personalization loading. The EntityClrFullTypeName setter checks this flag.
			this._loadingProperties = true;
		}

		void ITrackingPersonalizable.BeginSave()
		{
			this._savingProperties = true;
		}

		protected bool IsLoadingProperties
		{
			get { return this._loadingProperties; }
		}

		protected bool IsSavingProperties
		{
			get { return this._savingProperties; }
		}

		void ITrackingPersonalizable.EndLoad()
		{
			this._loadingProperties = false;
		}

		void ITrackingPersonalizable.EndSave()
		{
			this._savingProperties = false;
		}

		bool ITrackingPersonalizable.TracksChanges
		{
			// Tells the framework that this part receives the Begin/End load and save calls above.
			get { return true; }
		}

		#endregion

		[NonSerialized]
		private Microsoft.SharePoint.WebPartPages.MenuItem _debugInfoMenuItem;

		protected virtual void AddDebugInfoToMenu()
		{
			// Enabled unless appSettings "EntityPart.AddWebPartInformation" says otherwise,
			// because a missing value counts as true.
			if (!ConvertUtilities.ToBoolean(ConfigurationManager.AppSettings["EntityPart.AddWebPartInformation"], true))
				return;

			StringBuilder sb = new StringBuilder();

			this.AddDebugInfo(sb);

			_debugInfoMenuItem = SharePointUtilities.AddWebPartMenuItem(this, "WebPart Information", sb.ToString());
		}

		protected Microsoft.SharePoint.WebPartPages.MenuItem DebugInfoMenuItem
		{
			get { return _debugInfoMenuItem; }
		}

		protected virtual void AddDebugInfo(StringBuilder sb)
		{
			string roles;

			// A failure while listing roles is swallowed and shows an empty roles value.
			try
			{
                roles = GalreTo.Runtime.Utilities.ConvertUtilities.Concatenate(EntityPartAuthorization.GetAllRoles(false), ",");
			}
			catch
			{
				roles = null;
			}

			sb.AppendLine("SharePoint Roles: " + roles);

			// The rights letters map to UserCanCreate, UserCanRead, UserCanWrite (U) and
			// UserCanDelete.
			sb.AppendLine("User Identity:" + (SPContext.Current.Web.CurrentUser != null ? SPContext.Current.Web.CurrentUser.Name : null) + ", with Rights C:" + this.UserCanCreate + " R:" + this.UserCanRead + " U:" + this.UserCanWrite + " D:" + this.UserCanDelete);

			sb.AppendLine("User Roles:" + (SPContext.Current.Web.CurrentUser != null ? GalreTo.Runtime.Utilities.ConvertUtilities.Concatenate(EntityPartAuthorization.GetRoles(SPContext.Current.Web.CurrentUser), ",") : null));

			sb.AppendLine("WebPart " + this.GetType().AssemblyQualifiedName);

			sb.AppendLine("WebPart StorageKey:" + this.StorageKey + ", Lcid:" + this.Lcid);
			sb.AppendLine("WebPart EntityClrFullTypeName:" + this.EntityClrFullTypeName + ", Entity:" + (this.Entity != null ? this.Entity.EntityType.FullName : null));

			StringBuilder prov = new StringBuilder();
			StringBuilder cons = new StringBuilder();
			// Lists the providers this part consumes and the consumers it feeds, each as the type
			// name with its title.
			if (this.WebPartManager != null)
			{
                foreach (System.Web.UI.WebControls.WebParts.WebPartConnection con in this.WebPartManager.Connections)
				{
					if (con.Consumer == this)
					{
						if (cons.Length > 0)
							cons.Append(", ");
						cons.Append("[");
						cons.Append(con.Provider.GetType().Name);
						cons.Append(" (");
						cons.Append(con.Provider.Title);
						cons.Append(")]");
					}
					else if (con.Provider == this)
					{
						if (prov.Length > 0)
							prov.Append(", ");
						prov.Append("[");
						prov.Append(con.Consumer.GetType().Name);
						prov.Append(" (");
						prov.Append(con.Consumer.Title);
						prov.Append(")]");
					}
				}
			}
			if (cons.Length > 0)
			{
				sb.AppendLine("Connection as consumer: " + cons.ToString());
			}
			if (prov.Length > 0)
			{

				sb.AppendLine("Connection as provider: " + prov.ToString());
			}

		}

		protected virtual void RenderEditPartLink(HtmlTextWriter writer)
		{
			System.Web.UI.WebControls.WebParts.WebPart part = this;
			// Builds a javascript link that opens the tool pane in edit display mode for this
			// part's ID. NoEncode keeps the script unencoded in the href, while the link text is
			// HTML-encoded.
			string javascriptEnabled = "javascript:MSOTlPn_ShowToolPane2Wrapper('" + System.Web.UI.WebControls.WebParts.WebPartManager.EditDisplayMode.Name + "', '129', '" + part.ID + "')";

			writer.RenderBeginTag(HtmlTextWriterTag.Nobr);
			writer.AddAttribute(HtmlTextWriterAttribute.Href, SPHttpUtility.NoEncode(javascriptEnabled), false);
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.Write(HttpUtility.HtmlEncode(GalreTo.Runtime.SharePoint.Resources.SR.GetString("openToolPane")));
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		#region IProjectObject Members

        /// <summary>
        /// Gets the Entity project descriptor.
        /// </summary>
        /// <value>
        /// The GalreTo Entities project descriptor.
        /// </value>
        public abstract GalreToProjectDescriptor Project { get; }

		#endregion
	}
}
