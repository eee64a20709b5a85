/*
 * Holds the Command children of a model node and creates new commands that sort after existing
 * ones and carry a name not already used in the collection.
 */
using System;
using GalreTo.Model.Common;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Resources;

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Defines a collection of <see cref="Command"/> objects.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class CommandCollection : ChildNodeCollection<Command>
    {
        #region Ctors

        internal CommandCollection(Node parent) :
            base(parent)
        {
        }

        /// <summary>
        /// The empty clone has no parent node.
        /// </summary>
        protected override SortableBindingCollection<Command, string> CloneEmptyCollection()
        {
            return new CommandCollection(null);
        }

        #endregion

        public Command AddNewCommand()
        {
            // Starts at zero so an empty collection gives the new command sort order 0; with
            // existing orders 0 and 3, the loop yields 4.
            int sortOrder = 0;
            List<string> knownNames = new List<string>();
            foreach (Command command in this)
            {
                if (command.SortOrder >= sortOrder)
                    sortOrder = command.SortOrder + 1;
                if (command.Name != null)
                    knownNames.Add(command.Name);
            }
            Command newCommand = new Command();
            newCommand.SortOrder = sortOrder;
            // Existing names are compared ignoring case, so a new name never differs from one only
            // by letter case.
            newCommand.Name = ConvertUtilities.GetUniqueName(knownNames, CodeResources.New, StringComparison.OrdinalIgnoreCase);
            this.Add(newCommand);
            return newCommand;
        }
    }
}
