// Stand-in for the transfer company's booking web service, which can't be had here:
// answers the phone app's GET /Json/... requests from the records in Store.
using Record = System.Collections.Generic.Dictionary<string, string>;

namespace BookingServer
{
    public static class BookingService
    {
        // builds the service (args as for WebApplication.CreateBuilder, e.g. "--urls", "http://127.0.0.1:0"), records loaded from seed.json
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddSingleton(new Store(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            var app = builder.Build();

            // Every answer is computed under the store's lock; JSON bodies (and "null") go out as application/json, words as text.
            void Get(string path, Func<HttpRequest, Store, string> answer) =>
                app.MapGet("/Json/" + path, (HttpRequest request, Store store) =>
                {
                    string body;
                    lock (store.Lock)
                        body = answer(request, store);
                    var json = body == "null" || body.StartsWith('[') || body.StartsWith('{');
                    return Results.Text(body, json ? "application/json" : "text/plain");
                });

            Get("login", (r, s) => s.Login(Q(r, "user"), Q(r, "code")) is Record user ? Store.ToJson(user) : "");

            Get("register", (r, s) =>
            {
                var email = Q(r, "email");
                if (Store.Find(s.Users, "EMAIL", email) != null)
                    return "Already registered";
                var code = s.NewAccessCode();
                s.Users.Add(new Record
                {
                    ["ID"] = s.NewUserId(), ["NAME"] = Q(r, "name"), ["SURNAME"] = Q(r, "surname"), ["EMAIL"] = email,
                    ["PHONE"] = Q(r, "phone"), ["COMPANY"] = Q(r, "company"), ["TYPE"] = Q(r, "type"), ["ACCESS"] = code
                });
                s.SendMail(email, "Your access code", $"Your access code is {code}");
                return "Success";
            });

            Get("updateUser", (r, s) =>
            {
                if (Store.Find(s.Users, "ID", Q(r, "id")) is not Record user)
                    return "Failed";
                foreach (var (field, name) in new[] { ("NAME", "name"), ("SURNAME", "surname"), ("EMAIL", "email"), ("PHONE", "phone"), ("COMPANY", "company") })
                    user[field] = Q(r, name);
                return "Success";
            });

            Get("driverDetailsUser", (r, s) =>
            {
                var driver = Store.Find(s.Drivers, "EMAIL", Q(r, "email"));
                if (Q(r, "action") == "get")
                    return driver == null ? "null" : Store.ToJson(driver);
                if (Q(r, "action") != "update" || driver == null)
                    return "Failed";
                var dob = Store.ParseDate(Q(r, "dob"), "dd-MMMM-yyyy", "d-MMMM-yyyy");
                var pcoExp = Store.ParseDate(Q(r, "pcoExp"), "dd-MMMM-yyyy", "d-MMMM-yyyy");
                var licExp = Store.ParseDate(Q(r, "licExp"), "dd-MMMM-yyyy", "d-MMMM-yyyy");
                if (dob == null || pcoExp == null || licExp == null)
                    return "Failed";
                foreach (var (field, name) in new[] { ("PHONE", "phone"), ("ADDRESS", "address"), ("NIN", "nin"), ("DRIVERPCO", "pco"),
                                                      ("LICNO", "lic"), ("VEHICLE", "veh"), ("VEHICLEREG", "vehReg"), ("NICKNAME", "nickname") })
                    driver[field] = Q(r, name);
                driver["DOB"] = Store.Iso(dob.Value);
                driver["DRIVERPCOEXP"] = Store.Iso(pcoExp.Value);
                driver["LICEXP"] = Store.Iso(licExp.Value);
                return "Success";
            });

            Get("drivers", (r, s) => Store.ToJson(s.Drivers));
            Get("agents", (r, s) => Store.ToJson(s.Agents));
            Get("guides", (r, s) => Store.ToJson(s.Guides));
            Get("users", (r, s) => Store.ToJson(s.Users));

            Get("driverDetails", (r, s) => One(Store.Find(s.Drivers, "SURNAME", Q(r, "surname"))));
            Get("agentDetails", (r, s) => One(Store.Find(s.Agents, "AGENTNAME", Q(r, "agentname"))));
            Get("guideDetails", (r, s) => One(Store.Find(s.Guides, "SURNAME", Q(r, "surname"))));
            Get("userDetails", (r, s) => One(Store.Find(s.Users, "ID", Q(r, "user"))));

            Get("schedule", (r, s) => Schedule(r, s, "Admin", (user, b) => true));
            Get("jobs", (r, s) => Schedule(r, s, "Driver", (user, b) =>
                b["DRIVER"] == "Driver" || b["DRIVER"] == Store.Find(s.Drivers, "EMAIL", user["EMAIL"])?["SURNAME"]));
            Get("scheduleAgent", (r, s) => Schedule(r, s, "Operator", (user, b) => b["AGENT"] == user["COMPANY"]));

            Get("search", (r, s) => Search(r, s.Bookings));
            Get("searchAgent", (r, s) =>
            {
                var user = s.Users.FirstOrDefault(u => Store.Same(u["EMAIL"], Q(r, "user")) && u["TYPE"] == "Operator");
                return user == null ? "Error" : Search(r, s.Bookings.Where(b => b["AGENT"] == user["COMPANY"]));
            });

            Get("searchGuest", (r, s) =>
            {
                var day = Store.ParseDate(Q(r, "date"), "dd-MMMM-yyyy", "d-MMMM-yyyy");
                var value = Q(r, "srchVal");
                Func<Record, bool> match = Q(r, "mode") switch
                {
                    "ref" => b => value != "" && (Store.Same(b["REF"], value) || Store.Same(b["AGENTREF"], value)),
                    "name" => b => Store.Contains(b["NAME"], value),
                    _ => null
                };
                if (day == null || match == null)
                    return "[]";
                return Store.ToJson(Store.Sorted(s.Bookings.Where(b => Store.PickupDay(b) == day && match(b))));
            });

            Get("driverConfirm", (r, s) =>
            {
                if (Store.Find(s.Bookings, "ID", Q(r, "bookId")) is not Record booking)
                    return "Failed";
                switch (Q(r, "status").ToUpperInvariant())
                {
                    case "ALLOCATED":
                    case "AVAILABLE":
                        if (booking["DRIVER"] == "Driver")
                        {
                            if (Store.Find(s.Drivers, "EMAIL", Q(r, "user")) is not Record driver)
                                return "Failed";
                            booking["DRIVER"] = driver["SURNAME"];
                        }
                        booking["DRIVERACCEPT"] = "1";
                        return "Success";
                    case "ACCEPTED": booking["STATUS"] = "READY"; return "Success";
                    case "READY": booking["STATUS"] = "P.O.B."; return "Success";
                    case "P.O.B.": booking["STATUS"] = "COMPLETED"; return "Success";
                    default: return "Failed";
                }
            });

            return app;
        }

        // A query parameter, "" when missing.
        private static string Q(HttpRequest request, string name) => request.Query[name].ToString();

        private static string One(Record record) => record == null ? "null" : Store.ToJson(record);

        // The bookings on the day of "date" (d-MMM-yyyy) that are the user's, when user/pass belong to a user of that TYPE.
        private static string Schedule(HttpRequest r, Store s, string type, Func<Record, Record, bool> mine)
        {
            var user = s.Login(Q(r, "user"), Q(r, "pass"), type);
            if (user == null)
                return "Error";
            var day = Store.ParseDate(Q(r, "date"), "d-MMM-yyyy");
            if (day == null)
                return "[]";
            return Store.ToJson(Store.Sorted(s.Bookings.Where(b => Store.PickupDay(b) == day && mine(user, b))));
        }

        // Bookings within the optional date range whose REF, AGENTREF, AGENT and NAME contain the non-empty filters.
        private static string Search(HttpRequest r, IEnumerable<Record> bookings)
        {
            string fromText = Q(r, "datepickerSrch1"), toText = Q(r, "datepickerSrch2");
            var from = Store.ParseDate(fromText, "d-MMM-yyyy");
            var to = Store.ParseDate(toText, "d-MMM-yyyy");
            if ((fromText != "" && from == null) || (toText != "" && to == null))
                return "[]";
            var found = bookings.Where(b =>
                (from == null || Store.PickupDay(b) >= from) && (to == null || Store.PickupDay(b) <= to) &&
                Store.Contains(b["REF"], Q(r, "srchRef")) && Store.Contains(b["AGENTREF"], Q(r, "srchAgRef")) &&
                Store.Contains(b["AGENT"], Q(r, "srchAgent")) && Store.Contains(b["NAME"], Q(r, "srchName")));
            return Store.ToJson(Store.Sorted(found));
        }
    }
}
