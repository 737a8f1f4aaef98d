using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using VelreBex.Model;
using VelreBex.Server;
using System.Net.Http;

namespace VelreBex.Request
{
    /// <summary>
    /// Returns the theme configured on the server.
    /// The response can either be a light theme (IxleTixSolutions) or a dark theme (IxleTixStudio).
    /// </summary>
    /// <example>
    /// {
    ///   "Data": {
    ///     "Strings": {
    ///       "AddToBookmarks": "Zu Favoriten hinzufügen",
    ///       "Adhoc": "Adhoc",
    ///       "AdhocReports": "Adhoc Reports",
    ///       "Bookmarks": "Favoriten",
    ///       "Caption": "Caption",
    ///       "ClearAll": "Alle löschen",
    ///       "ClearAppendedValues": "Clear Appended Values" (translate these 2 as 'Alle zusätzlichen Werte löschen'),
    ///       "ClearComparison": "Vergleich löschen",
    ///       "ClearData": "Clear Data" (translate these 2 as 'Daten löschen'),
    ///       "ClearEverything": "Clear Everything" ('Alles löschen'),
    ///       "ClearFilter": "Filter löschen",
    ///       "ClearFilters": "Alle Filter löschen",
    ///       "ClearSearch": "Suche löschen",
    ///       "ClearSorting": "Sortierung löschen",
    ///       "CompareToPrevious": "Mit dem Vorjahr vergleichen",
    ///       "Copy": "Kopieren",
    ///       "CopyAppended": "Kopiere zusätzlichen Wert",
    ///       "CopyAppendedDec": "Kopiere zusätzlichen Wert als Dezimalzahl",
    ///       "CopyAppendedNum": "Kopiere zusätzlichen Wert als Zahl",
    ///       "CopyAsLink": "Als Link kopieren",
    ///       "CopyAsLinkAppended": "Kopiere als Link mit zusätzlichen Werten",
    ///       "CopyContent": "Inhalt kopieren",
    ///       "DefaultValue": "Default Value" (Text Expression),
    ///       "DoubleClickToEnter": "Hier Text und Zahlenwerte eingeben",
    ///       "DyamicValue": "Dynamic Value" (Text Expression),
    ///       "Filtered": "gefiltert",
    ///       "Formulas": "Formeln",
    ///       "FtAppendedDecLabel": "Kopiere zusätzlichen Wert als Dezimalzahl in Textfeld unter Mauszeiger",
    ///       "FtAppendedNumLabel": "Kopiere zusätzlichen Wert als Zahl in Textfeld unter Mauszeiger",
    ///       "FtAppendedValueLabel": "Kopiere zusätzlichen Wert (gewöhnlich Notizen, Änderungsgründe) in Textfeld unter Mauszeiger",
    ///       "FtAsLinkAppended": "Kopiere als Link mit zusätzlichen Werten in Textfeld mit Link unter Mauszeiger",
    ///       "FtAsLinkLabel": "Kopiere als Link in Textfeld mit Link unter Mauszeiger",
    ///       "FtCopyCell": "Im Textfeld unter Mauszeiger befindet sich der Zelleninhalt; falsch formatierten Inhalt in eine Excel-Tabelle anders einfügen, Einfügen-Anweisung wählen",
    ///       "FtCopyLabel": "Kopiere Zelleninhalt (sichtbarer Inhalt) in Textfeld mit Link unter Mauszeiger",
    ///       "Go": "Los",
    ///       "MaximizePreview": "Vollbild",
    ///       "MinimizePreview": "Vollbild beenden",
    ///       "Name": "Name",
    ///       "OpenPreview": "Vorschau öffnen",
    ///       "Reports": "Reports",
    ///       "RowsAndColsFlip": "Zeilen/Spalten wechseln",
    ///       "Save": "Sichern",
    ///       "SaveAs": "Sichern Als...",
    ///       "Settings": "Optionen",
    ///       "ShowCompleteFormula": "Zeige vollständige Formel",
    ///       "ShowDescendants": "Untergeordnete anzeigen",
    ///       "StdReports": "Standard Reports",
    ///       "Type": "Typ",
    ///       "Value": "Wert",
    ///       "WriteBack": "WriteBack"
    ///     },
    ///     "Colors": {
    ///       "BarChart_Color1": "#cfc",
    ///       "BarChart_Color2": "#cfc"
    ///     }
    ///   },
    ///   "Meta": {
    ///     "Code": 200,
    ///     "Message": "success."
    ///   }
    /// }
    /// </example>
    public class ThemeRequest : IApiRequest<Theme>, IRequest<Theme>
    {
        /// <summary>
        /// Gets the method name.
        /// </summary>
        public string Method { get; } = "retrieveTheme";

        /// <summary>
        /// Gets an empty response used as faillback when response is empty because of error.
        /// </summary>
        /// <returns>The empty response fallback.</returns>
        [JsonIgnore]
        public Theme EmptyResponseFallback { get; } = null;

        /// <summary>
        /// The theme identifier.
        /// </summary>
        private Guid identifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VelreBex.Request.ThemeRequest"/> class.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        public ThemeRequest(Guid identifier)
        {
            // Each theme id gets its own cache entry, for example "retrieveTheme " followed by the
            // Guid.
            this.CacheKey = this.Method + " " + identifier.ToString();
            this.identifier = identifier;
        }

        /// <summary>
        /// Gets the cache key.
        /// </summary>
        /// <value>The cache key.</value>
        [JsonIgnore]
        public string CacheKey { get; private set; }

        /// <summary>
        /// Gets the resource key.
        /// </summary>
        /// <value>The resource key.</value>
        [JsonIgnore]
        public string ResourceKey { get { return this.CacheKey; }}

        /// <summary>
        /// Processes the http response.
        /// </summary>
        /// <returns>The http response.</returns>
        /// <param name="response">Response.</param>
        /// <param name="server">Server.</param>
        public Task ProcessResponse(Theme response, IServer server)
        {
            // Saving theme identifier to the payload, for there aren't on request/response itself,
            // however it's needed to do theme switching and update the json files
            // VERY IMPORTANT
            response.Identifier = identifier.ToString();
            // The server response holds no theme id, so it is added here from the request.
            return Task.CompletedTask;
        }
    }
}
