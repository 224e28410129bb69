/*
 * Hosts a labelled cell that, when its holder Grid loads, copies the string in TB's Tag into TB's
 * Text. The TextInside dependency property is registered with a change callback that does nothing.
 * A left-button press on the holder only sets a private flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UserControls
{
    /// <summary> Containerized cell with custom themes. </summary>
    public partial class LabeledTextControl : UserControl
    {
        #region Constructors, Dependency properties ... 

        private bool isPressed;

        public LabeledTextControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The metadata gives no default value, so TextInside starts as null.
        /// </summary>
        public static readonly DependencyProperty TextInsideProperty = DependencyProperty.Register("TextInside", typeof(string), typeof(LabeledTextControl), new PropertyMetadata(new PropertyChangedCallback(OnTextInsideChanged)));
        public String TextInside
        {
            get => (string)GetValue(TextInsideProperty);
            set => SetValue(TextInsideProperty, value);
        }
        #endregion
        #region Events

        private static void OnTextInsideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { }
        #endregion
        #region Methods ... 

        private void OnHolderMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                isPressed = true;
        }
        private void OnHolderLoaded(object sender, RoutedEventArgs e)
        {
            // A sender that is not a Grid makes the cast null and .Tag throw; a Tag on TB that is
            // not a string sets TB.Text to null.
            var key = (sender as Grid).Tag as string;

            if (string.IsNullOrWhiteSpace(key))
                TB.Text = TB.Tag as string;
            else
                TB.Text = TB.Tag as string;
        }
        #endregion
    }
}
