/*
 * Shows a popup listing the keyboard shortcuts with only an OK button, and fills its title, button
 * text and content from application resources once the XAML is loaded.
 */
using System.Windows.Controls;
using Lantalix.IQMediaPlayer.Properties;
using Dalvator.Widgets.WPF;
using IQMP;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// Interaction logic for KeyboardShortcutsDialog.xaml
    /// </summary>
    public partial class KeyboardShortcutsDialog : Popup
    {
        public KeyboardShortcutsDialog ( )
        {
            InitializeComponent();
            InitializeTexts();
        }

        private void InitializeTexts ( )
        {
            HideCancelButton(true);
            SetOkString(Properties.Resources.OK);

            Title = Properties.Resources.KeyboardShortcutsMenu;

            // The shortcut text passes through two chained Replace calls whose search and
            // replacement strings come from FormLoader.ReplacePath, so the shown text can differ
            // from the raw resource.
            contentTextBox.Text = Properties.Resources.KeyboardShortcuts.Replace(FormLoader.ReplacePath(32910), FormLoader.ReplacePath(9891)).Replace(FormLoader.ReplacePath(32919), FormLoader.ReplacePath(32924));
        }
    }
}
