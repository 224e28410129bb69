using DevExpress.XtraEditors;
using Rennovel.Framework.Controls;

namespace Rennovel.Gescom.Evledor.Controls
{
    partial class ParameterControl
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

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnCustomerPath = new Rennovel.Framework.Controls.PButtonEdit();
            this.lblCustomers = new Rennovel.Framework.Controls.PLabelControl();
            this.lblInvoices = new Rennovel.Framework.Controls.PLabelControl();
            this.btnSupplierPath = new Rennovel.Framework.Controls.PButtonEdit();
            this.lblSuppliers = new Rennovel.Framework.Controls.PLabelControl();
            this.btnTemplatePath = new Rennovel.Framework.Controls.PButtonEdit();
            this.lblTemplates = new Rennovel.Framework.Controls.PLabelControl();
            this.xtraFolderBrowserDialog1 = new DevExpress.XtraEditors.XtraFolderBrowserDialog(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.btnCustomerPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnSupplierPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnTemplatePath.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCustomerPath
            // 
            this.btnCustomerPath.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCustomerPath.EnterMoveNextControl = true;
            this.btnCustomerPath.Location = new System.Drawing.Point(201, 19);
            this.btnCustomerPath.Name = "btnCustomerPath";
            this.btnCustomerPath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.btnCustomerPath.Properties.ValidateOnEnterKey = true;
            this.btnCustomerPath.Size = new System.Drawing.Size(536, 20);
            this.btnCustomerPath.TabIndex = 16;
            // 
            // lblCustomers
            // 
            this.lblCustomers.Location = new System.Drawing.Point(8, 22);
            this.lblCustomers.Name = "lblCustomers";
            this.lblCustomers.Size = new System.Drawing.Size(136, 13);
            this.lblCustomers.TabIndex = 15;
            this.lblCustomers.Text = "Chemin CFM pour les clients ";
            // 
            // lblInvoices
            // 
            this.lblInvoices.Location = new System.Drawing.Point(282, 76);
            this.lblInvoices.Name = "lblInvoices";
            this.lblInvoices.Size = new System.Drawing.Size(226, 13);
            this.lblInvoices.TabIndex = 17;
            this.lblInvoices.Text = "Chemin UNC pour les factures et note de crédit";
            // 
            // btnSupplierPath
            // 
            this.btnSupplierPath.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSupplierPath.EnterMoveNextControl = true;
            this.btnSupplierPath.Location = new System.Drawing.Point(201, 69);
            this.btnSupplierPath.Name = "btnSupplierPath";
            this.btnSupplierPath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.btnSupplierPath.Properties.ValidateOnEnterKey = true;
            this.btnSupplierPath.Size = new System.Drawing.Size(536, 20);
            this.btnSupplierPath.TabIndex = 19;
            // 
            // lblSuppliers
            // 
            this.lblSuppliers.Location = new System.Drawing.Point(8, 72);
            this.lblSuppliers.Name = "lblSuppliers";
            this.lblSuppliers.Size = new System.Drawing.Size(162, 13);
            this.lblSuppliers.TabIndex = 18;
            this.lblSuppliers.Text = "Chemin CFM pour les fournisseurs";
            // 
            // btnTemplatePath
            // 
            this.btnTemplatePath.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTemplatePath.EnterMoveNextControl = true;
            this.btnTemplatePath.Location = new System.Drawing.Point(201, 119);
            this.btnTemplatePath.Name = "btnTemplatePath";
            this.btnTemplatePath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.btnTemplatePath.Properties.ValidateOnEnterKey = true;
            this.btnTemplatePath.Size = new System.Drawing.Size(536, 20);
            this.btnTemplatePath.TabIndex = 21;
            // 
            // lblTemplates
            // 
            this.lblTemplates.Location = new System.Drawing.Point(8, 122);
            this.lblTemplates.Name = "lblTemplates";
            this.lblTemplates.Size = new System.Drawing.Size(142, 13);
            this.lblTemplates.TabIndex = 20;
            this.lblTemplates.Text = "Chemin CFM pour les modèles";
            // 
            // xtraFolderBrowserDialog1
            // 
            this.xtraFolderBrowserDialog1.SelectedPath = "xtraFolderBrowserDialog1";
            // 
            // ParameterControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnTemplatePath);
            this.Controls.Add(this.lblTemplates);
            this.Controls.Add(this.btnSupplierPath);
            this.Controls.Add(this.lblSuppliers);
            this.Controls.Add(this.lblInvoices);
            this.Controls.Add(this.btnCustomerPath);
            this.Controls.Add(this.lblCustomers);
            this.Name = "ParameterControl";
            this.Size = new System.Drawing.Size(753, 164);
            ((System.ComponentModel.ISupportInitialize)(this.btnCustomerPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnSupplierPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnTemplatePath.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private Rennovel.Framework.Controls.PButtonEdit btnCustomerPath;
        private Rennovel.Framework.Controls.PLabelControl lblCustomers;
        private PLabelControl lblInvoices;
        private PButtonEdit btnSupplierPath;
        private PLabelControl lblSuppliers;
        private PButtonEdit btnTemplatePath;
        private PLabelControl lblTemplates;
        private XtraFolderBrowserDialog xtraFolderBrowserDialog1;
    }
}
