/*
 * Shows a fixed German help text in a modal, resizable WinForms window on request. The text is
 * held as a single string constant and is never changed at runtime. ShowHelp builds a new form on
 * each call, shows it modally over the given owner and blocks until the user closes it. The fonts
 * and the form are disposed once the method returns, so nothing is kept between calls.
 */
#nullable disable
namespace App.Dle
{

    /// <summary>
    /// Static holder with no instance state, so ShowHelp can be called from any form without setup;
    /// each call starts from a new window.
    /// </summary>
    public static class HelpDialog
    {

        private const string _hilfe = "Erläuterung zum Gleichzeitigkeitsfaktor\n"
            + "Dezentrale elektrische Trinkwassererwärmung – Berechnungsgrundlagen\n"
            + "════════════════════════════════════════════════════════════════════════════════════════\n\n"
            + "1. ANLASS UND FRAGESTELLUNG\n"
            + "────────────────────────────\n"
            + "Für Bauvorhaben sind die elektrischen Anschlusswerte für die dezentrale Trinkwasser\u00ADerwärmung mit Elektro-Durchlauferhitzern (E-DLH) zu ermitteln. Da nicht alle Geräte gleichzeitig in Betrieb sind, wird die tatsächlich gleichzeitig auftretende Leistung über einen Gleichzeitigkeitsfaktor ϕ < 1 abgeschätzt.\n\n"
            + "Die Wahl der Berechnungsformel hat erheblichen Einfluss auf die Auslegung von Hausanschluss, Transformator und Zuleitung. Diese Anwendung berechnet intern mehrere Varianten und stellt die technisch belastbarsten in der Zusammenfassung gegenüber. Als Referenz dient stets die installierte Gesamtleistung P_inst.\n\n\n"
            + "2. HINTERGRUND: WAS IST DER GLEICHZEITIGKEITSFAKTOR?\n"
            + "──────────────────────────────────────────────────────\n"
            + "Der Gleichzeitigkeitsfaktor ϕ (auch g oder Gleichzeitigkeitsgrad genannt) ist ein dimensionsloser Faktor zwischen 0 und 1. Er gibt an, welcher Anteil der installierten Gesamtleistung im ungünstigsten erwartbaren Betriebsfall tatsächlich gleichzeitig abgerufen wird.\n\n"
            + "    Gleichzeitige Leistung:  P_glz = ϕ · P_inst\n\n"
            + "Mit zunehmender Anzahl gleichartiger Verbraucher N sinkt ϕ, weil die Wahrscheinlichkeit, dass alle Geräte exakt zur gleichen Zeit laufen, statistisch abnimmt. In der Praxis werden empirische Näherungsformeln vom Typ\n\n"
            + "    ϕ = a + b/√N   bzw.   ϕ = a + b/N + c/√N\n\n"
            + "verwendet. Die Koeffizienten a, b und c werden aus Messreihen, Erfahrungswerten und statistischen Auswertungen abgeleitet.\n\n\n"
            + "3. CLUSTER – GRUPPENBILDUNG GLEICHARTIGER VERBRAUCHER\n"
            + "──────────────────────────────────────────────────────\n"
            + "Die Gleichzeitigkeitsformeln gelten nur für gleichartige Verbraucher. Eine Küchenzeile und ein Duschbad haben unterschiedliche Nutzungsprofile – sie dürfen nicht in dasselbe N gesteckt werden. Deshalb bildet die Anwendung sogenannte Cluster.\n\n"
            + "Ein Cluster fasst alle Räume mit identischem Raumtyp UND identischer Geräteleistung zusammen – über alle Etagen und Wohneinheiten hinweg. Für jeden Cluster wird N (Gesamtstückzahl) ermittelt und die Gleichzeitigkeitsrechnung separat durchgeführt. Die gleichzeitige Leistung aller Cluster wird abschließend summiert.\n\n"
            + "Beispiel:\n"
            + "┌─────────────────────────────────────────────────────────────┐\n"
            + "│  Cluster  │  Raumtyp         │  Gerät            │  N (Stk) │\n"
            + "│─────────────────────────────────────────────────────────────│\n"
            + "│  1        │  Duschbad        │  Clage ISX 24 kW  │  12      │\n"
            + "│  2        │  Küchenzeile     │  E-DLH 11 kW      │  12      │\n"
            + "│  3        │  Ausgussbecken   │  E-DLH 11 kW      │  12      │\n"
            + "│  4        │  Handwaschbecken │  E-DLH 3,7 kW     │  12      │\n"
            + "└─────────────────────────────────────────────────────────────┘\n"
            + "Küchenzeile und Ausgussbecken haben zwar dieselbe Geräteleistung,\n"
            + "bilden aber getrennte Cluster, weil der Raumtyp verschieden ist.\n\n"
            + "Die Cluster-Anzahl in der Zusammenfassung dient als Plausibilitätsprüfung:\n"
            + "Bei 3 Etagen × 4 Raumtypen sind 4 Cluster zu erwarten. Erscheinen mehr,\n"
            + "wurde für denselben Raumtyp in verschiedenen Etagen eine unterschiedliche\n"
            + "Geräteleistung eingetragen.\n\n"
            + "Wohneinheiten (WE) mit einer Anzahl > 1 werden in der Berechnung voll\n"
            + "multipliziert: 5 WE mit je 1 Duschbad ergeben N = 5 für diesen Cluster.\n\n\n"
            + "4. DIN 18015-1 / VDN – BILD 4, KURVE 1\n"
            + "──────────────────────────────────────────\n"
            + "Kurve 1: mit elektrischer Warmwasserbereitung für Bade- oder Duschzwecke\n\n"
            + "Die Anwendung entnimmt den Gleichzeitigkeitsfaktor ϕ direkt aus dem Diagramm\n"
            + "Bild 4 der DIN 18015-1 per log-linearer Interpolation zwischen abgelesenen\n"
            + "Stützwerten. Die Stützwerte wurden an den I_z-Linien des Diagramms kalibriert\n"
            + "(63/100/125/160/200/250 A bei 400 V, 3-phasig):\n\n"
            + "┌──────────────────────────────────────────────────┐\n"
            + "│  N (Wohnungen)  │  ϕ (Kurve 1)  │  Kalibrierung  │\n"
            + "│─────────────────────────────────────────────────  │\n"
            + "│       1         │   1,000       │                │\n"
            + "│       2         │   0,750       │                │\n"
            + "│       5         │   0,557       │                │\n"
            + "│       6         │   0,519       │  I_z =  63 A   │\n"
            + "│      10         │   0,495       │  I_z = 100 A   │\n"
            + "│      15         │   0,412       │  I_z = 125 A   │\n"
            + "│      25         │   0,317       │  I_z = 160 A   │\n"
            + "│      40         │   0,248       │  I_z = 200 A   │\n"
            + "│      70         │   0,177       │  I_z = 250 A   │\n"
            + "│     100         │   0,143       │                │\n"
            + "└──────────────────────────────────────────────────┘\n\n"
            + "Bewertung:\n"
            + "Normkonformer Ansatz für Wohngebäude mit dezentraler elektrischer Warmwasser\u00AD\n"
            + "bereitung. Die Kurve gilt für die Gesamtanschlussleistung (Warmwasser und\n"
            + "Allgemein). Vor verbindlicher Auslegung ist das Ergebnis mit dem zuständigen\n"
            + "Netzbetreiber abzustimmen.\n\n\n"
            + "5. EISBÄR DLE-CONTROLLER\n"
            + "─────────────────────────\n"
            + "    P_glz = ⌈N · 0,10⌉ × P_gerät\n\n"
            + "Konzept:\n"
            + "Der EisBär DLE-Controller steuert die Geräte aktiv und stellt sicher, dass zu jedem Zeitpunkt maximal 10 % aller installierten Geräte gleichzeitig mit Volllast laufen. Durch die Deckelung (Aufrunden ⌈·⌉) ist auch bei kleinen Gerätezahlen mindestens ein Gerät mit voller Leistung gesichert.\n\n"
            + "Vorteile:\n"
            + "• Liefert in der Regel die niedrigsten Gleichzeitigkeitswerte aller Varianten\n"
            + "• Reduzierung der erforderlichen Anschlussleistung und der Netzanschlusskosten\n"
            + "• Geringere Baukostenzuschüsse (BKZ) des Netzbetreibers\n"
            + "• Komforteinbuße für Nutzer in der Praxis nicht spürbar\n\n"
            + "Voraussetzung:\n"
            + "Einsatz des EisBär DLE-Controllers (Clage ISX-Geräte mit Modbus-Schnittstelle).\n"
            + "Die Anwendung berechnet das erforderliche Controller-Angebot automatisch\n"
            + "auf Basis der Anzahl steuerbarer Geräte (Clage ISX).\n\n"
            + "Erfahrungswerte:\n"
            + "Aus vergleichbaren realisierten Projekten der Nordwind Haustechnik KG zeigt sich,\n"
            + "dass mit einer Verbundsteuerung die rechnerisch ermittelte gleichzeitige Leistung\n"
            + "um 20 % bis 30 % gegenüber dem ungesteuerten Betrieb reduziert werden kann.\n\n\n"
            + "6. QUELLEN UND WEITERFÜHRENDE LITERATUR\n"
            + "─────────────────────────────────────────\n"
            + "Normen und Regelwerke:\n"
            + "• DIN 18015-1 – Elektrische Anlagen in Wohngebäuden, Teil 1: Planungsgrundlagen\n"
            + "• DIN 18015-2 – Elektrische Anlagen in Wohngebäuden, Teil 2: Mindestausstattung\n"
            + "• DIN 18015-5 – Mindestausstattung für Telekommunikation und Lastmanagement\n"
            + "• VDE-AR-N 4100 – Technische Anschlussregeln Niederspannung (TAR NS), Stand 2019-04\n"
            + "• DIN VDE 0100-100 – Errichten von Niederspannungsanlagen\n\n"
            + "Fachbücher:\n"
            + "• Recknagel / Sprenger / Albers – Taschenbuch für Heizung und Klimatechnik\n"
            + "• Pistohl / Rechenauer / Scheuerer – Handbuch der Gebäudetechnik, Band 2\n"
            + "• Kiefer / Schmolke – ABB-Schaltanlagen-Handbuch\n\n"
            + "Verbände und Hersteller:\n"
            + "• ZVEH, ZVEI, VDE/FNN – Anwendungsregeln und Hinweispapiere\n"
            + "• Stiebel Eltron, AEG Haustechnik, CLAGE GmbH – Planungsunterlagen DLE-Cluster\n\n\n"
            + "7. HINWEIS ZUR VERBINDLICHKEIT\n"
            + "────────────────────────────────\n"
            + "Diese Erläuterung dient ausschließlich der internen Nachvollziehbarkeit und der Diskussion zwischen Planer, Auftraggeber und Netzbetreiber. Die endgültige Festlegung der Anschlussleistung erfolgt verbindlich durch den zuständigen Verteilnetzbetreiber im Rahmen des Anmelde- und Inbetriebsetzungsverfahrens.\n\n\n"
            + "════════════════════════════════════════════════════════════════════════════════════════\n"
            + "© 2026 Nordwind Haustechnik KG · Gebäudesystemtechnik EIB/KNX\n"
            + "Musterweg 1 · D-00000 Musterstadt · Tel. +49 (0) 0000-000000 · info@nordwind.example\n";

