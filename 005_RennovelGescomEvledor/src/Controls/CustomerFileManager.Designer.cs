namespace Rennovel.Gescom.Evledor.Controls
{
    partial class CustomerFileManager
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
            this.shellControlConnector = new RenneBex.ShellControlConnector();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.btnTemplates = new System.Windows.Forms.ToolStripDropDownButton();
            this.btnViewState = new System.Windows.Forms.ToolStripDropDownButton();
            this.btnPreview = new System.Windows.Forms.ToolStripButton();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.shellListView = new RenneBex.ShellListView();
            this.shellFilePreview = new RenneBex.ShellFilePreview();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.shellListView)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnTemplates,
            this.btnViewState,
            this.btnPreview});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(800, 25);
            this.toolStrip.TabIndex = 0;
            // 
            // btnTemplates
            // 
            this.btnTemplates.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnTemplates.Name = "btnTemplates";
            this.btnTemplates.Text = "Nouveau depuis un modèle";
            this.btnTemplates.Visible = false;
            // 
            // btnViewState
            // 
            this.btnViewState.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnViewState.Name = "btnViewState";
            this.btnViewState.Text = "Affichage";
            // 
            // btnPreview
            // 
            this.btnPreview.CheckOnClick = true;
            this.btnPreview.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Text = "Aperçu";
            this.btnPreview.CheckedChanged += new System.EventHandler(this.BtnPreview_CheckedChanged);
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer.Location = new System.Drawing.Point(0, 25);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.shellListView);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.shellFilePreview);
            this.splitContainer.Size = new System.Drawing.Size(800, 475);
            this.splitContainer.SplitterDistance = 400;
            this.splitContainer.TabIndex = 1;
            // 
            // shellListView
            // 
            this.shellListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.shellListView.Name = "shellListView";
            this.shellListView.ShellControlConnector = this.shellControlConnector;
            this.shellListView.TabIndex = 0;
            // 
            // shellFilePreview
            // 
            this.shellFilePreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.shellFilePreview.Name = "shellFilePreview";
            this.shellFilePreview.ShellControlConnector = this.shellControlConnector;
            this.shellFilePreview.TabIndex = 0;
            // 
            // CustomerFileManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.toolStrip);
            this.Name = "CustomerFileManager";
            this.Size = new System.Drawing.Size(800, 500);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.shellListView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private RenneBex.ShellControlConnector shellControlConnector;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripDropDownButton btnTemplates;
        private System.Windows.Forms.ToolStripDropDownButton btnViewState;
        private System.Windows.Forms.ToolStripButton btnPreview;
        private System.Windows.Forms.SplitContainer splitContainer;
        private RenneBex.ShellListView shellListView;
        private RenneBex.ShellFilePreview shellFilePreview;
    }
}
