// Stand-in for the called members of DevExpress.XtraEditors: a button edit (a TextBox with buttons)
// and a folder browser dialog over System.Windows.Forms.FolderBrowserDialog.
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.Controls
{
    public class EditorButton
    {
        public event EventHandler Click;

        internal void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class EditorButtonCollection
    {
        private readonly List<EditorButton> _buttons = new List<EditorButton>();

        internal event Action<EditorButton> Added;

        public int Count => _buttons.Count;

        public EditorButton this[int index] => _buttons[index];

        public void AddRange(EditorButton[] buttons)
        {
            foreach (EditorButton button in buttons)
            {
                _buttons.Add(button);
                Added?.Invoke(button);
            }
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemButtonEdit : ISupportInitialize
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        /// <summary>Enter writes the edited value to the bound data source.</summary>
        public bool ValidateOnEnterKey { get; set; }

        // The stand-in applies every change at once, so there is nothing to defer.
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraEditors
{
    public class ButtonEdit : Control
    {
        private readonly TextBox _textBox = new TextBox { Dock = DockStyle.Fill };

        public ButtonEdit()
        {
            Properties.Buttons.Added += AddButton;
            _textBox.TextChanged += (s, e) => EditValueChanged?.Invoke(this, EventArgs.Empty);
            _textBox.GotFocus += (s, e) => OnGotFocus(e);
            _textBox.KeyDown += TextBox_KeyDown;
            Controls.Add(_textBox);
        }

        public event EventHandler EditValueChanged;

        public RepositoryItemButtonEdit Properties { get; } = new RepositoryItemButtonEdit();

        /// <summary>Enter moves the focus to the next control.</summary>
        public bool EnterMoveNextControl { get; set; }

        /// <summary>
        /// EditValue is always a string here and reads back empty after null is set, unlike
        /// DevExpress, which keeps the object assigned.
        /// </summary>
        public object EditValue { get => _textBox.Text; set => _textBox.Text = value?.ToString() ?? string.Empty; }

        private void AddButton(EditorButton editorButton)
        {
            Button button = new Button { Text = "...", Width = 24, Dock = DockStyle.Right };
            // The editor takes the focus before the button's Click is raised.
            button.Click += (s, e) => { _textBox.Focus(); editorButton.PerformClick(); };
            Controls.Add(button);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            if (Properties.ValidateOnEnterKey)
                foreach (Binding binding in DataBindings)
                    binding.WriteValue();
            if (EnterMoveNextControl)
                Parent?.SelectNextControl(this, true, true, true, true);
        }
    }

    public class XtraFolderBrowserDialog : Component
    {
        public XtraFolderBrowserDialog(IContainer container)
        {
            container.Add(this);
        }

        public string SelectedPath { get; set; }

        public DialogResult ShowDialog(IWin32Window owner = null)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = SelectedPath ?? string.Empty })
            {
                DialogResult result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                    SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
