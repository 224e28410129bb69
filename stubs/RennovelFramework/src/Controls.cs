// Stand-in for the ERP host framework: its controls and the base of a settings page.
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using System;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace Rennovel.Framework.Controls
{
    public class PXtraTabPage : XtraTabPage
    {
        /// <summary>Name of the host tab page this page is placed before.</summary>
        public string BeforeTabName { get; set; }
    }

    public class PButtonEdit : ButtonEdit
    {
    }

    /// <summary>A label that sizes itself to its text, as the host's label control does.</summary>
    public class PLabelControl : Label
    {
        public PLabelControl()
        {
            AutoSize = true;
        }
    }

    /// <summary>A settings page; its bindings are made when it loads.</summary>
    public class ParameterControlBase : UserControl
    {
        protected override void OnLoad(EventArgs e)
        {
            if (!DesignMode)
                InitBindings();
            base.OnLoad(e);
        }

        protected virtual void InitBindings() { }

        /// <summary>Binds the control's property to the source's member path, written back on each change.</summary>
        protected void SetBinding<TControl, TValue, TSource>(TControl control, Expression<Func<TControl, TValue>> controlProperty,
            Expression<Func<TSource, TValue>> sourceProperty, BindingSource bindingSource) where TControl : Control
        {
            control.DataBindings.Add(MemberPath(controlProperty.Body), bindingSource, MemberPath(sourceProperty.Body), true,
                DataSourceUpdateMode.OnPropertyChanged);
        }

        /// <summary>Lets the user pick a folder for the editor, starting from its current path.</summary>
        protected void ShowFolder(PButtonEdit buttonEdit, XtraFolderBrowserDialog dialog)
        {
            if (buttonEdit == null)
                return;
            dialog.SelectedPath = buttonEdit.EditValue as string;
            if (dialog.ShowDialog(this) == DialogResult.OK)
                buttonEdit.EditValue = dialog.SelectedPath;
        }

        private static string MemberPath(Expression expression)
        {
            if (expression is UnaryExpression conversion)
                expression = conversion.Operand;
            MemberExpression member = (MemberExpression)expression;
            return member.Expression is MemberExpression ? MemberPath(member.Expression) + "." + member.Member.Name : member.Member.Name;
        }
    }
}
