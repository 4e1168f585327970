/*
 * Serves each caption as a property that chooses the German or English text on every read, so
 * captions follow the current language without a new instance. Code reaches the shared instance
 * through C.L, and the settings window binds to it through C.Language. Any language code other
 * than the German one gets English.
 */
using AbSettings;

namespace Schirmfoto.Utils
{
    /// <summary>
    /// The program's captions and messages in the current language (G.Language).
    /// </summary>
    public class Language
    {
        public static Language Instance { get; } = new Language();

        public bool IsGerman()
        {
            // The code must match exactly, so a regional code such as a German one with a country
            // suffix gets English.
            return G.Language.Code == "de";
        }

        /// <summary>
        /// Evaluated at each getter call rather than once, which is how every caption follows the
        /// current language.
        /// </summary>
        private string Pick(string german, string english)
        {
            return IsGerman() ? german : english;
        }

        public string Settings { get { return Pick("Einstellungen", "Settings"); } }

        public string ShowCameraIcon { get { return Pick("Kamerasymbol anzeigen", "Show camera icon"); } }

        public string Close { get { return Pick("Schließen", "Close"); } }

        public string CaptureCurrentWindow { get { return Pick("Aktuelles Fenster aufnehmen", "Capture current window"); } }

        public string CaptureAllDisplays { get { return Pick("Alle Bildschirme aufnehmen", "Capture all displays"); } }

        public string CaptureSpecificMonitor { get { return Pick("Einen Bildschirm aufnehmen", "Capture one display"); } }

        public string CaptureCustomArea { get { return Pick("Bereich aufnehmen", "Capture custom area"); } }

        public string CaptureFreehandArea { get { return Pick("Freihandbereich aufnehmen", "Capture freehand area"); } }

        public string EmptyDataUrl { get { return Pick("Die Webseite hat kein Bild geschickt.", "The web page sent no image."); } }

        public string EmptyDataUrlHint { get { return Pick("Leere Aufnahme", "Empty capture"); } }

        public string GeometryNotClosed { get { return Pick("Die Form ist nicht geschlossen.", "The shape is not closed."); } }

        public string GeometryNotClosedHint { get { return Pick("Offene Form", "Open shape"); } }

        /// <summary>
        /// The same text in both languages, so it skips Pick.
        /// </summary>
        public string Version { get { return "Version: "; } }

        public string CheckForUpdates { get { return Pick("Nach Updates suchen", "Check for updates"); } }

        public string Logs { get { return Pick("Protokolle", "Logs"); } }

        public string LanguageMissing { get { return Pick("Ihre Sprache fehlt?", "Your language is missing?"); } }

        public string PlayCameraSound { get { return Pick("Kamerageräusch abspielen", "Play camera sound"); } }

        public string StartWithWindows { get { return Pick("Mit Windows starten", "Start with Windows"); } }

        public string UsePrintKey { get { return Pick("Druck-Taste verwenden", "Use the Print key"); } }

        /// <summary>
        /// The placeholder takes the newer Version in CheckForUpdates; e.g. 1.4.0 gives "Version
        /// 1.4.0 is available."
        /// </summary>
        public string UpdateAvailable { get { return Pick("Version {0} ist verfügbar.", "Version {0} is available."); } }

        public string UpToDate { get { return Pick("Schirmfoto ist aktuell.", "Schirmfoto is up to date."); } }

        public string UpdateCheckFailed { get { return Pick("Die Suche nach Updates ist fehlgeschlagen.", "The update check failed."); } }
    }
}
