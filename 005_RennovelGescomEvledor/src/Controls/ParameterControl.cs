/*
 * Edits three folder paths held in the CompanyParameter of a ParameterExtension: customers,
 * suppliers and templates. Each path has a button editor, and all three editors are bound to one
 * shared BindingSource. The host passes in the object through SetDataSource, and InitBindings ties
 * each editor's EditValue to its path. When an editor gets focus, the control records it. Clicking
 * that editor's first button then opens the folder browser for the recorded editor.
 */
using DevExpress.XtraEditors;
using Rennovel.Framework.API.Extensions.Interfaces;
using Rennovel.Framework.Controls;
using Rennovel.Gescom.Evledor.Models.Extensions;
using System;
using System.Windows.Forms;

namespace Rennovel.Gescom.Evledor.Controls
{
    public partial class ParameterControl : ParameterControlBase, IParameterControlExtension
    {

        private BindingSource _bindingSource;
        private PButtonEdit _selectedButtonEdit;

        public ParameterControl()
        {
            InitializeComponent();
            btnCustomerPath.GotFocus += BtnEdit_GotFocus;
            btnTemplatePath.GotFocus += BtnEdit_GotFocus;
            btnSupplierPath.GotFocus += BtnEdit_GotFocus;

            // Typed by ParameterExtension so the bindings can resolve their member paths before
            // any real data source is set.
            _bindingSource = new BindingSource(typeof(ParameterExtension), string.Empty);
        }

        public string ParameterName => "Evledor";

        public void SetDataSource(object dataSource)
        {
            if (_bindingSource != null) _bindingSource.DataSource = dataSource;
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            // Uses the editor recorded by BtnEdit_GotFocus rather than sender; it stays null until
            // one of the three editors has had focus.
            ShowFolder(_selectedButtonEdit, xtraFolderBrowserDialog1);
        }

        private void BtnEdit_GotFocus(object sender, EventArgs e)
        {
            _selectedButtonEdit = sender as PButtonEdit;
        }

        protected override void InitBindings()
        {
            base.InitBindings();
            SetBinding<PButtonEdit, object, ParameterExtension>(btnCustomerPath, ed => ed.EditValue,
                x => x.CompanyParameter.CustomerRootDirPath, _bindingSource);
            SetBinding<PButtonEdit, object, ParameterExtension>(btnSupplierPath, ed => ed.EditValue,
                x => x.CompanyParameter.SupplierRootDirPath, _bindingSource);
            SetBinding<PButtonEdit, object, ParameterExtension>(btnTemplatePath, ed => ed.EditValue,
                x => x.CompanyParameter.TemplatePath, _bindingSource);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Handlers are attached only at runtime; the count checks skip any editor whose
            // designer-added button is absent.
            if (!DesignMode)
            {
                if (btnTemplatePath.Properties.Buttons.Count > 0)
                    btnTemplatePath.Properties.Buttons[0].Click += BtnEdit_Click;
                if (btnCustomerPath.Properties.Buttons.Count > 0)
                    btnCustomerPath.Properties.Buttons[0].Click += BtnEdit_Click;
                if (btnSupplierPath.Properties.Buttons.Count > 0)
                    btnSupplierPath.Properties.Buttons[0].Click += BtnEdit_Click;
            }
        }
    }
}
