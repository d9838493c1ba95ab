/*
 * Tests the launch dialog's button and link captions, and that Enter and Escape close it with Yes
 * and Cancel. It shows the dialog for real on an X display and sends the keys with xdotool.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObtaTro.Tests
{
    public class MyMessageBoxTests
    {
        /// <summary>
        /// Shows the dialog on the X display and presses the key there with xdotool, as a person would.
        /// </summary>
        private static DialogResult showAndPress(string key)
        {
            using (var dialog = new MyMessageBox())
            using (var timeout = new Timer { Interval = 10000 })
            {
                dialog.Shown += (sender, args) => Process.Start("xdotool", "windowfocus --sync " + dialog.Handle + " key " + key);
                // If the key never arrives, the timer closes the dialog with Abort after 10
                // seconds, so ShowDialog returns and the assertion fails instead of hanging.
                timeout.Tick += (sender, args) => dialog.DialogResult = DialogResult.Abort;
                timeout.Start();
                return dialog.ShowDialog();
            }
        }

        [Fact]
        public void OpensWithButtonsAndHelpLinkAndAnswersEnterAndEsc()
        {
            using (var dialog = new MyMessageBox())
            {
                var texts = new[] { "myButtonLaunch", "myButtonClose", "myLinkLabel" }
                    .Select(name => dialog.Controls.Find(name, true).Single().Text).ToArray();
                Assert.Equal(new[] { "Launch TordaZa Profiler", "Close", "Help" }, texts);
            }
            Assert.Equal(DialogResult.Yes, showAndPress("Return"));
            Assert.Equal(DialogResult.Cancel, showAndPress("Escape"));
        }
    }
}
