using System;
using System.Runtime.InteropServices;

using EnvDTE;

namespace GalreTo.Modeler.Package.Automation
{
	/// <summary>
	/// Represents the Globals collection. The Globals collection object is used by add-ins to store data. The collection is accessible from the DTE. The data and objects stored in the Globals collection are scoped to the instance of the IDE only. 
	/// There is no facility for storing data between sessions in the Globals collection.
	/// </summary>
	[CLSCompliant(false)]
    [ComVisible(true)]
	public class CfxAutomationGlobals : Globals
	{
		internal CfxAutomationGlobals(CfxAutomationProject project)
		{
			this.Project = project;
		}

		/// <summary>
		/// Gets the CfxProject object.
		/// </summary>
		public CfxAutomationProject Project
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the top-level extensibility object.
		/// </summary>
		public DTE DTE
		{
			get { return this.Project.DTE; }
		}

		/// <summary>
		/// Gets the immediate parent object of a Globals object. For a Globals object, the parent object is the Project object.
		/// </summary>
		public object Parent
		{
			get { return this.Project; }
		}

		/// <summary>
		/// Gets variable names stored in the Globals object.
		/// </summary>
		public object VariableNames
		{
			// Nothing is ever stored, so there are no names to list and null is returned.
			get { return null; }
		}

		/// <summary>
		/// Returns true if variable exists.
		/// </summary>
		/// <param name="name">variable name</param>
		/// <returns>true if exists</returns>
		public bool get_VariableExists(string name)
		{
			// Always false, since the setter of the indexer keeps no value.
			return false;
		}

		/// <summary>
		/// Returns true if variable persists across sessions.
		/// </summary>
		/// <param name="name">variable name</param>
		/// <returns>true if persists</returns>
		public bool get_VariablePersists(string name)
		{
			// Nothing persists, in line with the store keeping nothing at all.
			return false;
		}

		/// <summary>
		/// Changes the persistence setting of the variable.
		/// </summary>
		///<param name="variableName">variable name</param>
		///<param name="pVal">new persistence setting</param>
		public void set_VariablePersists(string variableName, bool pVal)
		{
		}

		/// <summary>
		/// Gets or sets variable by name.
		/// </summary>
		public object this[string variableName]
		{
			// Every read returns null and every write is dropped, so a value set is never seen
			// again.
			get { return null; }
			set { }
		}

        /// <summary>
        /// The explicit interface members route to the indexer, so automation clients see the same
        /// empty behaviour.
        /// </summary>
        object EnvDTE.Globals.get_VariableValue(string variableName)
        {
            return this[variableName];
        }

        void EnvDTE.Globals.set_VariableValue(string variableName, object value)
        {
            this[variableName] = value;
        }
	}
}
