/*
 * Checks that TrayContextMenu takes its captions from G.Language. When it is built with German
 * set, it shows German texts. After the language switches to English, RefreshCaptions replaces
 * them on the same menu, in the same item order.
 */
using System.Linq;
using System.Windows.Forms;
using AbSettings;
using CaptureAndTray.Utils;
using Xunit;

namespace CaptureAndTray.Tests
{
    public class TrayContextMenuTests
    {
        private static string[] Captions(TrayContextMenu menu)
        {
            // Items is a non-generic ToolStripItemCollection, hence the Cast before Select.
            return menu.Items.Cast<ToolStripItem>().Select(item => item.Text).ToArray();
        }

        [Fact]
        public void MenuShowsItsItemsInTheCurrentLanguage()
        {
            // The language is set before the menu is built, because the German captions must come
            // from construction alone.
            G.Language = G.GetLanguages().Single(language => language.Code == "de");
            var menu = new TrayContextMenu();
            Assert.Equal(new[] { "Kamerasymbol anzeigen", "Einstellungen", "Aktuelles Fenster aufnehmen", "Alle Bildschirme aufnehmen", "Einen Bildschirm aufnehmen", "Bereich aufnehmen", "Freihandbereich aufnehmen", "Schließen" }, Captions(menu));

            G.Language = G.GetLanguages().Single(language => language.Code == "en");
            // The same menu object is reused, so this checks that RefreshCaptions rewrites the
            // existing items rather than relying on a new menu reading the language.
            menu.RefreshCaptions();
            Assert.Equal(new[] { "Show camera icon", "Settings", "Capture current window", "Capture all displays", "Capture one display", "Capture custom area", "Capture freehand area", "Close" }, Captions(menu));
        }
    }
}
