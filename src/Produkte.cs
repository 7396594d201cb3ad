/*
 * Prices a fixed seven-position quote from the number of heaters and meters. Build works out one
 * quantity per position from those counts and the strand rules. It pairs each quantity with the
 * article number, description and price at the same index of three parallel arrays, then sums the
 * net and adds 19 % VAT.
 */
using System;

namespace App.Dle;

/// <summary>Angebotsposition (Artikel 0400-80..83, 88, 65..66).</summary>
public class QuoteItem
{
    public int Position { get; set; }
    public string? ArticleNumber { get; set; }
    public string? Description { get; set; }
    public int Quantity { get; set; }
    public double UnitPrice { get; set; }
    public double Total => Quantity * UnitPrice;
}

/// <summary>
/// Items has seven slots, matching the seven entries in each array and the loop in Build.
/// </summary>
public class Quote
{
    public int DeviceCount { get; set; }
    public QuoteItem[] Items { get; set; } = new QuoteItem[7];
    public double NetTotal { get; set; }
    public double Vat { get; set; }
    public double GrossTotal { get; set; }
}

public static class QuoteBuilder
{
    /// <summary>
    /// These three arrays are read together by index, so a position must be added or moved in all
    /// of them and in quantities.
    /// </summary>
    private static readonly string[] ArticleNumbers = { "0400-80", "0400-81", "0400-82", "0400-88", "0400-83", "0400-66", "0400-65" };
    private static readonly string[] Descriptions = {
        "DLE Durchlauferhitzer Controller 6 (für 6 DLE), Hutschienenmontage, inkl. Netzteil",
        "DLE Controller Softwareerweiterung um 6 weitere DLE, auf max. 30 DLE",
        "Installationsstrang-Erweiterung +30 Modbusgeräte (Hard-/Softwareerweiterung)",
        "Wohnungszähler 65A direktmessend, Modbus (Schutz WE-Absicherung)",
        "Inbetriebnahme / Programmierung je DLE auf Basis Modbus",
        "Inbetriebnahmeunterstützung, telefonisch / per Fernwartung",
        "Netzanalyse-Messgerät mit Netzwerkanschluss, inkl. Einrichtung",
    };
    private static readonly double[] Prices = { 2199, 499, 2199, 299, 130, 260, 419 };

    public static Quote Build(int heaterCount, int meterCount = 0, int minStrands = 1)
    {
        int deviceTotal = heaterCount + meterCount;
        // One strand per started 30 devices, heaters plus meters, and minStrands can raise it; 31
        // devices need 2 strands and so one strand extension.
        int strandsNeeded = deviceTotal > 0 ? Math.Max(1, (int)Math.Ceiling(deviceTotal / 30.0)) : 1;
        int strands = Math.Max(minStrands, strandsNeeded);

        // The controller and the analyzer are always one each, even with no devices.
        int controllers = 1;                                                                                  // Controller
        // Each extension adds 6 heaters beyond the first 6, counted only up to 30: 20 heaters need
        // ceil(14/6) = 3, and 40 heaters are capped at 4.
        int software = heaterCount <= 6 ? 0 : (int)Math.Ceiling((Math.Min(heaterCount, 30) - 6) / 6.0);      // Software
        int strandExtensions = strands - 1;                                                                   // Strang
        int meters = meterCount;                                                                              // Zaehler
        int commissioning = heaterCount;                                                                      // I/B
        // One support unit per started 10 heaters, and none without heaters.
        int support = heaterCount == 0 ? 0 : (int)Math.Ceiling(heaterCount / 10.0);                          // Unterstuetzung
        int analyzer = 1;                                                                                     // Netzchecker

        int[] quantities = { controllers, software, strandExtensions, meters, commissioning, support, analyzer };
        Quote quote = new Quote { DeviceCount = deviceTotal };
        double net = 0.0;
        for (int i = 0; i < 7; i++)
        {
            quote.Items[i] = new QuoteItem
            {
                Position = i + 1,
                ArticleNumber = ArticleNumbers[i],
                Description = Descriptions[i],
                Quantity = quantities[i],
                UnitPrice = Prices[i],
            };
            net += quote.Items[i].Total;
        }
        quote.NetTotal = net;
        // Only the VAT is rounded to cents; for 20 heaters and 5 meters the net is 8730, the VAT
        // 1658.70 and the gross 10388.70.
        quote.Vat = Math.Round(net * 0.19, 2);
        quote.GrossTotal = net + quote.Vat;
        return quote;
    }
}
