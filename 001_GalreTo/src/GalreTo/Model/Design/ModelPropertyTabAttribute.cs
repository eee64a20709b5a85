/*
 * Chooses which property grid tabs model components get: an advanced tab and a patterns tab, with
 * a debug tab between them when ShowDebugProperties is true. The flag comes from the application
 * setting named after this attribute's full type name plus ".ShowDebugProperties", defaulting to
 * false. It is read once and cached, and the setter overrides the cache.
 */
using System;
using System.ComponentModel;
using System.Configuration;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
	public class ModelPropertyTabAttribute : PropertyTabAttribute
	{
		public ModelPropertyTabAttribute()
		{
			// The flag is checked each time an attribute is constructed, so setting it affects
			// only attributes created afterwards.
			if (ShowDebugProperties)
				InitializeArrays(new Type[] {
					typeof(AdvancedPropertyTab), 
                    typeof(DebugPropertyTab),
                    typeof(PatternsPropertyTab)}, 
                    new PropertyTabScope[] { 
                    PropertyTabScope.Component, 
                    PropertyTabScope.Component,
                    PropertyTabScope.Component});
			else
				InitializeArrays(new Type[] { typeof(AdvancedPropertyTab), 
                    typeof(PatternsPropertyTab) }, 
                    new PropertyTabScope[] { PropertyTabScope.Component, PropertyTabScope.Component });
		}

		/// <summary>
		/// -1 means the setting has not been read yet; 0 and 1 cache false and true.
		/// </summary>
		private static int _showDebugProperties = -1;

		public static bool ShowDebugProperties
		{
			get
			{
				if (_showDebugProperties < 0)
				{
					bool defaultValue = false;
					_showDebugProperties = ConvertUtilities.ToBoolean(ConfigurationManager.AppSettings[typeof(ModelPropertyTabAttribute).FullName + ".ShowDebugProperties"], defaultValue) ? 1 : 0;
				}
				return _showDebugProperties > 0;
			}
			set
			{
				_showDebugProperties = value ? 1 : 0;
			}
		}
	}

}
