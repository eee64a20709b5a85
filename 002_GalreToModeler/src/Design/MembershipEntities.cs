/*
 * Dialog that makes one entity the membership user and one the membership role, creating either
 * when the new-entity item is chosen. The constructor builds, from the descriptions on
 * DirectoryPropertyType, one list of property descriptors for the user and one for the role; these
 * lists and the options object stay on the form and are handed to MembershipProperties each time a
 * Properties button is pressed. On OK, Apply creates missing entities and adds each pending
 * NewProperty, then the entities are tagged as user and role and the options are copied to the
 * project's directory user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Security;
using GalreTo.Runtime.UI;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Sets up the project's membership (directory) entities: which entity is the user and which
    /// the role (an existing one or a new one), the membership options, and the properties each
    /// needs (mapped to existing ones or created, see MembershipProperties). OK applies it all.
    /// </summary>
    public class MembershipEntities : Form
    {
        /// <summary>
        /// First item of both combo boxes; being a string and not an Entity, selecting it makes
        /// GetSelectedEntity return null.
        /// </summary>
        private const string NewEntityText = "<new entity>";

        /// <summary>
        /// Edited through the property grid; IsMandatory reads it live, so a changed option at once
        /// changes which properties are required.
        /// </summary>
        internal readonly MembershipOptions _options = new MembershipOptions();
        /// <summary>
        /// Kept for the dialog's lifetime, so NewProperty values set while editing one entity's
        /// properties are still there when OK reads them.
        /// </summary>
        private readonly List<TypeProperty> _userProperties;
        private readonly List<TypeProperty> _roleProperties;

        private ComboBox comboBoxUser;
        private ComboBox comboBoxRole;
        private Button buttonUserProperties;
        private Button buttonRoleProperties;
        private PropertyGrid propertyGridOptions;
        private Button buttonOk;
        private Button buttonCancel;

        public MembershipEntities(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            Project = project;
            _userProperties = CreateTypeProperties("User - ");
            _roleProperties = CreateTypeProperties("Role - ");

            InitializeComponent();
            Icon = ImageLibrary.CodeFluentIcon;
            // Preselects the project's current directory user or role entity, or the new-entity
            // item when there is none.
            FillEntities(comboBoxUser, project.DirectoryUser == null ? null : project.DirectoryUser.Entity);
            FillEntities(comboBoxRole, project.DirectoryRole == null ? null : project.DirectoryRole.Entity);
            propertyGridOptions.SelectedObject = _options;
        }

        public Project Project { get; private set; }

        /// <summary>
        /// A membership property an entity needs: its canonical name, its directory role and the
        /// type expected; NewProperty is set when the property is to be created.
        /// </summary>
        public class TypeProperty
        {
            public TypeProperty(DirectoryPropertyType propertyType, string canonicalName, string expectedType, UIType expectedUIType)
            {
                PropertyType = propertyType;
                CanonicalName = canonicalName;
                ExpectedType = expectedType;
                ExpectedUIType = expectedUIType;
            }

            public DirectoryPropertyType PropertyType { get; private set; }

            public string CanonicalName { get; private set; }

            public string ExpectedType { get; private set; }

            public UIType ExpectedUIType { get; private set; }

            /// <summary>
            /// Apply adds it to the entity only while it belongs to no entity yet.
            /// </summary>
            public Property NewProperty { get; set; }

            /// <summary>
            /// List controls show an object by its ToString, so descriptors appear under their
            /// canonical name.
            /// </summary>
            public override string ToString()
            {
                return CanonicalName;
            }
        }

        /// <summary>
        /// The membership provider's options that change which properties are required.
        /// </summary>
        public class MembershipOptions
        {
            [Category("Membership")]
            [DisplayName("Requires Unique Email")]
            [DefaultValue(false)]
            public bool RequiresUniqueEmail { get; set; }

            [Category("Membership")]
            [DisplayName("Requires Question And Answer")]
            [DefaultValue(false)]
            public bool RequiresQuestionAndAnswer { get; set; }
        }

        /// <summary>
        /// The key, the name (user and role), the password and, when the options ask for them, the
        /// email and the question and answer must exist.
        /// </summary>
        public bool IsMandatory(TypeProperty property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            switch (property.PropertyType)
            {
                case DirectoryPropertyType.UserKey:
                case DirectoryPropertyType.UserName:
                case DirectoryPropertyType.Password:
                case DirectoryPropertyType.RoleName:
                    return true;
                case DirectoryPropertyType.Email:
                    return _options.RequiresUniqueEmail;
                case DirectoryPropertyType.PasswordQuestion:
                case DirectoryPropertyType.PasswordAnswer:
                    return _options.RequiresQuestionAndAnswer;
                // Any other property type is optional whatever the options say.
                default:
                    return false;
            }
        }

        // one TypeProperty per directory property type whose description starts with the prefix
        // ("User - <Name>" gives UserName for the user entity)
        private static List<TypeProperty> CreateTypeProperties(string prefix)
        {
            List<TypeProperty> list = new List<TypeProperty>();
            // The public static fields of an enum are exactly its members, so this visits each
            // DirectoryPropertyType value once.
            foreach (FieldInfo field in typeof(DirectoryPropertyType).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute description = (DescriptionAttribute)System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                // Members without a Description, or whose description has another prefix, belong
                // to neither list.
                if (description == null || !description.Description.StartsWith(prefix, StringComparison.Ordinal))
                    continue;

                DirectoryPropertyType type = (DirectoryPropertyType)field.GetValue(null);
                // Roles and Users are left out even when their description carries the prefix.
                if (type == DirectoryPropertyType.Roles || type == DirectoryPropertyType.Users)
                    continue;

                // The enum field name becomes the canonical name and also decides the expected
                // type.
                list.Add(new TypeProperty(type, field.Name, GetExpectedType(field.Name), GetExpectedUIType(type)));
            }
            return list;
        }

        private static string GetExpectedType(string name)
        {
            // Tests run in order, so a name that starts with Is and ends with Date gets datetime,
            // not bool.
            if (name.EndsWith("Date", StringComparison.Ordinal) || name.EndsWith("WindowStart", StringComparison.Ordinal))
                return "datetime";

            if (name.EndsWith("Count", StringComparison.Ordinal))
                return "int";

            if (name.StartsWith("Is", StringComparison.Ordinal))
                return "bool";

            // UserKey gets no expected type, unlike every other unmatched name, which gets string.
            if (name == "UserKey")
                return null;

            return "string";
        }

        private static UIType GetExpectedUIType(DirectoryPropertyType type)
        {
            switch (type)
            {
                case DirectoryPropertyType.Email:
                    return UIType.Email;
                case DirectoryPropertyType.Password:
                    return UIType.Password;
                default:
                    return UIType.Unspecified;
            }
        }

        private void FillEntities(ComboBox comboBox, Entity current)
        {
            comboBox.Items.Add(NewEntityText);
            foreach (Entity entity in Project.Entities)
            {
                comboBox.Items.Add(entity);
            }
            // The cast to object lets the string item and an Entity share one conditional
            // expression.
            comboBox.SelectedItem = current == null ? (object)NewEntityText : current;
        }

        private Entity GetSelectedEntity(ComboBox comboBox)
        {
            // Null when the new-entity item is selected or nothing is.
            return comboBox.SelectedItem as Entity;
        }

        private void OnUserProperties(object sender, EventArgs e)
        {
            // Passes null as the entity when a new one is to be created, together with the form's
            // own user descriptor list.
            new MembershipProperties(this, GetSelectedEntity(comboBoxUser), _userProperties).ShowDialog(this);
        }

        private void OnRoleProperties(object sender, EventArgs e)
        {
            new MembershipProperties(this, GetSelectedEntity(comboBoxRole), _roleProperties).ShowDialog(this);
        }

        /// <summary>
        /// Creates the new entities, adds the properties to create, and makes the entities the
        /// project's user and role.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            // Both entities are applied before either is tagged, so new entities already belong to
            // the project when their directory types are set.
            Entity user = Apply(comboBoxUser, "User", _userProperties);
            Entity role = Apply(comboBoxRole, "Role", _roleProperties);
            user.EditorDirectoryEntityType = DirectoryEntityType.User;
            role.EditorDirectoryEntityType = DirectoryEntityType.Role;
            // The options are copied only when the project has a directory user at this point.
            if (Project.DirectoryUser != null)
            {
                Project.DirectoryUser.RequiresUniqueEmail = _options.RequiresUniqueEmail;
                Project.DirectoryUser.RequiresQuestionAndAnswer = _options.RequiresQuestionAndAnswer;
            }
            // The OK button has no DialogResult of its own, unlike Cancel, so it is set here
            // before closing.
            DialogResult = DialogResult.OK;
            Close();
        }

        private Entity Apply(ComboBox comboBox, string defaultName, List<TypeProperty> properties)
        {
            Entity entity = GetSelectedEntity(comboBox);
            if (entity == null)
            {
                // A new entity is named User or Role, placed in the project's default namespace
                // and added to the project before SetNewTypePart is applied to it.
                entity = new Entity();
                entity.Name = defaultName;
                entity.Namespace = Project.DefaultNamespace;
                Project.Entities.Add(entity);
                Options.Current.SetNewTypePart(entity);
            }

            foreach (TypeProperty property in properties)
            {
                // Descriptors without a NewProperty add nothing; one whose property already
                // belongs to an entity is not added again.
                if (property.NewProperty != null && property.NewProperty.Entity == null)
                {
                    entity.Properties.Add(property.NewProperty);
                }
            }
            return entity;
        }

        /// <summary>
        /// The labels are locals because nothing else refers to them; the combo boxes use
        /// DropDownList so only listed choices can be picked.
        /// </summary>
        private void InitializeComponent()
        {
            Label labelUser = new Label();
            Label labelRole = new Label();
            this.comboBoxUser = new ComboBox();
            this.comboBoxRole = new ComboBox();
            this.buttonUserProperties = new Button();
            this.buttonRoleProperties = new Button();
            this.propertyGridOptions = new PropertyGrid();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            labelUser.AutoSize = true;
            labelUser.Location = new Point(12, 15);
            labelUser.Text = "&User entity:";
            this.comboBoxUser.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxUser.Location = new Point(100, 12);
            this.comboBoxUser.Size = new Size(250, 21);
            this.buttonUserProperties.Location = new Point(356, 11);
            this.buttonUserProperties.Size = new Size(100, 23);
            this.buttonUserProperties.Text = "Properties...";
            this.buttonUserProperties.Click += OnUserProperties;

            labelRole.AutoSize = true;
            labelRole.Location = new Point(12, 44);
            labelRole.Text = "&Role entity:";
            this.comboBoxRole.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxRole.Location = new Point(100, 41);
            this.comboBoxRole.Size = new Size(250, 21);
            this.buttonRoleProperties.Location = new Point(356, 40);
            this.buttonRoleProperties.Size = new Size(100, 23);
            this.buttonRoleProperties.Text = "Properties...";
            this.buttonRoleProperties.Click += OnRoleProperties;

            this.propertyGridOptions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.propertyGridOptions.Location = new Point(12, 72);
            this.propertyGridOptions.Size = new Size(444, 160);
            this.propertyGridOptions.ToolbarVisible = false;

            this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOk.Location = new Point(300, 242);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += OnOk;

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(381, 242);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(468, 277);
            this.Controls.Add(labelUser);
            this.Controls.Add(this.comboBoxUser);
            this.Controls.Add(this.buttonUserProperties);
            this.Controls.Add(labelRole);
            this.Controls.Add(this.comboBoxRole);
            this.Controls.Add(this.buttonRoleProperties);
            this.Controls.Add(this.propertyGridOptions);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Membership Entities";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
