/*
 * Shows a project's model as a tree in the left half of a split container, and shows the selected
 * node's tag in the right half, either in a property grid or in a read-only style multiline text
 * box. Setting Project clears the tree and rebuilds it through LoadTreeView, which walks
 * namespaces, resources, rules, references, patterns, producers, database objects, stores,
 * applications and forms through a family of Add methods. Every added node goes through one
 * AddNode overload that creates the TreeNode, sets its image and stores the model object in Tag,
 * with GetName deriving the text. Select and GetTreeNode later find a node again by matching a
 * model node against those tags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Model.UI;
using GalreTo.Runtime.Design;
using System.Xml.XPath;
using System.Reflection;
using GalreTo.Model.Design;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Code;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
	public class InferredModelControl : UserControl, IProjectNode
	{
		public InferredModelControl()
		{
			// InitializeComponent must run first because it creates treeViewModel and
			// splitContainer1, which the following lines use. At construction _project is still
			// null, so LoadTreeView adds nothing and the tree fills only once Project is set.
			InitializeComponent();

			treeViewModel.ImageList = ImageLibrary.Images;

			// The grid is added to Panel2 after the designer's text box; both fill the panel, and
			// treeViewModel_AfterSelect toggles their Visible flags so only one shows at a time.
			_grid = new AdvancedPropertyGrid();
			_grid.Visible = false;
			_grid.Dock = DockStyle.Fill;

			splitContainer1.Panel2.Controls.Add(_grid);

			LoadTreeView();
		}

		/// <summary>
		/// Does nothing if no tree node carries the given model node as its tag; otherwise the
		/// node's ancestors are expanded so it is visible, then it is selected, which raises
		/// AfterSelect and updates the right panel.
		/// </summary>
		public void Select(Node modelNode)
		{
			TreeNode node = GetTreeNode(modelNode);

			if (node == null)
				return;

			node.EnsureVisible();

			treeViewModel.SelectedNode = node;
		}

		/// <summary>
		/// Searches each root in turn and returns the first match, so if the same model node was
		/// added at several places (an entity under Model and under Stores, for example) the
		/// earliest one in tree order is returned.
		/// </summary>
		public TreeNode GetTreeNode(Node modelNode)
		{
			foreach (TreeNode node in treeViewModel.Nodes)
			{
				TreeNode n = GetTreeNode(node, modelNode);

				if (n != null)
					return n;
			}

			return null;
		}

		/// <summary>
		/// Depth-first, pre-order search: the node itself is tested before its children. modelNode
		/// must not be null, since Equals is called on it; folder nodes with a null tag are
		/// compared and simply fail to match.
		/// </summary>
		private static TreeNode GetTreeNode(TreeNode node, Node modelNode)
		{
			if (modelNode.Equals(node.Tag))
				return node;

			foreach (TreeNode child in node.Nodes)
			{
				TreeNode n = GetTreeNode(child, modelNode);

				if (n != null)
					return n;
			}

			return null;
		}

		/// <summary>
		/// The project whose model the tree shows; null means an empty tree. Only the Project
		/// setter changes it.
		/// </summary>
		private Project _project;
		/// <summary>
		/// Created in code, not by the designer, and shown only when the selected node's tag is a
		/// non-string object.
		/// </summary>
		private AdvancedPropertyGrid _grid;

		private TreeNode AddNode(string text, ImageLibraryIndex image, object tag)
		{
			return AddNode(null, text, image, tag);
		}

		private TreeNode AddNode(string text, ImageLibraryIndex image)
		{
			return AddNode(null, text, image);
		}

		/// <summary>
		/// The folder image is set by AddNode, which also copies it to SelectedImageIndex, so the
		/// override to FolderSelected must come after that call. Folder nodes carry no tag, so
		/// selecting one hides the right panel.
		/// </summary>
		private TreeNode AddFolderNode(TreeNode parent, string text)
		{
			TreeNode node = AddNode(parent, text, ImageLibraryIndex.Folder);
			node.SelectedImageIndex = (int) ImageLibraryIndex.FolderSelected;
			return node;
		}

		private TreeNode AddNode(TreeNode parent, string text, ImageLibraryIndex image)
		{
			return AddNode(parent, text, image, null);
		}

		private TreeNode AddNode(object obj)
		{
			return AddNode(null, obj);
		}

		private TreeNode AddNode(TreeNode parent, object obj)
		{
			// The node text comes from GetName and the image from ImageLibrary, both chosen from
			// the object's type; the object itself becomes the tag that the property grid and
			// GetTreeNode use.
			return AddNode(parent, GetName(obj), (ImageLibraryIndex) ImageLibrary.GetImageIndex(obj), obj);
		}

		/// <summary>
		/// A null parent puts the node at the root of the tree; otherwise it is appended after the
		/// parent's existing children, so the order of calls is the order shown.
		/// </summary>
		private TreeNode AddNode(TreeNode parent, string text, ImageLibraryIndex image, object tag)
		{
			TreeNode node;

			if (parent == null)
			{
				node = treeViewModel.Nodes.Add(text);
			}
			else
			{
				node = parent.Nodes.Add(text);
			}

			node.ImageIndex = (int) image;
			node.SelectedImageIndex = node.ImageIndex;
			node.Tag = tag;

			return node;
		}

		/// <summary>
		/// Root nodes, in order: Business Object Layer (tagged with the project, holding Model,
		/// Project Resources and Global Rules), References, Aspects, Producers, the database layer
		/// (tagged with the database, holding Tables, Views, Constraints, Procedures and Stores)
		/// and the UI layer. The nested braces only scope local variables; every call still runs in
		/// sequence.
		/// </summary>
		private void LoadTreeView()
		{
			if (_project == null)
				return;

			TreeNode node = AddNode("Business Object Layer", ImageLibraryIndex.CodeFluentProject, _project);

			TreeNode nodeModel = AddNode(node, "Model", ImageLibraryIndex.CKBiz);
			AddNamespaces(_project.RootNamespaces, nodeModel);

			TreeNode nodeResources = AddNode(node, "Project Resources", ImageLibraryIndex.ProjectResources);
			AddResources(nodeResources);

			TreeNode nodeRules = AddNode(node, "Global Rules", ImageLibraryIndex.CodeFluentRule);
			foreach (Rule rl in _project.Rules)
				AddRule(nodeRules, rl);

			{
				// This and the following group nodes use the overload with no parent, so they
				// become root nodes beside Business Object Layer rather than its children.
				TreeNode nodeRefs = AddNode("References", ImageLibraryIndex.Assembly);

				foreach (Reference r in _project.References)
					AddReference(nodeRefs, r);

				TreeNode nodePatterns = AddNode("Aspects", ImageLibraryIndex.Fragment);
				foreach (Pattern p in _project.Patterns)
					AddPattern(nodePatterns, p);
				{
					TreeNode nodeProducers = AddNode("Producers", ImageLibraryIndex.CodeFluentProducer);

					foreach (Producer p in _project.Producers)
						AddProducer(nodeProducers, p);
					{
						TreeNode nodeDatabase = AddNode("Platform-Independent Database Layer", ImageLibraryIndex.Database, _project.Database);

						{
							TreeNode nodeTables = AddNode(nodeDatabase, "Tables", ImageLibraryIndex.CodeFluentTable);
							AddTables(nodeTables);
							{
								TreeNode nodeViews = AddNode(nodeDatabase, "Views", ImageLibraryIndex.StaticData);
								AddViews(nodeViews);
								{
									TreeNode nodeConst = AddNode(nodeDatabase, "Constraints", ImageLibraryIndex.CodeFluentColumn);
									AddConstraints(nodeConst);
									{
										TreeNode nodeProcs = AddNode(nodeDatabase, "Procedures", ImageLibraryIndex.Procedure);
										AddProcedures(nodeProcs);
										{
											TreeNode nodeStores = AddNode(nodeDatabase, "Stores", ImageLibraryIndex.DataFile);
											AddStores(nodeStores);
											{
												TreeNode nodeUI = AddNode("Platform-Independent UI Layer", ImageLibraryIndex.WindowsApplication);
												{
													{
														TreeNode nodeApps = AddNode(nodeUI, "Application Model", ImageLibraryIndex.CodeFluentApplication);
														AddApplications(nodeApps);
														{
															TreeNode nodeForms = AddNode(nodeUI, "Forms Model", ImageLibraryIndex.FormsDesigner);
															AddForms(nodeForms);
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		private void AddForms(TreeNode node)
		{
			// Unlike AddNamespaces, this view lists only entities that have forms, under the same
			// namespace structure.
			AddNamespacesForms(_project.RootNamespaces, node);
		}

		private void AddNamespacesForms(IEnumerable<Namespace> namespaces, TreeNode node)
		{
			foreach (Namespace nspc in namespaces)
			{
				// A node is added for every namespace even when none of its types has forms, so
				// empty namespace branches can appear.
				TreeNode n = AddNode(node, nspc);
				// Child namespaces are added before the namespace's own types, so sub-namespace
				// nodes appear above type nodes.
				AddNamespacesForms(nspc.ChildNamespaces, n);

				List<BaseType> types = new List<BaseType>(nspc.Types);
				types.Sort(new BaseTypeComparer());

				foreach (BaseType type in types)
				{
					if (type.NodeType != NodeType.Entity)
						continue;

					Entity ent = (Entity) type;

					// Entities without their own forms are skipped entirely, so forms attached
					// only to their methods are not listed here either.
					if (ent.Forms.Count == 0)
						continue;

					TreeNode nodeEntity = AddNode(n, type);
					TreeNode nodeForms = AddFolderNode(nodeEntity, "Forms");

					foreach (GalreTo.Model.UI.Form form in ent.Forms)
						AddForm(nodeForms, form);

					// Method forms are collected first so that the Methods With Forms folder is
					// created only when at least one exists; for example, two methods with one
					// form each give a folder holding two forms.
					List<GalreTo.Model.UI.Form> memberForms = new List<GalreTo.Model.UI.Form>();
					foreach (Method m in ent.Methods)
						foreach (GalreTo.Model.UI.Form form in m.Forms)
							memberForms.Add(form);

					if (memberForms.Count > 0)
					{
						TreeNode nodeMemberForms = AddFolderNode(nodeEntity, "Methods With Forms");

						foreach (GalreTo.Model.UI.Form form in memberForms)
							AddForm(nodeMemberForms, form);
					}
				}
			}
		}

		/// <summary>
		/// Forms, tabs, columns and fields each get a Resources folder for their messages followed
		/// by a folder of their children, down to renderers, which are leaves.
		/// </summary>
		private void AddForm(TreeNode node, GalreTo.Model.UI.Form form)
		{
			TreeNode n = AddNode(node, form);

			AddMessages(n, form);

			TreeNode nodeTabs = AddFolderNode(n, "Tabs");

			foreach (Tab tab in form.Tabs)
				AddTab(nodeTabs, tab);
		}

		private void AddTab(TreeNode node, Tab tab)
		{
			TreeNode n = AddNode(node, tab);

			AddMessages(n, tab);

			TreeNode nodeCols = AddFolderNode(n, "Columns");

			foreach (GalreTo.Model.UI.Column col in tab.Columns)
				AddColumn(nodeCols, col);
		}

		private void AddColumn(TreeNode node, GalreTo.Model.UI.Column col)
		{
			TreeNode n = AddNode(node, col);

			AddMessages(n, col);

			TreeNode nodeFlds = AddFolderNode(n, "Fields");

			foreach (Field fld in col.Fields)
				AddField(nodeFlds, fld);
		}

		private void AddField(TreeNode node, Field field)
		{
			TreeNode n = AddNode(node, field);

			AddMessages(n, field);

			TreeNode nodeRenderers = AddFolderNode(n, "Renderers");

			foreach (Renderer renderer in field.Renderers)
				AddRenderer(nodeRenderers, renderer);
		}

		private void AddRenderer(TreeNode node, Renderer renderer)
		{
			AddNode(node, renderer);
		}

		/// <summary>
		/// Each application gets three folders, created even when the matching collection is empty.
		/// </summary>
		private void AddApplications(TreeNode node)
		{
			foreach (GalreTo.Model.UI.Application app in _project.Applications)
			{
				TreeNode nodeApp = AddNode(node, app);

				TreeNode nodeSheets = AddFolderNode(nodeApp, "StyleSheets");
				foreach (Stylesheet ss in app.Stylesheets)
					AddNode(nodeSheets, ss);

				TreeNode nodeCultures = AddFolderNode(nodeApp, "Cultures");
				foreach (Culture c in app.Cultures)
					AddNode(nodeCultures, c);

				TreeNode nodeDefs = AddFolderNode(nodeApp, "Control Definitions");
				foreach (ControlDefinition df in app.ControlDefinitions)
					AddNode(nodeDefs, df);
			}
		}

		/// <summary>
		/// Entities listed here are the same objects that appear under Model, so GetTreeNode
		/// returns the Model occurrence first.
		/// </summary>
		private void AddStores(TreeNode node)
		{
			foreach (Store store in _project.Stores)
			{
				TreeNode nodeStore = AddNode(node, store);

				TreeNode nodeSchemas = AddFolderNode(nodeStore, "Schemas");
				foreach (Schema s in store.Schemas)
					AddNode(nodeSchemas, s);

				TreeNode nodeEntities = AddFolderNode(nodeStore, "Entities");
				foreach (Entity e in store.Entities)
					AddNode(nodeEntities, e);
			}
		}
		/// <summary>
		/// Table procedures go through AddProcedure, so they also get Body and Parameters folders,
		/// while columns and constraints are leaves.
		/// </summary>
		private void AddTables(TreeNode node)
		{
			foreach (Table table in _project.Database.Tables)
			{
				TreeNode nodeTable = AddNode(node, table);

				TreeNode nodeCols = AddFolderNode(nodeTable, "Columns");
				foreach (GalreTo.Model.Persistence.Column col in table.Columns)
					AddNode(nodeCols, col);

				TreeNode nodeConsts = AddFolderNode(nodeTable, "Constraints");
				foreach (Constraint cons in table.Constraints)
					AddNode(nodeConsts, cons);

				TreeNode nodeProcs = AddFolderNode(nodeTable, "Procedures");
				foreach (Procedure p in table.Procedures)
					AddProcedure(nodeProcs, p);
			}
		}

		private void AddViews(TreeNode node)
		{
			foreach (GalreTo.Model.Persistence.View view in _project.Database.Views)
			{
				TreeNode nodeView = AddNode(node, view);

				TreeNode nodeCols = AddFolderNode(nodeView, "Columns");
				foreach (GalreTo.Model.Persistence.Column col in view.Columns)
					AddNode(nodeCols, col);

				TreeNode nodeConsts = AddFolderNode(nodeView, "Constraints");
				foreach (Constraint cons in view.Constraints)
					AddNode(nodeConsts, cons);
			}
		}

		private void AddColumn(TreeNode node, GalreTo.Model.Persistence.Column col)
		{
			AddNode(node, col);
		}

		private void AddConstraints(TreeNode node)
		{
			foreach (Constraint cons in _project.Database.Constraints)
				AddNode(node, cons);
		}

		/// <summary>
		/// The copy is sorted with the default ordering of Procedure, so the project's own
		/// collection keeps its order.
		/// </summary>
		private void AddProcedures(TreeNode node)
		{
			List<Procedure> list = new List<Procedure>(_project.Database.Procedures);
			list.Sort();

			foreach (Procedure proc in list)
			{
				AddProcedure(node, proc);
			}
		}

		/// <summary>
		/// Orders by schema, with schema-less procedures after all others; procedures in the same
		/// schema are ordered by name. For example, a procedure in schema "dbo" against one with a
		/// null schema returns -1, so "dbo" comes first.
		/// </summary>
		private class ProcComparer : IComparer<Procedure>
		{
			#region IComparer<Procedure> Members

			public int Compare (Procedure x, Procedure y)
			{
				// The == on two strings compares their values, so two null schemas or two equal
				// schema names fall to the name comparison.
				if (x.Package.Schema == y.Package.Schema)
				{
					return x.Name.CompareTo (y.Name);
				}
				else if (x.Package.Schema == null)
				{
					if (y.Package.Schema == null)
					{
						return x.Name.CompareTo (y.Name);
					}
					else
					{
						return 1;
					}
				}
				else if (y.Package.Schema == null)
				{
					return -1;
				}
				else
				{
					return x.Package.Schema.CompareTo (y.Package.Schema);
				}
			}

			#endregion
		}

		/// <summary>
		/// The procedure body is shown as text, not as an object: the Body folder's tag is its
		/// display string, so selecting it shows the text box instead of the grid.
		/// </summary>
		private TreeNode AddProcedure(TreeNode node, Procedure proc)
		{
			TreeNode nodeProc = AddNode(node, proc);

			TreeNode nodePbody = AddFolderNode(nodeProc, "Body");
			// The folder image set by AddFolderNode is replaced here, including the FolderSelected
			// index, so the body node looks like a statement.
			nodePbody.ImageIndex = (int) ImageLibraryIndex.Statement;
			nodePbody.SelectedImageIndex = nodePbody.ImageIndex;

			// With no body the tag stays null, and selecting the node hides both right-hand views.
			if (proc.Body != null)
				nodePbody.Tag = proc.Body.GetDisplayName(0);

			TreeNode nodeParams = AddFolderNode(nodeProc, "Parameters");
			foreach (Parameter param in proc.Parameters)
				AddNode(nodeParams, param);

			return nodeProc;
		}

		/// <summary>
		/// The statement name is passed as the object, so it becomes the node's tag and selecting
		/// the node shows that name in the text box.
		/// </summary>
		private TreeNode AddProcedureStatement(TreeNode node, ProcedureStatement block)
		{
			return AddNode(node, block.Name);
		}

		private void AddNamespaces(IEnumerable<Namespace> namespaces, TreeNode node)
		{
			foreach (Namespace nspc in namespaces)
			{
				TreeNode n = AddNode(node, nspc);

				AddNamespaces(nspc.ChildNamespaces, n);

				// A sorted copy is used so the namespace's own collection is not reordered.
				List<BaseType> types = new List<BaseType>(nspc.Types);
				types.Sort(new BaseTypeComparer());

				foreach (BaseType type in types)
				{
					// Only entities and enumerations get nodes; any other kind of type in the
					// namespace is left out of the tree.
					Entity ent = type as Entity;
					if (ent != null)
					{
						AddEntity(n, ent);
					}
					else
					{
						Enumeration enm = type as Enumeration;

						if (enm != null)
							AddEnumeration(n, enm);
					}
				}
			}
		}

		private TreeNode AddInstance(TreeNode node, Instance instance)
		{
			TreeNode nodeCst = AddNode(node, instance);

			TreeNode nodeValues = AddFolderNode(nodeCst, "Values");
			foreach (InstanceValue v in instance.Values)
				AddNode(nodeValues, v);

			return nodeCst;
		}

		private TreeNode AddMethod(TreeNode node, Method method)
		{
			TreeNode nodeMethod = AddNode(node, method);

			TreeNode nodeParams = AddFolderNode(nodeMethod, "Parameters");
			foreach (MethodParameter param in method.Parameters)
				AddNode(nodeParams, param);

			TreeNode nodeForms = AddFolderNode(nodeMethod, "Forms");
			foreach (GalreTo.Model.UI.Form form in method.Forms)
				AddForm(nodeForms, form);

			TreeNode nodeRules = AddFolderNode(nodeMethod, "Rules");
			foreach (Rule r in method.Rules)
				AddRule(nodeRules, r);

			return nodeMethod;
		}

		private TreeNode AddEntity(TreeNode node, Entity entity)
		{
			TreeNode nodeEntity = AddNode(node, entity);
			AddAttributes(nodeEntity, entity);

			TreeNode nodeForms = AddFolderNode(nodeEntity, "Forms");
			foreach (GalreTo.Model.UI.Form form in entity.Forms)
				AddForm(nodeForms, form);

			TreeNode nodeInstances = AddFolderNode(nodeEntity, "Instances");
			foreach (Instance cst in entity.Instances)
				AddInstance(nodeInstances, cst);

			TreeNode nodeMethods = AddFolderNode(nodeEntity, "Methods");
			// Constructors are left out of the Methods folder; every other method gets its own
			// parameters, forms and rules.
			foreach (Method method in entity.Methods)
			{
				if (method.MethodType == MethodType.Constructor)
					continue;

				AddMethod(nodeMethods, method);
			}

			AddMessages(nodeEntity, entity);

			TreeNode nodeProps = AddFolderNode(nodeEntity, "Properties");
			foreach (Property prop in entity.Properties)
				AddProperty(nodeProps, prop);

			TreeNode nodeRelations = AddFolderNode(nodeEntity, "Relations");
			foreach (Relation rel in entity.Relations)
				AddRelation(nodeRelations, rel);

			TreeNode nodeRenderers = AddFolderNode(nodeEntity, "Renderers");
			foreach (Renderer renderer in entity.Renderers)
				AddRenderer(nodeRenderers, renderer);

			TreeNode nodeRules = AddFolderNode(nodeEntity, "Rules");
			foreach (Rule r in entity.Rules)
				AddRule(nodeRules, r);

			TreeNode nodeViews = AddFolderNode(nodeEntity, "Views");
			foreach (GalreTo.Model.View v in entity.Views)
				AddView(nodeViews, v);

			return nodeEntity;
		}

		private TreeNode AddRelation(TreeNode node, Relation relation)
		{
			TreeNode nodeRelation = AddNode(node, relation);

			TreeNode nodeConstraints = AddFolderNode(nodeRelation, "Constraints");
			foreach (Constraint c in relation.Constraints)
				AddNode(nodeConstraints, c);

			return nodeRelation;
		}

		private TreeNode AddBody(TreeNode node, Body body)
		{
			return AddNode(node, body);
		}

		private TreeNode AddView(TreeNode node, GalreTo.Model.View view)
		{
			TreeNode nodeView = AddNode(node, view);

			TreeNode nodeViewProperties = AddFolderNode(nodeView, "Properties");
			foreach (ViewProperty prop in view.Properties)
				AddNode(nodeViewProperties, prop);

			TreeNode nodeBodies = AddFolderNode(nodeView, "Bodies");
			foreach (Body body in view.Bodies)
				AddBody(nodeBodies, body);

			return nodeView;
		}

		/// <summary>
		/// Messages attached to a model node appear under a folder with this label, which is why
		/// the top-level Project Resources node is built from messages as well.
		/// </summary>
		private const string MessagesFolderName = "Resources";

		/// <summary>
		/// The folder is created even when the node has no messages, so every node passed here gets
		/// a Resources child.
		/// </summary>
		private void AddMessages(TreeNode node, Node modelNode)
		{
			TreeNode messagesNode = AddFolderNode(node, MessagesFolderName);

			foreach (GalreTo.Model.Message m in modelNode.Messages)
				AddNode(messagesNode, m);
		}

		/// <summary>
		/// Each attribute gets an Arguments folder, again created even when it has no arguments.
		/// </summary>
		private void AddAttributes(TreeNode node, Node modelNode)
		{
			TreeNode nodeAttributes = AddFolderNode(node, "Attributes");

			foreach (GalreTo.Model.Attribute attr in modelNode.Attributes)
			{
				TreeNode nodeAttr = AddNode(nodeAttributes, attr);
				TreeNode nodeArgs = AddFolderNode(nodeAttr, "Arguments");

				foreach (AttributeArgument aa in attr.Arguments)
					AddNode(nodeArgs, aa);
			}
		}

		private TreeNode AddProperty(TreeNode node, Property property)
		{
			TreeNode nodeProperty = AddNode(node, property);
			AddAttributes(nodeProperty, property);

			TreeNode nodeCols = AddFolderNode(nodeProperty, "Columns");
			foreach (GalreTo.Model.Persistence.Column col in property.Columns)
				AddNode(nodeCols, col);

			AddMessages(nodeProperty, property);

			TreeNode nodeRenderers = AddFolderNode(nodeProperty, "Renderers");
			foreach (Renderer r in property.Renderers)
				AddRenderer(nodeRenderers, r);

			TreeNode nodeRules = AddFolderNode(nodeProperty, "Rules");
			foreach (Rule r in property.Rules)
				AddRule(nodeRules, r);

			return nodeProperty;
		}

		private TreeNode AddProducer(TreeNode node, Producer producer)
		{
			TreeNode nodeProducer = AddNode(node, producer);

			foreach (SubProducer s in producer.SubProducers)
				AddSubProducer(nodeProducer, s);

			return nodeProducer;
		}

		private TreeNode AddSubProducer(TreeNode node, SubProducer subProducer)
		{
			return AddNode(node, subProducer);
		}

		private TreeNode AddPattern(TreeNode node, Pattern pattern)
		{
			TreeNode nodePattern = AddNode(node, pattern);

			AddMessages(nodePattern, pattern);

			TreeNode nodeDescriptors = AddFolderNode(nodePattern, "Descriptors");
			foreach (Descriptor d in pattern.Descriptors)
				AddNode(nodeDescriptors, d);

			return nodePattern;
		}

		private TreeNode AddReference(TreeNode node, Reference reference)
		{
			return AddNode(node, reference);
		}

		private TreeNode AddRule(TreeNode node, Rule rule)
		{
			TreeNode nodeRule = AddNode(node, rule);
			AddMessages(nodeRule, rule);

			TreeNode nodeParams = AddFolderNode(nodeRule, "Parameters");
			foreach (RuleParameter param in rule.Parameters)
				AddNode(nodeParams, param);

			return nodeRule;
		}

		private TreeNode AddEnumeration(TreeNode node, Enumeration enumeration)
		{
			TreeNode nodeEnum = AddNode(node, enumeration);
			AddMessages(nodeEnum, enumeration);

			TreeNode nodeValues = AddFolderNode(nodeEnum, "Values");

			foreach (EnumerationValue v in enumeration.Values)
				AddNode(nodeValues, v);

			return nodeEnum;
		}

		/// <summary>
		/// The default ratio 2 doubles every length limit in the overload below: bodies to 40
		/// characters, messages to 30, instance values to 20.
		/// </summary>
		public static string GetName(object obj)
		{
			return GetName(obj, 2);
		}

		/// <summary>
		/// The checks run from specific classes to general interfaces and the first match returns,
		/// so the order decides the text; an object matching nothing gets an empty string.
		/// </summary>
		public static string GetName(object obj, float maxLengthRatio)
		{
			Body body = obj as Body;

			if (body != null)
			{
				string t = body.Text;
				// An empty Text falls back to RawText before shortening.
				if (t == null || t.Length == 0)
				{
					t = body.RawText;
				}
				t = ShortenText(t, 20, maxLengthRatio);

				if (Body.IsUnspecifiedLanguage(body.Language))
				{
					return t;
				}
				else
				{
					// A body with a specified language is prefixed with it in braces, followed by
					// a space and the shortened text.
					return "{" + body.Language + "} " + t;
				}
			}

			GalreTo.Model.Message message = obj as GalreTo.Model.Message;

			if (message != null)
			{
				// Global messages show their name followed by the quoted, shortened value; other
				// messages show only the quoted value.
				if (message.IsGlobal)
				{
					return message.Name + " '" + ShortenText(message.Value, 15, maxLengthRatio) + "'";
				}
				else
				{
					return "'" + ShortenText(message.Value, 15, maxLengthRatio) + "'";
				}
			}

			Rule rule = obj as Rule;

			if (rule != null)
			{
				// A rule is named by the typeName attribute of its XML element; when the attribute
				// is absent the default null is returned and the node text is empty.
				return XmlUtilities.GetAttribute<string>(rule.Element, "typeName", null);
			}

			MethodParameter mp = obj as MethodParameter;

			if (mp != null)
			{
				string t = XmlUtilities.GetAttribute<string>(mp.Element, "typeName", null);

				if (string.IsNullOrEmpty(t))
				{
					return mp.Name;
				}
				else
				{
					return mp.Name + " (" + t + ")";
				}
			}

			EnumerationValue ev = obj as EnumerationValue;

			if (ev != null)
			{
				return ev.Name + " (" + ev.TypedValue + ")";
			}

			InstanceValue iv = obj as InstanceValue;

			if (iv != null)
			{
				return iv.Name + " (" + ShortenText(iv.TypedValueText, 10, maxLengthRatio) + ")";
			}

			GalreTo.Model.Persistence.Procedure pr = obj as GalreTo.Model.Persistence.Procedure;
			if (pr != null)
			{
				// A schema gives the form [schema].name; a null or empty schema gives the bare
				// name. Tables below follow the same rule.
				if (string.IsNullOrEmpty(pr.Package.Schema))
				{
					return pr.Name;
				}
				else
				{
					return "[" + pr.Package.Schema + "]." + pr.Name;
				}
			}
			
			Table table = obj as Table;
			if (table != null)
			{
				if (string.IsNullOrEmpty(table.Schema))
				{
					return table.Name;
				}
				else
				{
					return "[" + table.Schema + "]." + table.Name;
				}
			}
			
			// Sub-producers and producers are matched before the general INamedObject check, so
			// they show DisplayName even if they also expose a Name.
			SubProducer subProducer = obj as SubProducer;
			if (subProducer != null)
			{
				return subProducer.DisplayName;
			}

			Producer producer = obj as Producer;
			if (producer != null)
			{
				return producer.DisplayName;
			}

			INamedObject named = obj as INamedObject;
			if (named != null)
			{
				return named.Name;
			}
			
			IDisplayNamedObject displayName = obj as IDisplayNamedObject;
			if (displayName != null)
			{
				return displayName.DisplayName;
			}
			
			IDisplayable displayable = obj as IDisplayable;

			if (displayable != null)
				return displayable.DisplayName;

			return string.Empty;
		}

		/// <summary>
		/// Only global messages are listed here; non-global ones appear in the Resources folders of
		/// the nodes they belong to.
		/// </summary>
		private void AddResources(TreeNode node)
		{
			foreach (GalreTo.Model.Message m in _project.AllMessages)
			{
				if (m.IsGlobal)
				{
					AddNode(node, m);
				}
			}
		}

		/// <summary>
		/// The limit is scaled first, then longer text is cut to limit minus 3 characters and "
		/// ..." appended. For example, max 20 with ratio 2 gives 40, so a 50-character text becomes
		/// 37 characters plus " ...". Null passes through unchanged. A scaled limit below 3 makes
		/// Substring throw for any longer text.
		/// </summary>
		private static string ShortenText(string text, int max, float maxLengthRatio)
		{
			max = (int) (max*maxLengthRatio);

			if (text != null && text.Length > max)
				return text.Substring(0, max - 3) + " ...";

			return text;
		}

		public Project Project
		{
			get
			{
				return _project;
			}
			set
			{
				// Assigning the current project again is a no-op, so the tree's expansion and
				// selection survive.
				if (value == _project)
					return;

				_project = value;

				// Any other value, null included, discards every existing node before rebuilding,
				// so tree nodes found earlier through GetTreeNode no longer belong to the tree.
				treeViewModel.Nodes.Clear();
				LoadTreeView();
			}
		}

		/// <summary>
		/// A string tag (a procedure body or a statement name) is shown as text; any other tag goes
		/// to the property grid; a null tag, as on folder and group nodes, hides both views.
		/// </summary>
		private void treeViewModel_AfterSelect(object sender, TreeViewEventArgs e)
		{
			string text = e.Node.Tag as string;

			if (text != null)
			{
				_grid.Visible = false;
				textBoxText.Text = text;
				textBoxText.Visible = true;
				return;
			}

			_grid.SelectedObject = e.Node.Tag;
			_grid.Visible = e.Node.Tag != null;
			textBoxText.Visible = false;
		}

		/// <summary>
		/// Does nothing when no node is selected. BeginUpdate stops repainting while a large
		/// subtree expands, and the finally block makes sure drawing resumes even if expansion
		/// throws.
		/// </summary>
		private void expandAllBelowToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeViewModel.SelectedNode;

			if (node == null)
				return;

			treeViewModel.BeginUpdate();
			try
			{
				node.ExpandAll();
			}
			finally
			{
				treeViewModel.EndUpdate();
			}
		}

		/// <summary>
		/// Expands every node in the tree under the same repaint suspension as the handler above.
		/// </summary>
		private void expandAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			treeViewModel.BeginUpdate();
			try
			{
				treeViewModel.ExpandAll();
			}
			finally
			{
				treeViewModel.EndUpdate();
			}

		}

		private void collapseAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			treeViewModel.CollapseAll();
		}

		/// <summary>
		/// Does nothing when no node is selected; otherwise collapses only the selected node,
		/// matching the menu text "Collapse".
		/// </summary>
		private void collapseAllBelowToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeViewModel.SelectedNode;

			if (node == null)
				return;

			node.Collapse();
		}

		/// <summary>
		/// Designer-created controls; only splitContainer1's panels, treeViewModel and textBoxText
		/// are used outside InitializeComponent.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeViewModel;
		private System.Windows.Forms.TextBox textBoxText;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem expandAllBelowToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem expandAllToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem collapseAllToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem collapseAllBelowToolStripMenuItem;

		/// <summary>
		/// Disposing components releases the context menu, which was created with that container.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the split container with the tree on the left and the hidden multiline text box
		/// on the right, wires AfterSelect and the four context menu items, and sets HideSelection
		/// to false so the selected node stays highlighted when the tree loses focus.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.treeViewModel = new System.Windows.Forms.TreeView();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.expandAllBelowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.collapseAllBelowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.expandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.collapseAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.textBoxText = new System.Windows.Forms.TextBox();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeViewModel);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.textBoxText);
			this.splitContainer1.Size = new System.Drawing.Size(404, 324);
			this.splitContainer1.SplitterDistance = 238;
			this.splitContainer1.TabIndex = 0;
			// 
			// treeViewModel
			// 
			this.treeViewModel.ContextMenuStrip = this.contextMenuStrip1;
			this.treeViewModel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewModel.HideSelection = false;
			this.treeViewModel.Location = new System.Drawing.Point(0, 0);
			this.treeViewModel.Name = "treeViewModel";
			this.treeViewModel.Size = new System.Drawing.Size(238, 324);
			this.treeViewModel.TabIndex = 0;
			this.treeViewModel.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewModel_AfterSelect);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.expandAllBelowToolStripMenuItem,
			this.collapseAllBelowToolStripMenuItem,
			this.toolStripSeparator1,
			this.expandAllToolStripMenuItem,
			this.collapseAllToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(165, 98);
			// 
			// expandAllBelowToolStripMenuItem
			// 
			this.expandAllBelowToolStripMenuItem.Name = "expandAllBelowToolStripMenuItem";
			this.expandAllBelowToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.expandAllBelowToolStripMenuItem.Text = "Expand All Below";
			this.expandAllBelowToolStripMenuItem.Click += new System.EventHandler(this.expandAllBelowToolStripMenuItem_Click);
			// 
			// collapseAllBelowToolStripMenuItem
			// 
			this.collapseAllBelowToolStripMenuItem.Name = "collapseAllBelowToolStripMenuItem";
			this.collapseAllBelowToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.collapseAllBelowToolStripMenuItem.Text = "Collapse";
			this.collapseAllBelowToolStripMenuItem.Click += new System.EventHandler(this.collapseAllBelowToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(161, 6);
			// 
			// expandAllToolStripMenuItem
			// 
			this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
			this.expandAllToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.expandAllToolStripMenuItem.Text = "Expand All";
			this.expandAllToolStripMenuItem.Click += new System.EventHandler(this.expandAllToolStripMenuItem_Click);
			// 
			// collapseAllToolStripMenuItem
			// 
			this.collapseAllToolStripMenuItem.Name = "collapseAllToolStripMenuItem";
			this.collapseAllToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.collapseAllToolStripMenuItem.Text = "Collapse All";
			this.collapseAllToolStripMenuItem.Click += new System.EventHandler(this.collapseAllToolStripMenuItem_Click);
			// 
			// textBoxText
			// 
			this.textBoxText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxText.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxText.Location = new System.Drawing.Point(0, 0);
			this.textBoxText.Multiline = true;
			this.textBoxText.Name = "textBoxText";
			this.textBoxText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxText.Size = new System.Drawing.Size(162, 324);
			this.textBoxText.TabIndex = 0;
			this.textBoxText.Visible = false;
			// 
			// InferredModelControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Name = "InferredModelControl";
			this.Size = new System.Drawing.Size(404, 324);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			this.splitContainer1.ResumeLayout(false);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
