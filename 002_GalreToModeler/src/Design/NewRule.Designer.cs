namespace GalreTo.Modeler.Design
{
    partial class NewRule
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("ILOG Rules for .NET proxy");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Windows Worflow Foundation proxy");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("CodeFluent Entities Scripting Rule Engine");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Custom .NET Rule");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("External Rules", new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4});
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Interface");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Entity", new System.Windows.Forms.TreeNode[] {
            treeNode6});
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Interface");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Collection", new System.Windows.Forms.TreeNode[] {
            treeNode8});
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Implementation Rules", new System.Windows.Forms.TreeNode[] {
            treeNode7,
            treeNode9});
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("OnAction");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("OnAddDeleteParameters");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("OnAddLoadParameters");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("OnAddSaveParameters");
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("OnBeforeCopyFrom");
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("OnAfterCopyFrom");
            System.Windows.Forms.TreeNode treeNode17 = new System.Windows.Forms.TreeNode("OnBeforeCopyTo");
            System.Windows.Forms.TreeNode treeNode18 = new System.Windows.Forms.TreeNode("OnAfterCopyTo");
            System.Windows.Forms.TreeNode treeNode19 = new System.Windows.Forms.TreeNode("OnBeforeCreate");
            System.Windows.Forms.TreeNode treeNode20 = new System.Windows.Forms.TreeNode("OnAfterCreate");
            System.Windows.Forms.TreeNode treeNode21 = new System.Windows.Forms.TreeNode("OnBeforeDelete");
            System.Windows.Forms.TreeNode treeNode22 = new System.Windows.Forms.TreeNode("OnAfterDelete");
            System.Windows.Forms.TreeNode treeNode23 = new System.Windows.Forms.TreeNode("OnBeforeReadRecord");
            System.Windows.Forms.TreeNode treeNode24 = new System.Windows.Forms.TreeNode("OnAfterReadRecord");
            System.Windows.Forms.TreeNode treeNode25 = new System.Windows.Forms.TreeNode("OnBeforeReadRecordOnSave");
            System.Windows.Forms.TreeNode treeNode26 = new System.Windows.Forms.TreeNode("OnAfterReadRecordOnSave");
            System.Windows.Forms.TreeNode treeNode27 = new System.Windows.Forms.TreeNode("OnBeforeSave");
            System.Windows.Forms.TreeNode treeNode28 = new System.Windows.Forms.TreeNode("OnAfterSave");
            System.Windows.Forms.TreeNode treeNode29 = new System.Windows.Forms.TreeNode("OnBeforeValidate");
            System.Windows.Forms.TreeNode treeNode30 = new System.Windows.Forms.TreeNode("OnAfterValidate");
            System.Windows.Forms.TreeNode treeNode31 = new System.Windows.Forms.TreeNode("OnCreate");
            System.Windows.Forms.TreeNode treeNode32 = new System.Windows.Forms.TreeNode("OnPropertyChanged");
            System.Windows.Forms.TreeNode treeNode33 = new System.Windows.Forms.TreeNode("OnCollectionChanged");
            System.Windows.Forms.TreeNode treeNode34 = new System.Windows.Forms.TreeNode("OnBeforeValidateMember");
            System.Windows.Forms.TreeNode treeNode35 = new System.Windows.Forms.TreeNode("OnAfterValidateMember");
            System.Windows.Forms.TreeNode treeNode36 = new System.Windows.Forms.TreeNode("OnAddNew");
            System.Windows.Forms.TreeNode treeNode37 = new System.Windows.Forms.TreeNode("OnSerialized");
            System.Windows.Forms.TreeNode treeNode38 = new System.Windows.Forms.TreeNode("OnDeserialized");
            System.Windows.Forms.TreeNode treeNode39 = new System.Windows.Forms.TreeNode("OnSerializing");
            System.Windows.Forms.TreeNode treeNode40 = new System.Windows.Forms.TreeNode("OnDeserializing");
            System.Windows.Forms.TreeNode treeNode41 = new System.Windows.Forms.TreeNode("Entity", new System.Windows.Forms.TreeNode[] {
            treeNode11,
            treeNode12,
            treeNode13,
            treeNode14,
            treeNode15,
            treeNode16,
            treeNode17,
            treeNode18,
            treeNode19,
            treeNode20,
            treeNode21,
            treeNode22,
            treeNode23,
            treeNode24,
            treeNode25,
            treeNode26,
            treeNode27,
            treeNode28,
            treeNode29,
            treeNode30,
            treeNode31,
            treeNode32,
            treeNode33,
            treeNode34,
            treeNode35,
            treeNode36,
            treeNode37,
            treeNode38,
            treeNode39,
            treeNode40});
            System.Windows.Forms.TreeNode treeNode42 = new System.Windows.Forms.TreeNode("OnGet");
            System.Windows.Forms.TreeNode treeNode43 = new System.Windows.Forms.TreeNode("OnBeforeSet");
            System.Windows.Forms.TreeNode treeNode44 = new System.Windows.Forms.TreeNode("OnAfterSet");
            System.Windows.Forms.TreeNode treeNode45 = new System.Windows.Forms.TreeNode("OnAction");
            System.Windows.Forms.TreeNode treeNode46 = new System.Windows.Forms.TreeNode("OnCreate");
            System.Windows.Forms.TreeNode treeNode47 = new System.Windows.Forms.TreeNode("Property", new System.Windows.Forms.TreeNode[] {
            treeNode42,
            treeNode43,
            treeNode44,
            treeNode45,
            treeNode46});
            System.Windows.Forms.TreeNode treeNode48 = new System.Windows.Forms.TreeNode("OnAddParameters");
            System.Windows.Forms.TreeNode treeNode49 = new System.Windows.Forms.TreeNode("OnBefore");
            System.Windows.Forms.TreeNode treeNode50 = new System.Windows.Forms.TreeNode("OnAfter");
            System.Windows.Forms.TreeNode treeNode51 = new System.Windows.Forms.TreeNode("OnBeforeRead");
            System.Windows.Forms.TreeNode treeNode52 = new System.Windows.Forms.TreeNode("OnAfterRead");
            System.Windows.Forms.TreeNode treeNode53 = new System.Windows.Forms.TreeNode("Method", new System.Windows.Forms.TreeNode[] {
            treeNode48,
            treeNode49,
            treeNode50,
            treeNode51,
            treeNode52});
            System.Windows.Forms.TreeNode treeNode54 = new System.Windows.Forms.TreeNode("LifeCycle Events", new System.Windows.Forms.TreeNode[] {
            treeNode41,
            treeNode47,
            treeNode53});
            System.Windows.Forms.TreeNode treeNode55 = new System.Windows.Forms.TreeNode("Principal Permission");
            System.Windows.Forms.TreeNode treeNode56 = new System.Windows.Forms.TreeNode("Entity", new System.Windows.Forms.TreeNode[] {
            treeNode55});
            System.Windows.Forms.TreeNode treeNode57 = new System.Windows.Forms.TreeNode("Principal Permission");
            System.Windows.Forms.TreeNode treeNode58 = new System.Windows.Forms.TreeNode("Method", new System.Windows.Forms.TreeNode[] {
            treeNode57});
            System.Windows.Forms.TreeNode treeNode59 = new System.Windows.Forms.TreeNode("Security Rules", new System.Windows.Forms.TreeNode[] {
            treeNode56,
            treeNode58});
            System.Windows.Forms.TreeNode treeNode60 = new System.Windows.Forms.TreeNode("ADO.NET transaction");
            System.Windows.Forms.TreeNode treeNode61 = new System.Windows.Forms.TreeNode("TransactionScope transaction");
            System.Windows.Forms.TreeNode treeNode62 = new System.Windows.Forms.TreeNode("Project", new System.Windows.Forms.TreeNode[] {
            treeNode60,
            treeNode61});
            System.Windows.Forms.TreeNode treeNode63 = new System.Windows.Forms.TreeNode("ADO.NET transaction");
            System.Windows.Forms.TreeNode treeNode64 = new System.Windows.Forms.TreeNode("TransactionScope transaction");
            System.Windows.Forms.TreeNode treeNode65 = new System.Windows.Forms.TreeNode("Entity", new System.Windows.Forms.TreeNode[] {
            treeNode63,
            treeNode64});
            System.Windows.Forms.TreeNode treeNode66 = new System.Windows.Forms.TreeNode("ADO.NET transaction");
            System.Windows.Forms.TreeNode treeNode67 = new System.Windows.Forms.TreeNode("TransactionScope transaction");
            System.Windows.Forms.TreeNode treeNode68 = new System.Windows.Forms.TreeNode("Method", new System.Windows.Forms.TreeNode[] {
            treeNode66,
            treeNode67});
            System.Windows.Forms.TreeNode treeNode69 = new System.Windows.Forms.TreeNode("Transaction Rules", new System.Windows.Forms.TreeNode[] {
            treeNode62,
            treeNode65,
            treeNode68});
            System.Windows.Forms.TreeNode treeNode70 = new System.Windows.Forms.TreeNode("Compare");
            System.Windows.Forms.TreeNode treeNode71 = new System.Windows.Forms.TreeNode("Custom");
            System.Windows.Forms.TreeNode treeNode72 = new System.Windows.Forms.TreeNode("Email");
            System.Windows.Forms.TreeNode treeNode73 = new System.Windows.Forms.TreeNode("Lookup");
            System.Windows.Forms.TreeNode treeNode74 = new System.Windows.Forms.TreeNode("Luhn (Mod 10)");
            System.Windows.Forms.TreeNode treeNode75 = new System.Windows.Forms.TreeNode("Object");
            System.Windows.Forms.TreeNode treeNode76 = new System.Windows.Forms.TreeNode("RegularExpression");
            System.Windows.Forms.TreeNode treeNode77 = new System.Windows.Forms.TreeNode("Required");
            System.Windows.Forms.TreeNode treeNode78 = new System.Windows.Forms.TreeNode("String");
            System.Windows.Forms.TreeNode treeNode79 = new System.Windows.Forms.TreeNode("Url");
            System.Windows.Forms.TreeNode treeNode80 = new System.Windows.Forms.TreeNode("Property", new System.Windows.Forms.TreeNode[] {
            treeNode70,
            treeNode71,
            treeNode72,
            treeNode73,
            treeNode74,
            treeNode75,
            treeNode76,
            treeNode77,
            treeNode78,
            treeNode79});
            System.Windows.Forms.TreeNode treeNode81 = new System.Windows.Forms.TreeNode("Validation Rules", new System.Windows.Forms.TreeNode[] {
            treeNode80});
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.treeViewRules = new System.Windows.Forms.TreeView();
            this.labelDescription = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(453, 400);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(534, 400);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // treeViewRules
            // 
            this.treeViewRules.AccessibleName = "Rules";
            this.treeViewRules.HideSelection = false;
            this.treeViewRules.Location = new System.Drawing.Point(12, 12);
            this.treeViewRules.Name = "treeViewRules";
            treeNode1.Name = "IlogExternalRuleDescriptor";
            treeNode1.Text = "ILOG Rules for .NET proxy";
            treeNode2.Name = "WfExternalRuleDescriptor";
            treeNode2.Text = "Windows Worflow Foundation proxy";
            treeNode3.Name = "ScriptingExternalRuleDescriptor";
            treeNode3.Text = "CodeFluent Entities Scripting Rule Engine";
            treeNode4.Name = "CustomExternalRuleDescriptor";
            treeNode4.Text = "Custom .NET Rule";
            treeNode5.Name = "Node2";
            treeNode5.Text = "External Rules";
            treeNode6.Name = "ImplementsRuleDescriptor";
            treeNode6.Text = "Interface";
            treeNode7.Name = "Entity";
            treeNode7.Text = "Entity";
            treeNode8.Name = "SetImplementsRuleDescriptor";
            treeNode8.Text = "Interface";
            treeNode9.Name = "Collection";
            treeNode9.Text = "Collection";
            treeNode10.Name = "Node57";
            treeNode10.Text = "Implementation Rules";
            treeNode11.Name = "EntityEventRuleDescriptor";
            treeNode11.Text = "OnAction";
            treeNode12.Name = "EntityEventRuleDescriptor";
            treeNode12.Text = "OnAddDeleteParameters";
            treeNode13.Name = "EntityEventRuleDescriptor";
            treeNode13.Text = "OnAddLoadParameters";
            treeNode14.Name = "EntityEventRuleDescriptor";
            treeNode14.Text = "OnAddSaveParameters";
            treeNode15.Name = "EntityEventRuleDescriptor";
            treeNode15.Text = "OnBeforeCopyFrom";
            treeNode16.Name = "EntityEventRuleDescriptor";
            treeNode16.Text = "OnAfterCopyFrom";
            treeNode17.Name = "EntityEventRuleDescriptor";
            treeNode17.Text = "OnBeforeCopyTo";
            treeNode18.Name = "EntityEventRuleDescriptor";
            treeNode18.Text = "OnAfterCopyTo";
            treeNode19.Name = "EntityEventRuleDescriptor";
            treeNode19.Text = "OnBeforeCreate";
            treeNode20.Name = "EntityEventRuleDescriptor";
            treeNode20.Text = "OnAfterCreate";
            treeNode21.Name = "EntityEventRuleDescriptor";
            treeNode21.Text = "OnBeforeDelete";
            treeNode22.Name = "EntityEventRuleDescriptor";
            treeNode22.Text = "OnAfterDelete";
            treeNode23.Name = "EntityEventRuleDescriptor";
            treeNode23.Text = "OnBeforeReadRecord";
            treeNode24.Name = "EntityEventRuleDescriptor";
            treeNode24.Text = "OnAfterReadRecord";
            treeNode25.Name = "EntityEventRuleDescriptor";
            treeNode25.Text = "OnBeforeReadRecordOnSave";
            treeNode26.Name = "EntityEventRuleDescriptor";
            treeNode26.Text = "OnAfterReadRecordOnSave";
            treeNode27.Name = "EntityEventRuleDescriptor";
            treeNode27.Text = "OnBeforeSave";
            treeNode28.Name = "EntityEventRuleDescriptor";
            treeNode28.Text = "OnAfterSave";
            treeNode29.Name = "EntityEventRuleDescriptor";
            treeNode29.Text = "OnBeforeValidate";
            treeNode30.Name = "EntityEventRuleDescriptor";
            treeNode30.Text = "OnAfterValidate";
            treeNode31.Name = "EntityEventRuleDescriptor";
            treeNode31.Text = "OnCreate";
            treeNode32.Name = "EntityEventRuleDescriptor";
            treeNode32.Text = "OnPropertyChanged";
            treeNode33.Name = "EntityEventRuleDescriptor";
            treeNode33.Text = "OnCollectionChanged";
            treeNode34.Name = "EntityEventRuleDescriptor";
            treeNode34.Text = "OnBeforeValidateMember";
            treeNode35.Name = "EntityEventRuleDescriptor";
            treeNode35.Text = "OnAfterValidateMember";
            treeNode36.Name = "EntityEventRuleDescriptor";
            treeNode36.Text = "OnAddNew";
            treeNode37.Name = "EntityEventRuleDescriptor";
            treeNode37.Text = "OnSerialized";
            treeNode38.Name = "EntityEventRuleDescriptor";
            treeNode38.Text = "OnDeserialized";
            treeNode39.Name = "EntityEventRuleDescriptor";
            treeNode39.Text = "OnSerializing";
            treeNode40.Name = "EntityEventRuleDescriptor";
            treeNode40.Text = "OnDeserializing";
            treeNode41.Name = "Entity";
            treeNode41.Text = "Entity";
            treeNode42.Name = "PropertyEventRuleDescriptor";
            treeNode42.Text = "OnGet";
            treeNode43.Name = "PropertyEventRuleDescriptor";
            treeNode43.Text = "OnBeforeSet";
            treeNode44.Name = "PropertyEventRuleDescriptor";
            treeNode44.Text = "OnAfterSet";
            treeNode45.Name = "PropertyEventRuleDescriptor";
            treeNode45.Text = "OnAction";
            treeNode46.Name = "PropertyEventRuleDescriptor";
            treeNode46.Text = "OnCreate";
            treeNode47.Name = "Property";
            treeNode47.Text = "Property";
            treeNode48.Name = "MethodEventRuleDescriptor";
            treeNode48.Text = "OnAddParameters";
            treeNode49.Name = "MethodEventRuleDescriptor";
            treeNode49.Text = "OnBefore";
            treeNode50.Name = "MethodEventRuleDescriptor";
            treeNode50.Text = "OnAfter";
            treeNode51.Name = "MethodEventRuleDescriptor";
            treeNode51.Text = "OnBeforeRead";
            treeNode52.Name = "MethodEventRuleDescriptor";
            treeNode52.Text = "OnAfterRead";
            treeNode53.Name = "Method";
            treeNode53.Text = "Method";
            treeNode54.Name = "Node0";
            treeNode54.Text = "LifeCycle Events";
            treeNode55.Name = "PrincipalPermissionRuleDescriptor";
            treeNode55.Text = "Principal Permission";
            treeNode56.Name = "Entity";
            treeNode56.Text = "Entity";
            treeNode57.Name = "PrincipalPermissionRuleDescriptor";
            treeNode57.Text = "Principal Permission";
            treeNode58.Name = "Method";
            treeNode58.Text = "Method";
            treeNode59.Name = "Node0";
            treeNode59.Text = "Security Rules";
            treeNode60.Name = "AdoTransactionRuleDescriptor";
            treeNode60.Text = "ADO.NET transaction";
            treeNode61.Name = "TransactionScopeRuleDescriptor";
            treeNode61.Text = "TransactionScope transaction";
            treeNode62.Name = "Project";
            treeNode62.Text = "Project";
            treeNode63.Name = "AdoTransactionRuleDescriptor";
            treeNode63.Text = "ADO.NET transaction";
            treeNode64.Name = "TransactionScopeRuleDescriptor";
            treeNode64.Text = "TransactionScope transaction";
            treeNode65.Name = "Entity";
            treeNode65.Text = "Entity";
            treeNode66.Name = "AdoTransactionRuleDescriptor";
            treeNode66.Text = "ADO.NET transaction";
            treeNode67.Name = "TransactionScopeRuleDescriptor";
            treeNode67.Text = "TransactionScope transaction";
            treeNode68.Name = "Method";
            treeNode68.Text = "Method";
            treeNode69.Name = "Node3";
            treeNode69.Text = "Transaction Rules";
            treeNode70.Name = "CompareValidateRuleDescriptor";
            treeNode70.Text = "Compare";
            treeNode71.Name = "CustomValidateRuleDescriptor";
            treeNode71.Text = "Custom";
            treeNode72.Name = "EmailValidateRuleDescriptor";
            treeNode72.Text = "Email";
            treeNode73.Name = "LookupValidateRuleDescriptor";
            treeNode73.Text = "Lookup";
            treeNode74.Name = "LuhnValidateRuleDescriptor";
            treeNode74.Text = "Luhn (Mod 10)";
            treeNode75.Name = "ObjectValidateRuleDescriptor";
            treeNode75.Text = "Object";
            treeNode76.Name = "RegularExpressionValidateRuleDescriptor";
            treeNode76.Text = "RegularExpression";
            treeNode77.Name = "RequiredValidateRuleDescriptor";
            treeNode77.Text = "Required";
            treeNode78.Name = "StringValidateRuleDescriptor";
            treeNode78.Text = "String";
            treeNode79.Name = "UrlValidateRuleDescriptor";
            treeNode79.Text = "Url";
            treeNode80.Name = "Property";
            treeNode80.Text = "Property";
            treeNode81.Name = "Node1";
            treeNode81.Text = "Validation Rules";
            this.treeViewRules.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode5,
            treeNode10,
            treeNode54,
            treeNode59,
            treeNode69,
            treeNode81});
            this.treeViewRules.Size = new System.Drawing.Size(222, 371);
            this.treeViewRules.TabIndex = 7;
            this.treeViewRules.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewRules_AfterSelect);
            // 
            // labelDescription
            // 
            this.labelDescription.AccessibleName = "Label";
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(241, 12);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(35, 13);
            this.labelDescription.TabIndex = 9;
            this.labelDescription.Text = "label1";
            this.labelDescription.Visible = false;
            // 
            // NewRule
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(628, 435);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.treeViewRules);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewRule";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add New Rule";
            this.Load += new System.EventHandler(this.NewRule_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewRule_FormClosing);
            this.Resize += new System.EventHandler(this.NewRule_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TreeView treeViewRules;
        private System.Windows.Forms.Label labelDescription;
    }
}
