// Stand-in for the transfer company's booking web service, which can't be had here:
// the records it keeps in memory, loaded from seed.json.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BookingServer
{
    public class Store
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public object Lock { get; } = new object();
        public List<string> Mail { get; } = new List<string>();
        public List<Dictionary<string, string>> Users { get; }
        public List<Dictionary<string, string>> Drivers { get; }
        public List<Dictionary<string, string>> Agents { get; }
        public List<Dictionary<string, string>> Guides { get; }
        public List<Dictionary<string, string>> Bookings { get; }

        public Store(string seedPath)
        {
            var seed = JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, string>>>>(File.ReadAllText(seedPath));
            Users = seed["users"];
            Drivers = seed["drivers"];
            Agents = seed["agents"];
            Guides = seed["guides"];
            Bookings = seed["bookings"];
        }

        public static string ToJson(object value) => JsonSerializer.Serialize(value, JsonOptions);

        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static bool Contains(string value, string part) => value.Contains(part, StringComparison.OrdinalIgnoreCase);

        // Finds the first record whose field equals the value (case-insensitive), or null.
        public static Dictionary<string, string> Find(List<Dictionary<string, string>> records, string field, string value) =>
            records.FirstOrDefault(r => Same(r[field], value));

        // The user with this e-mail and access code, and of this TYPE when one is given; else null.
        public Dictionary<string, string> Login(string email, string code, string type = null) =>
            Users.FirstOrDefault(u => Same(u["EMAIL"], email) && u["ACCESS"] == code && (type == null || u["TYPE"] == type));

        public void SendMail(string to, string subject, string body)
        {
            var mail = $"To: {to} Subject: {subject} Body: {body}";
            Mail.Add(mail);
            Console.WriteLine(mail);
        }

        public string NewAccessCode()
        {
            while (true)
            {
                var code = Random.Shared.Next(1000, 1000000).ToString(CultureInfo.InvariantCulture);
                if (!Users.Any(u => u["ACCESS"] == code))
                    return code;
            }
        }

        public string NewUserId() =>
            (Users.Select(u => int.TryParse(u["ID"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0)
                  .DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture);

        public static DateTime? ParseDate(string text, params string[] formats) =>
            DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.Date : null;

        public static string Iso(DateTime date) => date.ToString("yyyy-MM-dd'T'00:00:00", CultureInfo.InvariantCulture);

        public static DateTime PickupDay(Dictionary<string, string> booking) =>
            DateTime.Parse(booking["PICKUPDATE"], CultureInfo.InvariantCulture).Date;

        public static List<Dictionary<string, string>> Sorted(IEnumerable<Dictionary<string, string>> bookings) =>
            bookings.OrderBy(b => b["PICKUPDATE"], StringComparer.Ordinal).ThenBy(b => b["PICKUPTIME"], StringComparer.Ordinal).ToList();
    }
}
