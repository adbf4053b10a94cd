/*
 * Resolves time zones to a representative city and its latitude and longitude, using two embedded
 * text tables. On first use, a lazily built, case-insensitive dictionary is filled from the zone
 * table. Each row there names a zone and its coordinates, and the city name comes from the last
 * segment of the zone id. The dictionary is then filled from the link table, which points alias
 * ids at the same Place as their target. ForIana is a plain lookup, and For first turns a
 * TimeZoneInfo into an IANA id, trying the caller's region and then the default Windows mapping.
 * Nearest scans the distinct places with the haversine Distance and returns the closest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CircadianLight.Core;

/// <summary>
/// Time zone ➜ coordinates.  Each zone in the table is placed at the city it is named after.
/// Legacy alias names are folded onto those zones through a link table. Windows zone ids are
/// mapped to IANA ids, using the two-letter region where one is given.
/// </summary>
public static class TimeZonePlaces
{
    /// <summary>
    /// Built on first access to Value and then shared by all calls; Lazy's default mode runs the
    /// factory once even when several callers arrive together. Keys are zone ids and alias ids, and
    /// values are Place objects, where an alias points at its target's object rather than a new
    /// one.
    /// </summary>
    private static readonly Lazy<Dictionary<string, Place>> Zones = new(() =>
    {
        // OrdinalIgnoreCase makes lookups ignore case, so "europe/paris" finds the Europe/Paris
        // entry; it also means two ids differing only in case would collide as one key.
        var zones = new Dictionary<string, Place>(StringComparer.OrdinalIgnoreCase);
        // RemoveEmptyEntries skips blank lines and TrimEntries strips surrounding whitespace such
        // as a carriage return, so the last field of each line parses.
        foreach (string line in ZoneData.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Fields are separated by single spaces: f[0] is the zone id, f[1] the latitude, f[2]
            // the longitude, in degrees with south and west negative, e.g. "Pacific/Pago_Pago
            // -14.27 -170.7".
            string[] f = line.Split(' ');
            // Indexer assignment means a repeated zone id keeps its last row. The invariant
            // culture fixes '.' as the decimal separator; under a culture that uses ',' for
            // decimals, "42.5" would be misread. The city name is derived from the id, e.g.
            // "America/Argentina/Buenos_Aires" gives "Buenos Aires".
            zones[f[0]] = new Place(CityName(f[0]), double.Parse(f[1], System.Globalization.CultureInfo.InvariantCulture),
                double.Parse(f[2], System.Globalization.CultureInfo.InvariantCulture));
        }
        // Links must be read after all zone rows, since each alias reuses the Place already stored
        // under its target.
        foreach (string line in LinkData.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // f[0] is the alias and f[1] the id it links to, e.g. "US/Eastern America/New_York".
            string[] f = line.Split(' ');
            // The target is looked up in the dictionary as filled so far, so it must be a zone row
            // or an alias added on an earlier line; otherwise the alias is skipped with no error.
            // TryAdd leaves an existing key untouched, so an alias never replaces a zone. The
            // alias shares the target's Place, so "US/Eastern" reports the city "New York".
            if (zones.TryGetValue(f[1], out Place place)) zones.TryAdd(f[0], place);
        }
        // From here on the dictionary is only read, by ForIana and Nearest.
        return zones;
    });

    /// <summary>
    /// Returns null, the default for the Place reference type, when the id is neither a listed zone
    /// nor a resolved alias. This includes UTC ids such as "Etc/UTC", since neither table lists
    /// them. Case is ignored, and a null id makes the dictionary throw ArgumentNullException.
    /// </summary>
    public static Place ForIana(string iana) => Zones.Value.GetValueOrDefault(iana);

    /// <summary>The place for an IANA or Windows zone plus the two-letter region (for an
    /// ambiguous Windows name); null for UTC-class targets and zones this table lacks.</summary>
    public static Place For(TimeZoneInfo zone, string? region = null)
    {
        // A zone that already carries an IANA id is looked up as is and the region is ignored; if
        // the table lacks it, the result is null with no Windows conversion tried.
        if (zone.HasIanaId) return ForIana(zone.Id);
        // Only a two-character region is tried, so null, empty or a three-character code such as
        // "001" skips this step. One Windows id can map to different IANA zones per region, e.g.
        // "Eastern Standard Time" with "CA" gives America/Toronto rather than America/New_York. If
        // the region is unknown or its IANA zone is not in the table, control falls through to the
        // default mapping instead of returning null.
        if (region is { Length: 2 } && TimeZoneInfo.TryConvertWindowsIdToIanaId(zone.Id, region, out string inRegion)
            && ForIana(inRegion) is { } place) return place;
        // Fallback: the region-free conversion uses the Windows id's default mapping. A failed
        // conversion, such as an id that is not a Windows zone, yields null, and so does an IANA
        // id the table lacks.
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(zone.Id, out string iana) ? ForIana(iana) : null;
    }

    /// <summary>
    /// Scans every distinct place and returns the one with the smallest great-circle distance; on a
    /// tie MinBy keeps the first one met. Aliases hold the same Place as their target, so Distinct
    /// drops them and each city is measured once. Because Distance squares the sine of half the
    /// longitude gap, points on either side of 180° compare correctly: 178.42 and -175.2 count as
    /// 6.38° apart, not 353.62°.
    /// </summary>
    public static Place Nearest(double latitude, double longitude) =>
        Places.MinBy(p => Distance(p.Latitude, p.Longitude, latitude, longitude));

    /// <summary>Every distinct place of the table, aliases folded.</summary>
    internal static IEnumerable<Place> Places => Zones.Value.Values.Distinct();

    /// <summary>Great-circle distance in kilometers.</summary>
    public static double Distance(double lat1, double lon1, double lat2, double lon2)
    {
        // Degrees to radians, e.g. 180 gives π.
        static double Rad(double d) => d * Math.PI / 180;
        // Differences are taken in degrees and then converted; swapping the two points only flips
        // their signs, which the squared sines below cancel, so the distance is symmetric.
        double dLat = Rad(lat2 - lat1), dLon = Rad(lon2 - lon1);
        // Haversine term a, between 0 and 1 in exact arithmetic: the squared sine of half the
        // latitude gap, plus the cosines of both latitudes times the squared sine of half the
        // longitude gap. Example: (0,0) to (0,90) gives a = 1·1·sin²(45°) = 0.5.
        double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(dLon / 2), 2);
        // 12742 km is twice the Earth's mean radius of 6371 km, so the result is 2R·asin(√a).
        // Rounding can push √a just above 1 for nearly antipodal points, which would make Asin
        // return NaN, and Min clamps it. Continuing the example, √0.5 ≈ 0.7071, asin gives π/4,
        // and 12742·π/4 ≈ 10007.5 km; antipodes give 12742·π/2 ≈ 20015 km.
        return 12742 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    /// <summary>
    /// Takes the text after the last '/' and turns underscores into spaces, e.g. "Asia/Ho_Chi_Minh"
    /// gives "Ho Chi Minh", while "America/Port-au-Prince" keeps its hyphens. With no '/',
    /// LastIndexOf returns -1, so the slice starts at 0 and the whole id is used.
    /// </summary>
    private static string CityName(string zone) => zone[(zone.LastIndexOf('/') + 1)..].Replace('_', ' ');

    // "zone latitude longitude" per line.
    private const string ZoneData = "Europe/Andorra 42.5 1.52\nAsia/Dubai 25.3 55.3\nAsia/Kabul 34.52 69.2\nEurope/Tirane 41.33 19.83\nAsia/Yerevan 40.18 44.5\nAntarctica/Casey -66.28 110.52\nAntarctica/Davis -68.58 77.97\nAntarctica/Mawson -67.6 62.88\nAntarctica/Palmer -64.8 -64.1\nAntarctica/Rothera -67.57 -68.13\nAntarctica/Troll -72.01 2.53\nAntarctica/Vostok -78.4 106.9\nAmerica/Argentina/Buenos_Aires -34.6 -58.45\nAmerica/Argentina/Cordoba -31.4 -64.18\nAmerica/Argentina/Salta -24.78 -65.42\nAmerica/Argentina/Jujuy -24.18 -65.3\nAmerica/Argentina/Tucuman -26.82 -65.22\nAmerica/Argentina/Catamarca -28.47 -65.78\nAmerica/Argentina/La_Rioja -29.43 -66.85\nAmerica/Argentina/San_Juan -31.53 -68.52\nAmerica/Argentina/Mendoza -32.88 -68.82\nAmerica/Argentina/San_Luis -33.32 -66.35\nAmerica/Argentina/Rio_Gallegos -51.63 -69.22\nAmerica/Argentina/Ushuaia -54.8 -68.3\nPacific/Pago_Pago -14.27 -170.7\nEurope/Vienna 48.22 16.33\nAustralia/Lord_Howe -31.55 159.08\nAntarctica/Macquarie -54.5 158.95\nAustralia/Hobart -42.88 147.32\nAustralia/Melbourne -37.82 144.97\nAustralia/Sydney -33.87 151.22\nAustralia/Broken_Hill -31.95 141.45\nAustralia/Brisbane -27.47 153.03\nAustralia/Lindeman -20.27 149\nAustralia/Adelaide -34.92 138.58\nAustralia/Darwin -12.47 130.83\nAustralia/Perth -31.95 115.85\nAustralia/Eucla -31.72 128.87\nAsia/Baku 40.38 49.85\nAmerica/Barbados 13.1 -59.62\nAsia/Dhaka 23.72 90.42\nEurope/Brussels 50.83 4.33\nEurope/Sofia 42.68 23.32\nAtlantic/Bermuda 32.28 -64.77\nAmerica/La_Paz -16.5 -68.15\nAmerica/Noronha -3.85 -32.42\nAmerica/Belem -1.45 -48.48\nAmerica/Fortaleza -3.72 -38.5\nAmerica/Recife -8.05 -34.9\nAmerica/Araguaina -7.2 -48.2\nAmerica/Maceio -9.67 -35.72\nAmerica/Bahia -12.98 -38.52\nAmerica/Sao_Paulo -23.53 -46.62\nAmerica/Campo_Grande -20.45 -54.62\nAmerica/Cuiaba -15.58 -56.08\nAmerica/Santarem -2.43 -54.87\nAmerica/Porto_Velho -8.77 -63.9\nAmerica/Boa_Vista 2.82 -60.67\nAmerica/Manaus -3.13 -60.02\nAmerica/Eirunepe -6.67 -69.87\nAmerica/Rio_Branco -9.97 -67.8\nAsia/Thimphu 27.47 89.65\nEurope/Minsk 53.9 27.57\nAmerica/Belize 17.5 -88.2\nAmerica/St_Johns 47.57 -52.72\nAmerica/Halifax 44.65 -63.6\nAmerica/Glace_Bay 46.2 -59.95\nAmerica/Moncton 46.1 -64.78\nAmerica/Goose_Bay 53.33 -60.42\nAmerica/Toronto 43.65 -79.38\nAmerica/Iqaluit 63.73 -68.47\nAmerica/Winnipeg 49.88 -97.15\nAmerica/Resolute 74.7 -94.83\nAmerica/Rankin_Inlet 62.82 -92.08\nAmerica/Regina 50.4 -104.65\nAmerica/Swift_Current 50.28 -107.83\nAmerica/Edmonton 53.55 -113.47\nAmerica/Cambridge_Bay 69.11 -105.05\nAmerica/Inuvik 68.35 -133.72\nAmerica/Vancouver 49.27 -123.12\nAmerica/Dawson_Creek 55.77 -120.23\nAmerica/Fort_Nelson 58.8 -122.7\nAmerica/Whitehorse 60.72 -135.05\nAmerica/Dawson 64.07 -139.42\nEurope/Zurich 47.38 8.53\nAfrica/Abidjan 5.32 -4.03\nPacific/Rarotonga -21.23 -159.77\nAmerica/Santiago -33.45 -70.67\nAmerica/Coyhaique -45.57 -72.07\nAmerica/Punta_Arenas -53.15 -70.92\nPacific/Easter -27.15 -109.43\nAsia/Shanghai 31.23 121.47\nAsia/Urumqi 43.8 87.58\nAmerica/Bogota 4.6 -74.08\nAmerica/Costa_Rica 9.93 -84.08\nAmerica/Havana 23.13 -82.37\nAtlantic/Cape_Verde 14.92 -23.52\nAsia/Nicosia 35.17 33.37\nAsia/Famagusta 35.12 33.95\nEurope/Prague 50.08 14.43\nEurope/Berlin 52.5 13.37\nAmerica/Santo_Domingo 18.47 -69.9\nAfrica/Algiers 36.78 3.05\nAmerica/Guayaquil -2.17 -79.83\nPacific/Galapagos -0.9 -89.6\nEurope/Tallinn 59.42 24.75\nAfrica/Cairo 30.05 31.25\nAfrica/El_Aaiun 27.15 -13.2\nEurope/Madrid 40.4 -3.68\nAfrica/Ceuta 35.88 -5.32\nAtlantic/Canary 28.1 -15.4\nEurope/Helsinki 60.17 24.97\nPacific/Fiji -18.13 178.42\nAtlantic/Stanley -51.7 -57.85\nPacific/Kosrae 5.32 162.98\nAtlantic/Faroe 62.02 -6.77\nEurope/Paris 48.87 2.33\nEurope/London 51.51 -0.13\nAsia/Tbilisi 41.72 44.82\nAmerica/Cayenne 4.93 -52.33\nEurope/Gibraltar 36.13 -5.35\nAmerica/Nuuk 64.18 -51.73\nAmerica/Danmarkshavn 76.77 -18.67\nAmerica/Scoresbysund 70.48 -21.97\nAmerica/Thule 76.57 -68.78\nEurope/Athens 37.97 23.72\nAtlantic/South_Georgia -54.27 -36.53\nAmerica/Guatemala 14.63 -90.52\nPacific/Guam 13.47 144.75\nAfrica/Bissau 11.85 -15.58\nAmerica/Guyana 6.8 -58.17\nAsia/Hong_Kong 22.28 114.15\nAmerica/Tegucigalpa 14.1 -87.22\nAmerica/Port-au-Prince 18.53 -72.33\nEurope/Budapest 47.5 19.08\nAsia/Jakarta -6.17 106.8\nAsia/Pontianak -0.03 109.33\nAsia/Makassar -5.12 119.4\nAsia/Jayapura -2.53 140.7\nEurope/Dublin 53.33 -6.25\nAsia/Jerusalem 31.78 35.22\nAsia/Kolkata 22.53 88.37\nIndian/Chagos -7.33 72.42\nAsia/Baghdad 33.35 44.42\nAsia/Tehran 35.67 51.43\nEurope/Rome 41.9 12.48\nAmerica/Jamaica 17.97 -76.79\nAsia/Amman 31.95 35.93\nAsia/Tokyo 35.65 139.74\nAfrica/Nairobi -1.28 36.82\nAsia/Bishkek 42.9 74.6\nPacific/Tarawa 1.42 173\nPacific/Kanton -2.78 -171.72\nPacific/Kiritimati 1.87 -157.33\nAsia/Pyongyang 39.02 125.75\nAsia/Seoul 37.55 126.97\nAsia/Almaty 43.25 76.95\nAsia/Qyzylorda 44.8 65.47\nAsia/Qostanay 53.2 63.62\nAsia/Aqtobe 50.28 57.17\nAsia/Aqtau 44.52 50.27\nAsia/Atyrau 47.12 51.93\nAsia/Oral 51.22 51.35\nAsia/Beirut 33.88 35.5\nAsia/Colombo 6.93 79.85\nAfrica/Monrovia 6.3 -10.78\nEurope/Vilnius 54.68 25.32\nEurope/Riga 56.95 24.1\nAfrica/Tripoli 32.9 13.18\nAfrica/Casablanca 33.65 -7.58\nEurope/Chisinau 47 28.83\nPacific/Kwajalein 9.08 167.33\nAsia/Yangon 16.78 96.17\nAsia/Ulaanbaatar 47.92 106.88\nAsia/Hovd 48.02 91.65\nAsia/Macau 22.2 113.54\nAmerica/Martinique 14.6 -61.08\nEurope/Malta 35.9 14.52\nIndian/Mauritius -20.17 57.5\nIndian/Maldives 4.17 73.5\nAmerica/Mexico_City 19.4 -99.15\nAmerica/Cancun 21.08 -86.77\nAmerica/Merida 20.97 -89.62\nAmerica/Monterrey 25.67 -100.32\nAmerica/Matamoros 25.83 -97.5\nAmerica/Chihuahua 28.63 -106.08\nAmerica/Ciudad_Juarez 31.73 -106.48\nAmerica/Ojinaga 29.57 -104.42\nAmerica/Mazatlan 23.22 -106.42\nAmerica/Bahia_Banderas 20.8 -105.25\nAmerica/Hermosillo 29.07 -110.97\nAmerica/Tijuana 32.53 -117.02\nAsia/Kuching 1.55 110.33\nAfrica/Maputo -25.97 32.58\nAfrica/Windhoek -22.57 17.1\nPacific/Noumea -22.27 166.45\nPacific/Norfolk -29.05 167.97\nAfrica/Lagos 6.45 3.4\nAmerica/Managua 12.15 -86.28\nAsia/Kathmandu 27.72 85.32\nPacific/Nauru -0.52 166.92\nPacific/Niue -19.02 -169.92\nPacific/Auckland -36.87 174.77\nPacific/Chatham -43.95 -176.55\nAmerica/Panama 8.97 -79.53\nAmerica/Lima -12.05 -77.05\nPacific/Tahiti -17.53 -149.57\nPacific/Marquesas -9 -139.5\nPacific/Gambier -23.13 -134.95\nPacific/Port_Moresby -9.5 147.17\nPacific/Bougainville -6.22 155.57\nAsia/Manila 14.59 120.97\nAsia/Karachi 24.87 67.05\nEurope/Warsaw 52.25 21\nAmerica/Miquelon 47.05 -56.33\nPacific/Pitcairn -25.07 -130.08\nAmerica/Puerto_Rico 18.47 -66.11\nAsia/Gaza 31.5 34.47\nAsia/Hebron 31.53 35.1\nEurope/Lisbon 38.72 -9.13\nAtlantic/Madeira 32.63 -16.9\nAtlantic/Azores 37.73 -25.67\nPacific/Palau 7.33 134.48\nAmerica/Asuncion -25.27 -57.67\nAsia/Qatar 25.28 51.53\nEurope/Bucharest 44.43 26.1\nEurope/Belgrade 44.83 20.5\nEurope/Kaliningrad 54.72 20.5\nEurope/Moscow 55.76 37.62\nEurope/Simferopol 44.95 34.1\nEurope/Kirov 58.6 49.65\nEurope/Volgograd 48.73 44.42\nEurope/Astrakhan 46.35 48.05\nEurope/Saratov 51.57 46.03\nEurope/Ulyanovsk 54.33 48.4\nEurope/Samara 53.2 50.15\nAsia/Yekaterinburg 56.85 60.6\nAsia/Omsk 55 73.4\nAsia/Novosibirsk 55.03 82.92\nAsia/Barnaul 53.37 83.75\nAsia/Tomsk 56.5 84.97\nAsia/Novokuznetsk 53.75 87.12\nAsia/Krasnoyarsk 56.02 92.83\nAsia/Irkutsk 52.27 104.33\nAsia/Chita 52.05 113.47\nAsia/Yakutsk 62 129.67\nAsia/Khandyga 62.66 135.55\nAsia/Vladivostok 43.17 131.93\nAsia/Ust-Nera 64.56 143.23\nAsia/Magadan 59.57 150.8\nAsia/Sakhalin 46.97 142.7\nAsia/Srednekolymsk 67.47 153.72\nAsia/Kamchatka 53.02 158.65\nAsia/Anadyr 64.75 177.48\nAsia/Riyadh 24.63 46.72\nPacific/Guadalcanal -9.53 160.2\nAfrica/Khartoum 15.6 32.53\nAsia/Singapore 1.28 103.85\nAmerica/Paramaribo 5.83 -55.17\nAfrica/Juba 4.85 31.62\nAfrica/Sao_Tome 0.33 6.73\nAmerica/El_Salvador 13.7 -89.2\nAsia/Damascus 33.5 36.3\nAmerica/Grand_Turk 21.47 -71.13\nAfrica/Ndjamena 12.12 15.05\nAsia/Bangkok 13.75 100.52\nAsia/Dushanbe 38.58 68.8\nPacific/Fakaofo -9.37 -171.23\nAsia/Dili -8.55 125.58\nAsia/Ashgabat 37.95 58.38\nAfrica/Tunis 36.8 10.18\nPacific/Tongatapu -21.13 -175.2\nEurope/Istanbul 41.02 28.97\nAsia/Taipei 25.05 121.5\nEurope/Kyiv 50.43 30.52\nAmerica/New_York 40.71 -74.01\nAmerica/Detroit 42.33 -83.05\nAmerica/Kentucky/Louisville 38.25 -85.76\nAmerica/Kentucky/Monticello 36.83 -84.85\nAmerica/Indiana/Indianapolis 39.77 -86.16\nAmerica/Indiana/Vincennes 38.68 -87.53\nAmerica/Indiana/Winamac 41.05 -86.6\nAmerica/Indiana/Marengo 38.38 -86.34\nAmerica/Indiana/Petersburg 38.49 -87.28\nAmerica/Indiana/Vevay 38.75 -85.07\nAmerica/Chicago 41.85 -87.65\nAmerica/Indiana/Tell_City 37.95 -86.76\nAmerica/Indiana/Knox 41.3 -86.62\nAmerica/Menominee 45.11 -87.61\nAmerica/North_Dakota/Center 47.12 -101.3\nAmerica/North_Dakota/New_Salem 46.85 -101.41\nAmerica/North_Dakota/Beulah 47.26 -101.78\nAmerica/Denver 39.74 -104.98\nAmerica/Boise 43.61 -116.2\nAmerica/Phoenix 33.45 -112.07\nAmerica/Los_Angeles 34.05 -118.24\nAmerica/Anchorage 61.22 -149.9\nAmerica/Juneau 58.3 -134.42\nAmerica/Sitka 57.18 -135.3\nAmerica/Metlakatla 55.13 -131.58\nAmerica/Yakutat 59.55 -139.73\nAmerica/Nome 64.5 -165.41\nAmerica/Adak 51.88 -176.66\nPacific/Honolulu 21.31 -157.86\nAmerica/Montevideo -34.91 -56.21\nAsia/Samarkand 39.67 66.8\nAsia/Tashkent 41.33 69.3\nAmerica/Caracas 10.5 -66.93\nAsia/Ho_Chi_Minh 10.75 106.67\nPacific/Efate -17.67 168.42\nPacific/Apia -13.83 -171.73\nAfrica/Johannesburg -26.25 28";

    // Link table: legacy alias first, then the zone it links to.
    private const string LinkData = "Australia/ACT Australia/Sydney\nAustralia/LHI Australia/Lord_Howe\nAustralia/NSW Australia/Sydney\nAustralia/North Australia/Darwin\nAustralia/Queensland Australia/Brisbane\nAustralia/South Australia/Adelaide\nAustralia/Tasmania Australia/Hobart\nAustralia/Victoria Australia/Melbourne\nAustralia/West Australia/Perth\nAustralia/Yancowinna Australia/Broken_Hill\nBrazil/Acre America/Rio_Branco\nBrazil/DeNoronha America/Noronha\nBrazil/East America/Sao_Paulo\nBrazil/West America/Manaus\nCET Europe/Brussels\nCanada/Atlantic America/Halifax\nCanada/Central America/Winnipeg\nCanada/Eastern America/Toronto\nCanada/Mountain America/Edmonton\nCanada/Newfoundland America/St_Johns\nCanada/Pacific America/Vancouver\nCanada/Saskatchewan America/Regina\nCanada/Yukon America/Whitehorse\nChile/Continental America/Santiago\nChile/EasterIsland Pacific/Easter\nCuba America/Havana\nEET Europe/Athens\nEST America/Panama\nEgypt Africa/Cairo\nEire Europe/Dublin\nGB Europe/London\nGB-Eire Europe/London\nHongkong Asia/Hong_Kong\nIceland Africa/Abidjan\nIran Asia/Tehran\nIsrael Asia/Jerusalem\nJamaica America/Jamaica\nJapan Asia/Tokyo\nKwajalein Pacific/Kwajalein\nLibya Africa/Tripoli\nMET Europe/Brussels\nMST America/Phoenix\nMexico/BajaNorte America/Tijuana\nMexico/BajaSur America/Mazatlan\nMexico/General America/Mexico_City\nNZ Pacific/Auckland\nNZ-CHAT Pacific/Chatham\nNavajo America/Denver\nPRC Asia/Shanghai\nPoland Europe/Warsaw\nPortugal Europe/Lisbon\nROC Asia/Taipei\nROK Asia/Seoul\nSingapore Asia/Singapore\nTurkey Europe/Istanbul\nUS/Alaska America/Anchorage\nUS/Aleutian America/Adak\nUS/Arizona America/Phoenix\nUS/Central America/Chicago\nUS/East-Indiana America/Indiana/Indianapolis\nUS/Eastern America/New_York\nUS/Hawaii Pacific/Honolulu\nUS/Indiana-Starke America/Indiana/Knox\nUS/Michigan America/Detroit\nUS/Mountain America/Denver\nUS/Pacific America/Los_Angeles\nUS/Samoa Pacific/Pago_Pago\nW-SU Europe/Moscow\nAmerica/Buenos_Aires America/Argentina/Buenos_Aires\nAmerica/Catamarca America/Argentina/Catamarca\nAmerica/Cordoba America/Argentina/Cordoba\nAmerica/Indianapolis America/Indiana/Indianapolis\nAmerica/Jujuy America/Argentina/Jujuy\nAmerica/Knox_IN America/Indiana/Knox\nAmerica/Louisville America/Kentucky/Louisville\nAmerica/Mendoza America/Argentina/Mendoza\nAmerica/Virgin America/Puerto_Rico\nPacific/Samoa Pacific/Pago_Pago\nAfrica/Accra Africa/Abidjan\nAfrica/Addis_Ababa Africa/Nairobi\nAfrica/Asmara Africa/Nairobi\nAfrica/Bamako Africa/Abidjan\nAfrica/Bangui Africa/Lagos\nAfrica/Banjul Africa/Abidjan\nAfrica/Blantyre Africa/Maputo\nAfrica/Brazzaville Africa/Lagos\nAfrica/Bujumbura Africa/Maputo\nAfrica/Conakry Africa/Abidjan\nAfrica/Dakar Africa/Abidjan\nAfrica/Dar_es_Salaam Africa/Nairobi\nAfrica/Djibouti Africa/Nairobi\nAfrica/Douala Africa/Lagos\nAfrica/Freetown Africa/Abidjan\nAfrica/Gaborone Africa/Maputo\nAfrica/Harare Africa/Maputo\nAfrica/Kampala Africa/Nairobi\nAfrica/Kigali Africa/Maputo\nAfrica/Kinshasa Africa/Lagos\nAfrica/Libreville Africa/Lagos\nAfrica/Lome Africa/Abidjan\nAfrica/Luanda Africa/Lagos\nAfrica/Lubumbashi Africa/Maputo\nAfrica/Lusaka Africa/Maputo\nAfrica/Malabo Africa/Lagos\nAfrica/Maseru Africa/Johannesburg\nAfrica/Mbabane Africa/Johannesburg\nAfrica/Mogadishu Africa/Nairobi\nAfrica/Niamey Africa/Lagos\nAfrica/Nouakchott Africa/Abidjan\nAfrica/Ouagadougou Africa/Abidjan\nAfrica/Porto-Novo Africa/Lagos\nAmerica/Anguilla America/Puerto_Rico\nAmerica/Antigua America/Puerto_Rico\nAmerica/Aruba America/Puerto_Rico\nAmerica/Atikokan America/Panama\nAmerica/Blanc-Sablon America/Puerto_Rico\nAmerica/Cayman America/Panama\nAmerica/Creston America/Phoenix\nAmerica/Curacao America/Puerto_Rico\nAmerica/Dominica America/Puerto_Rico\nAmerica/Grenada America/Puerto_Rico\nAmerica/Guadeloupe America/Puerto_Rico\nAmerica/Kralendijk America/Puerto_Rico\nAmerica/Lower_Princes America/Puerto_Rico\nAmerica/Marigot America/Puerto_Rico\nAmerica/Montserrat America/Puerto_Rico\nAmerica/Nassau America/Toronto\nAmerica/Port_of_Spain America/Puerto_Rico\nAmerica/St_Barthelemy America/Puerto_Rico\nAmerica/St_Kitts America/Puerto_Rico\nAmerica/St_Lucia America/Puerto_Rico\nAmerica/St_Thomas America/Puerto_Rico\nAmerica/St_Vincent America/Puerto_Rico\nAmerica/Tortola America/Puerto_Rico\nAntarctica/DumontDUrville Pacific/Port_Moresby\nAntarctica/McMurdo Pacific/Auckland\nAntarctica/Syowa Asia/Riyadh\nArctic/Longyearbyen Europe/Berlin\nAsia/Aden Asia/Riyadh\nAsia/Bahrain Asia/Qatar\nAsia/Brunei Asia/Kuching\nAsia/Kuala_Lumpur Asia/Singapore\nAsia/Kuwait Asia/Riyadh\nAsia/Muscat Asia/Dubai\nAsia/Phnom_Penh Asia/Bangkok\nAsia/Vientiane Asia/Bangkok\nAtlantic/Reykjavik Africa/Abidjan\nAtlantic/St_Helena Africa/Abidjan\nEurope/Amsterdam Europe/Brussels\nEurope/Bratislava Europe/Prague\nEurope/Busingen Europe/Zurich\nEurope/Copenhagen Europe/Berlin\nEurope/Guernsey Europe/London\nEurope/Isle_of_Man Europe/London\nEurope/Jersey Europe/London\nEurope/Ljubljana Europe/Belgrade\nEurope/Luxembourg Europe/Brussels\nEurope/Mariehamn Europe/Helsinki\nEurope/Monaco Europe/Paris\nEurope/Oslo Europe/Berlin\nEurope/Podgorica Europe/Belgrade\nEurope/San_Marino Europe/Rome\nEurope/Sarajevo Europe/Belgrade\nEurope/Skopje Europe/Belgrade\nEurope/Stockholm Europe/Berlin\nEurope/Vaduz Europe/Zurich\nEurope/Vatican Europe/Rome\nEurope/Zagreb Europe/Belgrade\nIndian/Antananarivo Africa/Nairobi\nIndian/Christmas Asia/Bangkok\nIndian/Cocos Asia/Yangon\nIndian/Comoro Africa/Nairobi\nIndian/Kerguelen Indian/Maldives\nIndian/Mahe Asia/Dubai\nIndian/Mayotte Africa/Nairobi\nIndian/Reunion Asia/Dubai\nPacific/Chuuk Pacific/Port_Moresby\nPacific/Funafuti Pacific/Tarawa\nPacific/Majuro Pacific/Tarawa\nPacific/Midway Pacific/Pago_Pago\nPacific/Pohnpei Pacific/Guadalcanal\nPacific/Saipan Pacific/Guam\nPacific/Wake Pacific/Tarawa\nPacific/Wallis Pacific/Tarawa\nAfrica/Timbuktu Africa/Abidjan\nAmerica/Argentina/ComodRivadavia America/Argentina/Catamarca\nAmerica/Atka America/Adak\nAmerica/Coral_Harbour America/Panama\nAmerica/Ensenada America/Tijuana\nAmerica/Fort_Wayne America/Indiana/Indianapolis\nAmerica/Montreal America/Toronto\nAmerica/Nipigon America/Toronto\nAmerica/Pangnirtung America/Iqaluit\nAmerica/Porto_Acre America/Rio_Branco\nAmerica/Rainy_River America/Winnipeg\nAmerica/Rosario America/Argentina/Cordoba\nAmerica/Santa_Isabel America/Tijuana\nAmerica/Shiprock America/Denver\nAmerica/Thunder_Bay America/Toronto\nAmerica/Yellowknife America/Edmonton\nAntarctica/South_Pole Pacific/Auckland\nAsia/Choibalsan Asia/Ulaanbaatar\nAsia/Chongqing Asia/Shanghai\nAsia/Harbin Asia/Shanghai\nAsia/Kashgar Asia/Urumqi\nAsia/Tel_Aviv Asia/Jerusalem\nAtlantic/Jan_Mayen Europe/Berlin\nAustralia/Canberra Australia/Sydney\nAustralia/Currie Australia/Hobart\nEurope/Belfast Europe/London\nEurope/Tiraspol Europe/Chisinau\nEurope/Uzhgorod Europe/Kyiv\nEurope/Zaporozhye Europe/Kyiv\nPacific/Enderbury Pacific/Kanton\nPacific/Johnston Pacific/Honolulu\nPacific/Yap Pacific/Port_Moresby\nWET Europe/Lisbon\nAfrica/Asmera Africa/Nairobi\nAmerica/Godthab America/Nuuk\nAsia/Ashkhabad Asia/Ashgabat\nAsia/Calcutta Asia/Kolkata\nAsia/Chungking Asia/Shanghai\nAsia/Dacca Asia/Dhaka\nAsia/Istanbul Europe/Istanbul\nAsia/Katmandu Asia/Kathmandu\nAsia/Macao Asia/Macau\nAsia/Rangoon Asia/Yangon\nAsia/Saigon Asia/Ho_Chi_Minh\nAsia/Thimbu Asia/Thimphu\nAsia/Ujung_Pandang Asia/Makassar\nAsia/Ulan_Bator Asia/Ulaanbaatar\nAtlantic/Faeroe Atlantic/Faroe\nEurope/Kiev Europe/Kyiv\nEurope/Nicosia Asia/Nicosia\nHST Pacific/Honolulu\nPacific/Ponape Pacific/Guadalcanal\nPacific/Truk Pacific/Port_Moresby";
}
