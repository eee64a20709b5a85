/*
 * Keeps the user's fonts-and-colors sets alongside the built-in ones and tracks which set is
 * current, as a configuration object read and written through its Serializable base. Current is a
 * lazily loaded shared instance. CurrentSet resolves CurrentSetName against AllSets, caches the
 * result and relays that set's PropertyChanged events with a "CurrentSet." prefix. Changing
 * CurrentSetName detaches from the cached set, so the next read resolves and subscribes again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Xml.Serialization;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;

namespace GalreTo.Modeler.Design
{
	[XmlType("fontsAndColorsOptions")]
	public class FontsAndColorsOptions : Serializable<FontsAndColorsOptions>, INotifyPropertyChanged
	{
		/// <summary>
		/// Internal so the options control can clear it and force Current to reload from
		/// configuration.
		/// </summary>
		internal static FontsAndColorsOptions _current;

		public static FontsAndColorsOptions Current
		{
			get
			{
				if (_current == null)
				{
					_current = DeserializeFromConfiguration();
				}

				return _current;
			}
		}

		/// <summary>
		/// Path of the file the options are read from and written to.
		/// </summary>
		public static new string ConfigurationFilePath
		{
			get { return Serializable<FontsAndColorsOptions>.ConfigurationFilePath; }
		}

		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		[Browsable(false)]
		[XmlIgnore]
		public bool RaisePropertyChangedEvents
		{
			get
			{
				return _raisePropertyChangedEvents;
			}
			set
			{
				if (_raisePropertyChangedEvents != value)
				{
					_raisePropertyChangedEvents = value;

					// Reading CurrentSet here resolves and caches it if needed, then passes the
					// flag down to that set.
					CurrentSet.RaisePropertyChangedEvents = _raisePropertyChangedEvents;
				}
			}
		}

		protected void OnPropertyChanged(string name)
		{
			OnPropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// While this is off, events from this object and those relayed from the current set
			// are dropped.
			if (!RaisePropertyChangedEvents)
			{
				return;
			}
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		#endregion

		public void AddSet(FontsAndColorsSet set)
		{
			if (set == null)
			{
				throw new ArgumentNullException("set");
			}

			// Names are compared ignoring case against AllSets, so a user set can't reuse a
			// built-in set's name either.
			if (AllSets.Any(s => String.Compare(s.Name, set.Name, StringComparison.OrdinalIgnoreCase) == 0))
			{
				throw new ArgumentException("There is already a set named '" + set.Name + "'", "set");
			}

			_sets.Add(set);
		}

		public void RemoveSet(FontsAndColorsSet set)
		{
			if (set == null)
			{
				throw new ArgumentNullException("set");
			}

			if (set.IsSystem)
			{
				throw new ArgumentException("Cannot delete a system set");
			}

			// Removes every user set whose name matches ignoring case, not only the given
			// instance.
			_sets.RemoveAll(s => String.Compare(s.Name, set.Name, StringComparison.OrdinalIgnoreCase) == 0);
		}

		#region Properties

		[Browsable(false)]
		public IEnumerable<FontsAndColorsSet> AllSets
		{
			get
			{
				// Built as a fresh list on each call, so callers can't change _sets. The three
				// built-in sets are added after the user sets, and the whole list is sorted by the
				// sets' own ordering.
				var list = new List<FontsAndColorsSet>(_sets);

				list.Add(FontsAndColorsSet.ClassDesignerStyle);
				list.Add(FontsAndColorsSet.BlendStyleStyle);
				list.Add(FontsAndColorsSet.MetroStyleStyle);

				list.Sort();

				return list;
			}
		}

		[Browsable(false)]
		public FontsAndColorsSet CurrentSet
		{
			get
			{
				if (_currentSet == null)
				{
					// This is the default when CurrentSetName is null or matches no set: the
					// Metro-style set in Visual Studio 2012 or later, otherwise the class designer
					// set.
					if (Project.IsRunningInVisualStudio2012OrHigher())
					{
						_currentSet = FontsAndColorsSet.MetroStyleStyle;
					}
					else
					{
						_currentSet = FontsAndColorsSet.ClassDesignerStyle;
					}

					foreach (var set in AllSets)
					{
						if (String.Compare(set.Name, CurrentSetName, StringComparison.OrdinalIgnoreCase) == 0)
						{
							_currentSet = set;
							break;
						}
					}

					// Subscribes once per resolution. The CurrentSetName setter unsubscribes
					// before clearing the cache, so handlers don't pile up.
					_currentSet.PropertyChanged += OnCurrentSetPropertyChanged;
				}

				return _currentSet;
			}
		}

		private void OnCurrentSetPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A set property named X is relayed as "CurrentSet.X", with the set itself as the
			// sender.
			OnPropertyChanged(sender, new PropertyChangedEventArgs("CurrentSet." + e.PropertyName));
		}

		#endregion

		#region CurrentSetName

		private string _currentSetName;
		private FontsAndColorsSet _currentSet;

		[GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Conceptual)]
		[Category("Surface Rendering")]
		[XmlAttribute("currentSetName")]
		[DisplayName("Current Set Name")]
		[Description("Defines the current fonts and colors set name.")]
		[DefaultValue(null)]
		public string CurrentSetName
		{
			get
			{
				return _currentSetName;
			}
			set
			{
				if (_currentSetName != value)
				{
					if (_currentSet != null)
					{
						_currentSet.PropertyChanged -= OnCurrentSetPropertyChanged;
					}
					_currentSet = null;

					_currentSetName = value;

					OnPropertyChanged("CurrentSetName");
				}
			}
		}

		#endregion

		#region Sets

		private List<FontsAndColorsSet> _sets = new List<FontsAndColorsSet>();
		private bool _raisePropertyChangedEvents = true;

		[Browsable(false)]
		[DefaultValue(null)]
		[Category("Surface Rendering")]
		[XmlArray("sets")]
		[Description("Defines a list of fonts and colors sets.")]
		[GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Logical)]
		public FontsAndColorsSet[] Sets
		{
			get
			{
				return _sets.ToArray();
			}
			// Used by XML deserialization; null becomes an empty list. The getter returns a copy,
			// so edits to the returned array don't reach _sets.
			set
			{
				if (value != null)
				{
					_sets = new List<FontsAndColorsSet>(value);
				}
				else
				{
					_sets = new List<FontsAndColorsSet>();
				}
			}
		}

		#endregion
	}
}
