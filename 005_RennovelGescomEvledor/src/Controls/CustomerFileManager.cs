using RenneBex;
using Rennovel.Framework.Models.Entities;
using Rennovel.Gescom.Evledor.Models.Extensions.Parameters;
using Rennovel.Gescom.Evledor.ViewModels.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Rennovel.Gescom.Evledor.Controls
{
    /// <summary>
    /// Content of the partner's "CFM" tab: the files of the partner's folder, a preview of the
    /// selected file beside them, and a menu that adds a copy of a template to the folder.
    /// </summary>
    public partial class CustomerFileManager : UserControl
    {
        private readonly PartnerViewModelExtension _viewModel;
        private string _partnerDirPath;

        /// <summary>
        /// True while InitPreferences applies the stored values, so the change handlers do not
        /// save them back.
        /// </summary>
        private bool _applyingPreferences;

        /// <summary>
        /// The partner's folder comes through the PartnerDirPath binding; the view model receives
        /// the user's display changes.
        /// </summary>
        public CustomerFileManager(Partner partner, PartnerViewModelExtension vm)
        {
            InitializeComponent();
            _viewModel = vm;
            // Hooked after InitializeComponent: setting the designer's distance can raise
            // SplitterMoved, and that is no user's move.
            splitContainer.SplitterMoved += SplitContainer_SplitterMoved;
            // Docked is not a list mode (see ApplyViewState), so it gets no entry.
            foreach (ViewState state in Enum.GetValues(typeof(ViewState)))
            {
                if (state != ViewState.Docked)
                    btnViewState.DropDownItems.Add(new ToolStripMenuItem(state.ToString(), null, ViewStateItem_Click) { Tag = state });
            }
        }

        /// <summary>
        /// The partner's folder; the list shows it when the folder exists (the view model creates
        /// it when the partner is loaded).
        /// </summary>
        public string PartnerDirPath
        {
            get => _partnerDirPath;
            set
            {
                _partnerDirPath = value;
                // The shell takes full paths only; a relative company path is read from the
                // current folder, as the view model did when it created the folder.
                if (Directory.Exists(value))
                    shellListView.Path = Path.GetFullPath(value);
            }
        }

        /// <summary>
        /// Offers each template under "new from a template"; choosing one copies it into the
        /// partner's folder.
        /// </summary>
        public void OnTemplatesLoaded(List<FileInfo> templates)
        {
            foreach (FileInfo template in templates)
                btnTemplates.DropDownItems.Add(new ToolStripMenuItem(template.Name, null, TemplateItem_Click) { Tag = template });
            btnTemplates.Visible = btnTemplates.DropDownItems.Count > 0;
        }

        /// <summary>
        /// Applies the connected user's view mode, splitter position and preview flag.
        /// </summary>
        public void InitPreferences()
        {
            UserParameterExtension preferences = Evledor.ParametersExtensions.UserParameter;
            _applyingPreferences = true;
            try
            {
                ApplyViewState(preferences.ViewState);
                // A position saved in a wider window is brought back within the container.
                int maxDistance = splitContainer.Width - splitContainer.Panel2MinSize - splitContainer.SplitterWidth;
                splitContainer.SplitterDistance = Math.Max(splitContainer.Panel1MinSize, Math.Min((int)Math.Round(preferences.SplitterPosition), maxDistance));
                btnPreview.Checked = preferences.PreviewActivated;
                splitContainer.Panel2Collapsed = !preferences.PreviewActivated;
            }
            finally
            {
                _applyingPreferences = false;
            }
        }

        /// <summary>
        /// Docked, the add-on's default layout (the list with the preview pane docked beside it,
        /// shown or hidden by PreviewActivated), leaves the list in its own default mode, Details;
        /// every other value is a list mode.
        /// </summary>
        private void ApplyViewState(ViewState state)
        {
            shellListView.ViewState = state == ViewState.Docked ? ViewState.Details : state;
            foreach (ToolStripMenuItem item in btnViewState.DropDownItems)
                item.Checked = (ViewState)item.Tag == shellListView.ViewState;
        }

        private void ViewStateItem_Click(object sender, EventArgs e)
        {
            ViewState state = (ViewState)((ToolStripItem)sender).Tag;
            ApplyViewState(state);
            _viewModel.SaveViewStateParameter(state);
        }

        private void SplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (!_applyingPreferences)
                _viewModel.SaveSplitterPositionParameter(splitContainer.SplitterDistance);
        }

        private void BtnPreview_CheckedChanged(object sender, EventArgs e)
        {
            if (_applyingPreferences)
                return;
            splitContainer.Panel2Collapsed = !btnPreview.Checked;
            _viewModel.SavePreviewParameter(btnPreview.Checked);
        }

        /// <summary>
        /// Copies the template into the partner's folder; an existing file of that name is kept
        /// and the copy is numbered, e.g. "Devis (2).docx".
        /// </summary>
        private void TemplateItem_Click(object sender, EventArgs e)
        {
            FileInfo template = (FileInfo)((ToolStripItem)sender).Tag;
            string name = Path.GetFileNameWithoutExtension(template.Name);
            string target = Path.Combine(PartnerDirPath, template.Name);
            for (int i = 2; File.Exists(target); i++)
                target = Path.Combine(PartnerDirPath, $"{name} ({i}){template.Extension}");
            try
            {
                template.CopyTo(target);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, template.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