        /// <summary>
        /// Builds the dialog, fills it with the help constant and shows it modally over owner; the
        /// call returns only after the window is closed. The dialog result is not returned.
        /// </summary>
        public static void ShowHelp(System.Windows.Forms.Form owner)
        {
            // Declared before the form so the using declarations dispose it after the form, which
            // still refers to it as its font until then.
            using var formFont = new System.Drawing.Font("Segoe UI", 9f);
            // A monospaced font keeps the space-padded, box-drawn tables in the help text aligned;
            // a proportional font would shift their columns.
            using var textFont = new System.Drawing.Font("Consolas", 9.5f);
            // CenterParent places the window over the owner passed to ShowDialog. MinimumSize
            // stops the user from shrinking it until the text area and button row no longer fit.
            using var form = new System.Windows.Forms.Form { Text = "Hilfe – Erläuterungen zum Gleichzeitigkeitsfaktor", Size = new System.Drawing.Size(820, 680), MinimumSize = new System.Drawing.Size(600, 400), StartPosition = System.Windows.Forms.FormStartPosition.CenterParent, Font = formFont };
            // Read-only RichTextBox filling all space the bottom panel leaves free. Word wrap is
            // on, so only a vertical scrollbar is requested. Long paragraphs wrap, while the
            // padded table rows are short enough to keep their layout at the default size.
            var textBox = new System.Windows.Forms.RichTextBox { Dock = System.Windows.Forms.DockStyle.Fill,  ReadOnly = true, BackColor = System.Drawing.Color.White, BorderStyle = System.Windows.Forms.BorderStyle.None, Font = textFont, ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical, Text = _hilfe, WordWrap = true };
            // Setting DialogResult to OK lets a click close the modal dialog without a Click
            // handler. The Bottom and Right anchors pin the button to the panel's lower right
            // corner.
            var closeButton = new System.Windows.Forms.Button { Text = "Schließen", DialogResult = System.Windows.Forms.DialogResult.OK, Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right, Size = new System.Drawing.Size(90, 30) };
            // 44 pixels high: a 30-pixel button at y = 7 leaves a 7-pixel margin above and below
            // it.
            var panel = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Bottom, Height = 44 };
            // Set before the panel is docked, so it is based on the panel's undocked width. The
            // right gap is Width − (Width − 98) − 90 = 8 pixels whatever that width is. The Right
            // anchor keeps this 8-pixel gap when docking stretches the panel to the form's width.
            closeButton.Location = new System.Drawing.Point(panel.Width - 98, 7);
            // Adding the button after its Location is set fixes its anchor distances relative to
            // the panel's current size.
            panel.Controls.Add(closeButton);
            // Order matters for docking. WinForms lays out docked controls in reverse order of
            // addition, so the panel added next claims the bottom strip first and the Fill text
            // box takes what is left. Reversing the two adds would let the text box run under the
            // panel.
            form.Controls.Add(textBox);
            form.Controls.Add(panel);
            // Enter also triggers the close button; because its DialogResult is OK, this closes
            // the dialog.
            form.AcceptButton = closeButton;
            // Blocks until the user closes the window. The text box, button and panel are children
            // of the form and are disposed with it when the using block ends.
            form.ShowDialog(owner);
        }
    }
}
