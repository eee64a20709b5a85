/*
 * Maps type names to a model type name by regular expression, using the type and expression
 * attributes of the hint's XML element, which are read lazily and cached. GetAutoTypeName tests a
 * name against Expression and returns TypeName on a match, and IsConfigured asks every such hint
 * in a project the same question. WriteDefaultAutoPropertyTypeNames fills a hint collection with a
 * fixed set of these hints while project events are disabled. DisplayName joins the hint type,
 * model index, type and expression, and IsEquivalent compares hints by that string.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using SytaRa.License;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Resources;

namespace GalreTo.Model
{
	public sealed class AutoPropertyTypeNameHint : Hint
	{
		/// <summary>
		/// Cache for TypeName; once it is filled, later edits to the type attribute in the XML are
		/// not seen.
		/// </summary>
		private string type;
		/// <summary>
		/// Cache for Expression, filled on the first read or by the setter, which writes the
		/// attribute and this field together so they agree.
		/// </summary>
		private string expression;
        private int modelIndex;

        internal AutoPropertyTypeNameHint(Node parent, int index, XmlElement element)
			: base(parent, index, element)
		{
		}

        /// <summary>
        /// Post-increment hands out 0, 1, 2 and so on, in call order.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            return modelIndex++;
        }

        /// <summary>
        /// The comparison uses the full DisplayName, so two hints with the same type and expression
        /// but different model indexes are not equivalent. A null or other kind of node gives
        /// false.
        /// </summary>
        public override bool IsEquivalent(Node node)
		{
			AutoPropertyTypeNameHint autoSqlType = node as AutoPropertyTypeNameHint;

			if (autoSqlType == null)
				return false;

			return (DisplayName == autoSqlType.DisplayName);
		}

		/// <summary>
		/// Each read catches any exception from TypeName or Expression, so a hint with a missing
		/// attribute still gets a name, with Node.UndefinedName in that slot.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				string typeName;
				
				try
				{
					typeName = this.TypeName;
				}
				catch
				{
					typeName = Node.UndefinedName;
				}

				string expression;
				
				try
				{
					expression = this.Expression;
				}
				catch
				{
					expression = Node.UndefinedName;
				}

				// The three separators come from resources, so only the order of the parts is
				// fixed here.
				return this.HintType.ToString() + SR.HintsSeparator0 + this.ModelIndex.ToString() + SR.HintsSeparator1 + typeName + SR.HintsSeparator2 + expression;
			}
		}

		[ModelValue(AlwaysWrite = true), Category("Model")]
		public string TypeName
		{
			get
			{
				// The XML is read only while the cache is empty and the node is attached, and a
				// detached node with nothing cached returns null. A missing attribute goes to
				// Project.Throw; if that call returns, null is returned and the next read tries
				// again.
				if (this.type == null && IsDetached == false)
				{
					this.type = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, @"type", (string)null), true);

					if (this.type == null)
						Project.Throw(this.Project, new CodeFluentException(this, MessageResource.MissingNameError(@"type", Node.GetElementXml(this.Element))));
				}

				return this.type;
			}
		}

		/// <summary>
		/// Returns true at the first AutoPropertyTypeNameHint that maps the name and ignores other
		/// hint kinds. An empty list gives false, and a null typeName returns false without
		/// throwing when the project has no hint of this kind.
		/// </summary>
		internal static bool IsConfigured(Project project, string typeName)
		{
			foreach (Hint hint in project.Hints)
			{
				AutoPropertyTypeNameHint autoTypeName = hint as AutoPropertyTypeNameHint;

				if (autoTypeName != null)
				{
					if (autoTypeName.GetAutoTypeName(typeName) != null)
						return true;
				}
			}

			return false;
		}

		[ModelValue(AlwaysWrite = true), Category("Model")]
		public string Expression
		{
			get
			{
				// Same lazy read as TypeName, but a value assigned through the setter is cached,
				// so later reads return it without touching the XML.
				if (this.expression == null && IsDetached == false)
				{
					this.expression = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, @"expression", (string)null), true);

					if (this.expression == null)
						Project.Throw(this.Project, new CodeFluentException(this, MessageResource.MissingNameError(@"expression", Node.GetElementXml(this.Element))));
				}

				return this.expression;
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "expression", value);
				this.expression = value;
			}
		}

		/// <summary>
		/// Expression is used as a case-sensitive pattern with no anchors added. With ^[^ϙ]+ϙint$,
		/// "idϙint" returns TypeName, while "idϙint16" and "idϙINT" return null.
		/// </summary>
		public string GetAutoTypeName(string typeName)
		{
			if (typeName == null)
				throw new ArgumentNullException(@"typeName");

			if (Regex.IsMatch(typeName, this.Expression, RegexOptions.None))
			{
				return TypeName;
			}

			return null;
		}

        /// <summary>
        /// Appends 19 hints with model indexes initialModelIndex through initialModelIndex + 18 and
        /// returns 19. For example, 5 gives indexes 5 to 23, so the caller's next free index is 24.
        /// </summary>
        internal static int WriteDefaultAutoPropertyTypeNames(Project project, HintCollection hints, int initialModelIndex)
        {
            // Events stay off while the hints are created and their attributes are set, and are
            // turned back on only after the IsAutoGenerated pass at the end.
            project.EventsController.Disable();

            int i = 0;

            // Each pattern needs at least one non-ϙ character, then a ϙ, then the suffix. Because
            // the prefix can't contain ϙ, "aϙdate" matches here, but "ϙdate" and "aϙbϙdate" do
            // not.
            AutoPropertyTypeNameHint autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            // FullName gives "System.DateTime", the same form as the literal "System.Single" used
            // further down.
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(System.DateTime).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙdate$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(System.DateTime).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙ(datetime2|datetimeoffset|smalldatetime|datetime2_0|datetime2_1)$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(System.DateTime).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙ(datetime)$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(System.DateTime).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙtime$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            // typeof(int).FullName is "System.Int32"; the int16, short, smallint, tinyint and
            // integer suffixes below map to it as well.
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(int).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙint$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(int).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙint16$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(int).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙshort$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(int).FullName);
            // With no trailing $, any suffix that begins with intn matches, not only intn itself.
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙintn");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(int).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙsmallint$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(int).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙtinyint$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(int).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙinteger$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", typeof(bool).FullName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙbit$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", @"System.Single");
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙfloat$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", @"System.Single");
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙreal$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", @"System.Single");
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙsingle$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", @"System.Single");
            // Also has no trailing $, so "aϙmoney" and "aϙmoneyx" both map to System.Single.
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙmoney");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", @"System.Double");
            // Without a trailing $, this matches every suffix that starts with n, such as
            // "aϙnumeric", except the Unicode text types nchar, nvarchar and ntext.
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙn(?!(var)?char|text)");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            // Stored in C# array syntax rather than as a framework full name like the other types.
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", @"byte[]");
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙbinary$");
            hints.Add(autoTypeName);

            autoTypeName = (AutoPropertyTypeNameHint)Hint.CreateHint(project, project, initialModelIndex + i++, HintType.AutoPropertyTypeName);
            XmlUtilities.SetAttribute(autoTypeName.Element, @"type", @"byte[]");
            XmlUtilities.SetAttribute(autoTypeName.Element, @"expression", @"^[^ϙ]+ϙvarbinary$");
            hints.Add(autoTypeName);

            // Marks every hint in the collection, including any that were already there before
            // this call, not only the ones just added.
            foreach (Hint hint in hints)
            {
                hint.IsAutoGenerated = true;
            }

            project.EventsController.Enable();

            return i;
        }
    }
}
