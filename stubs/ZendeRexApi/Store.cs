// Stand-in for the ZendeRex web service: the in-memory records of one company database, kept as
// JSON objects with the field names the app sends, and the queries the app's slugs ask for.
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;

namespace ZendeRexApi
{
    /// <summary>
    /// One company database. Callers lock the instance around every call. Members the service
    /// computes (nested children, navigation objects, names looked up by id) are not stored: they
    /// are built from the other collections each time a record is served.
    /// </summary>
    sealed class Store
    {
        /// <summary>The collections the app names in GetURLPrefix.</summary>
        public static readonly string[] Served =
        {
            "Users", "Settings", "Clients", "ClientContacts", "JobCards", "Teams", "Employees", "TeamEmployees",
            "Locations", "Status", "JobCardItems", "JobTypes", "JobCardChecklists", "JobCardChecklistItems",
            "JobCardNotes", "JobCardTimeLogs", "JobCardImages", "Items", "InventoryLocations", "JobCardSignatures",
            "JobCardEquipment", "Equipment", "FaultType", "ChildItems", "Checklists", "Makes", "Models",
            "EquipmentTypes", "MobilePropertyOverrides", "QuantityOnHand", "StockTakes", "StockTakeItems",
            "MassInventoryMovements", "MassInventoryMovementItems",
        };

        /// <summary>Members that are served computed, or only mean something on the device, per collection.</summary>
        static readonly Dictionary<string, string[]> NotStored = new()
        {
            ["JobCards"] = new[] { "JobCardSignature", "JobCardNote", "JobCardLocationNavigation", "JobTypeNavigation" },
            ["JobCardChecklists"] = new[] { "JobCardChecklistItem" },
            ["StockTakes"] = new[] { "StockTakeItem" },
            ["MassInventoryMovements"] = new[] { "MassInventoryMovementItem" },
            ["TeamEmployees"] = new[] { "Operation" },
            ["JobCardImages"] = new[] { "ImageStream" },
            ["JobCardSignatures"] = new[] { "ImageStream" },
        };

        static readonly Regex FilterPattern = new(@"^\s*(?:tolower\((\w+)\)|(\w+))\s+eq\s+(?:'((?:[^']|'')*)'|(\S+))\s*$", RegexOptions.IgnoreCase);

        readonly Dictionary<string, List<JsonObject>> data = new(StringComparer.OrdinalIgnoreCase);

        public Store(JsonObject seed)
        {
            foreach (var (name, rows) in seed)
            {
                data[name] = rows!.AsArray().Select(r => r!.DeepClone().AsObject()).ToList();
            }
        }

        /// <summary>The Oid of the user record with this e-mail, or "" when there is none.</summary>
        public string UserOid(string email) =>
            Str(Get(Rows("Users").FirstOrDefault(u => Same(Get(u, "Email"), email)), "Oid")) ?? "";

        /// <summary>
        /// The rows a GET asks for: the whole collection or a "$filter", "/open?userGuid=",
        /// "/mine?userGuid=", "/mine?inventoryLocation=" or "/jobcard/{id}". Null for any other form.
        /// </summary>
        public JsonArray? Get(string name, string[] parts, IQueryCollection query)
        {
            string user = query["userGuid"].ToString();
            IEnumerable<JsonObject>? rows = parts switch
            {
                [] => Filter(name, query["$filter"].ToString()),
                ["open"] => Open(name, user),
                ["mine"] when query.ContainsKey("inventoryLocation") =>
                    Rows(name).Where(r => Same(Get(r, "InventoryLocation"), query["inventoryLocation"].ToString())),
                ["mine"] => Mine(name, user),
                ["jobcard", var id] => Rows(name).Where(r => Same(JobCardOf(name, r), id)),
                _ => null,
            };
            return rows == null ? null : new JsonArray(rows.Select(r => (JsonNode)Serve(name, r)).ToArray());
        }

        /// <summary>Stores a new record; false when its Oid is known already.</summary>
        public bool Create(string name, JsonObject record, string user)
        {
            if (Find(name, Get(record, "Oid")) != null)
            {
                return false;
            }
            Write(name, record, null, user);
            return true;
        }

        /// <summary>Replaces the record with this Oid, or stores it when it is new.</summary>
        public void Put(string name, string oid, JsonObject record, string user)
        {
            if (Get(record, "Oid") == null)
            {
                Set(record, "Oid", oid);
            }
            Write(name, record, Find(name, oid), user);
        }

        public bool Delete(string name, string oid) => Find(name, oid) is { } row && Rows(name).Remove(row);

        void Write(string name, JsonObject record, JsonObject? old, string user)
        {
            foreach (var field in NotStored.GetValueOrDefault(name, Array.Empty<string>()))
            {
                Remove(record, field);
            }
            switch (name)
            {
                case "JobCards":
                    Number(name, record, old, "JobCardNumber", "JC-");
                    break;
                case "MassInventoryMovements":
                    Number(name, record, old, "PickingSlipNumber", "PS-");
                    Stamp(record, old, user);
                    break;
                case "StockTakes":
                    Stamp(record, old, user);
                    break;
            }
            var rows = Rows(name);
            if (old == null)
            {
                rows.Add(record);
            }
            else
            {
                rows[rows.IndexOf(old)] = record;
            }
            if (name == "Clients")
            {
                DefaultLocation(record);
            }
        }

        /// <summary>Keeps the number the record already has, or gives it the next one, e.g. "JC-1006".</summary>
        void Number(string name, JsonObject record, JsonObject? old, string field, string prefix)
        {
            if (!string.IsNullOrEmpty(Str(Get(record, field))))
            {
                return;
            }
            var kept = Str(Get(old, field));
            if (string.IsNullOrEmpty(kept))
            {
                var last = Rows(name).Select(r => Regex.Match(Str(Get(r, field)) ?? "", @"(\d+)$"))
                    .Where(m => m.Success).Select(m => long.Parse(m.Value)).DefaultIfEmpty(1000).Max();
                kept = prefix + (last + 1);
            }
            Set(record, field, kept);
        }

        /// <summary>Records the signed-in user as the owner when the record names none.</summary>
        static void Stamp(JsonObject record, JsonObject? old, string user)
        {
            if (Get(record, "User") == null && user != "")
            {
                Set(record, "User", Get(old, "User")?.DeepClone() ?? user);
            }
        }

        /// <summary>
        /// A client the app creates carries its address itself, while job cards pick a Location of the
        /// client. A client without locations gets one from its address (same Oid as the client),
        /// which later changes to the client keep in line.
        /// </summary>
        void DefaultLocation(JsonObject client)
        {
            var oid = Str(Get(client, "Oid"))!;
            var old = Find("Locations", oid);
            if (old == null && Rows("Locations").Any(l => Same(Get(l, "Client"), oid)))
            {
                return;
            }
            var fields = new[] { "LocationName", "Street", "Suburb", "City", "PostalCode" };
            var location = new JsonObject { ["Oid"] = oid, ["Client"] = oid, ["ClientContact"] = null };
            foreach (var field in fields)
            {
                location[field] = Str(Get(client, field));
            }
            var full = string.Join(", ", fields.Skip(1).Select(f => Str(location[f])).Where(s => !string.IsNullOrWhiteSpace(s)));
            location["FullAddress"] = full != "" ? full : Str(location["LocationName"]) ?? Str(Get(client, "FullName"));
            location["GeoCodeAddress"] = full;
            var rows = Rows("Locations");
            if (old == null)
            {
                rows.Add(location);
            }
            else
            {
                rows[rows.IndexOf(old)] = location;
            }
        }

        IEnumerable<JsonObject>? Filter(string name, string filter)
        {
            if (filter == "")
            {
                return Rows(name);
            }
            var m = FilterPattern.Match(filter);
            if (!m.Success)
            {
                return null;
            }
            var field = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
            var value = m.Groups[3].Success ? m.Groups[3].Value.Replace("''", "'") : m.Groups[4].Value;
            return Rows(name).Where(r => Same(field.Equals("JobCard", StringComparison.OrdinalIgnoreCase) ? JobCardOf(name, r) : Get(r, field), value));
        }

        /// <summary>"/open?userGuid=": the user's open job cards, in-progress stock takes and movements, with their lines.</summary>
        IEnumerable<JsonObject>? Open(string name, string user) => name switch
        {
            "JobCards" => OpenJobCards(user),
            "StockTakes" => OpenStockTakes(user),
            "StockTakeItems" => Lines("StockTakeItems", "StockTake", OpenStockTakes(user)),
            "MassInventoryMovements" => Rows(name).Where(r => Same(Get(r, "User"), user)),
            "MassInventoryMovementItems" => Lines(name, "MassInventoryMovement", Rows("MassInventoryMovements").Where(r => Same(Get(r, "User"), user))),
            _ => null,
        };

        /// <summary>"/mine?userGuid=": every row that belongs to one of the user's open job cards.</summary>
        IEnumerable<JsonObject> Mine(string name, string user)
        {
            var cards = OpenJobCards(user).Select(j => Str(Get(j, "Oid"))).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Rows(name).Where(r => Str(JobCardOf(name, r)) is { } card && cards.Contains(card));
        }

        /// <summary>
        /// Job cards whose status is neither completed nor "Cancelled", which the user created or is
        /// assigned to, alone or through the team of the user's employee record.
        /// </summary>
        List<JsonObject> OpenJobCards(string user)
        {
            var team = Str(Get(Find("Employees", user), "Team"));
            var assigned = Rows("TeamEmployees")
                .Where(t => Same(Get(t, "Employee"), user) || (team != null && Same(Get(t, "Team"), team)))
                .Select(t => Str(Get(t, "JobCard")) ?? "").ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Rows("JobCards").Where(j => (Same(Get(j, "User"), user) || assigned.Contains(Str(Get(j, "Oid")) ?? "")) && !Closed(j)).ToList();
        }

        bool Closed(JsonObject jobCard)
        {
            var status = Find("Status", Get(jobCard, "Status"));
            return status != null && (True(Get(status, "IsCompleted")) || Same(Get(status, "StatusDescription"), "Cancelled"));
        }

        IEnumerable<JsonObject> OpenStockTakes(string user) =>
            Rows("StockTakes").Where(s => Same(Get(s, "User"), user) && True(Get(s, "InProgress")) && !True(Get(s, "Approved"))).ToList();

        IEnumerable<JsonObject> Lines(string name, string parentField, IEnumerable<JsonObject> parents)
        {
            var ids = parents.Select(p => Str(Get(p, "Oid"))).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Rows(name).Where(r => Str(Get(r, parentField)) is { } id && ids.Contains(id));
        }

        /// <summary>The job card a row belongs to; checklist items belong to it through their checklist.</summary>
        JsonNode? JobCardOf(string name, JsonObject row) => name == "JobCardChecklistItems"
            ? Get(Find("JobCardChecklists", Get(row, "JobCardChecklist")), "JobCard")
            : Get(row, "JobCard");

        /// <summary>A copy of the row with the members the app reads nested or looked up.</summary>
        JsonObject Serve(string name, JsonObject row)
        {
            var o = row.DeepClone().AsObject();
            switch (name)
            {
                case "JobCards":
                    var status = Find("Status", Get(o, "Status"));
                    Copy(o, "StatusDescription", status, "StatusDescription");
                    Copy(o, "StatusColor", status, "Color");
                    var location = Find("Locations", Get(o, "JobCardLocation"));
                    Copy(o, "LocationGeoCodeAddress", location, "GeoCodeAddress");
                    Set(o, "JobCardLocationNavigation", location?.DeepClone());
                    var jobType = Find("JobTypes", Get(o, "JobType"));
                    Set(o, "JobTypeNavigation", jobType == null ? null : Serve("JobTypes", jobType));
                    Set(o, "JobCardSignature", Children(o, "JobCardSignatures", "JobCard"));
                    Set(o, "JobCardNote", Children(o, "JobCardNotes", "JobCard"));
                    Copy(o, "DefaultEquipmentSerial", Rows("JobCardEquipment").FirstOrDefault(e => Same(Get(e, "JobCard"), Str(Get(o, "Oid")))), "SerialNumber");
                    break;
                case "JobCardEquipment":
                    var equipment = Find("Equipment", Get(o, "Equipment"));
                    Copy(o, "Make", Find("Makes", Get(equipment, "Make")), "Name");
                    Copy(o, "Model", Find("Models", Get(equipment, "Model")), "Name");
                    break;
                case "JobTypes":
                    Set(o, "JobTypeJobTypesChecklistChecklists", Children(o, "JobTypeChecklists", "JobTypes"));
                    break;
                case "Checklists":
                    Set(o, "ChecklistItem", Children(o, "ChecklistItems", "Checklist"));
                    break;
                case "JobCardChecklists":
                    Set(o, "JobCardChecklistItem", Children(o, "JobCardChecklistItems", "JobCardChecklist"));
                    break;
                case "StockTakes":
                    Set(o, "StockTakeItem", Children(o, "StockTakeItems", "StockTake"));
                    break;
                case "MassInventoryMovements":
                    Set(o, "MassInventoryMovementItem", Children(o, "MassInventoryMovementItems", "MassInventoryMovement"));
                    Copy(o, "FromLocationName", Find("InventoryLocations", Get(o, "FromLocation")), "Location");
                    Copy(o, "ToLocationName", Find("InventoryLocations", Get(o, "ToLocation")), "Location");
                    break;
                case "Equipment":
                    Copy(o, "ClientCompany", Find("Clients", Get(o, "Client")), "Company");
                    Copy(o, "LocationName", Find("Locations", Get(o, "Location")), "LocationName");
                    if (string.IsNullOrEmpty(Str(Get(o, "Description"))))
                    {
                        var make = Str(Get(Find("Makes", Get(o, "Make")), "Name"));
                        var model = Str(Get(Find("Models", Get(o, "Model")), "Name"));
                        Set(o, "Description", $"{make} {model} ({Str(Get(o, "SerialNumber"))})".Trim());
                    }
                    break;
            }
            return o;
        }

        JsonArray Children(JsonObject parent, string name, string parentField)
        {
            var oid = Str(Get(parent, "Oid"));
            return new JsonArray(Rows(name).Where(r => Same(Get(r, parentField), oid)).Select(r => (JsonNode)Serve(name, r)).ToArray());
        }

        static void Copy(JsonObject target, string field, JsonObject? source, string sourceField)
        {
            if (source != null)
            {
                Set(target, field, Get(source, sourceField)?.DeepClone());
            }
        }

        List<JsonObject> Rows(string name) => data.TryGetValue(name, out var rows) ? rows : data[name] = new List<JsonObject>();

        JsonObject? Find(string name, JsonNode? oid) => Find(name, Str(oid));

        JsonObject? Find(string name, string? oid) =>
            string.IsNullOrEmpty(oid) ? null : Rows(name).FirstOrDefault(r => Same(Get(r, "Oid"), oid));

        /// <summary>A member by name, ignoring case; null for a missing member or object.</summary>
        public static JsonNode? Get(JsonObject? o, string key) =>
            o?.FirstOrDefault(p => p.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Value;

        static void Set(JsonObject o, string key, JsonNode? value)
        {
            var existing = o.FirstOrDefault(p => p.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Key;
            o[existing ?? key] = value;
        }

        static void Remove(JsonObject o, string key)
        {
            var existing = o.FirstOrDefault(p => p.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Key;
            if (existing != null)
            {
                o.Remove(existing);
            }
        }

        /// <summary>A value as text: strings as they are, numbers and booleans as JSON; null for null, objects and arrays.</summary>
        public static string? Str(JsonNode? n) => n switch
        {
            JsonValue v when v.TryGetValue<string>(out var s) => s,
            JsonValue v => v.ToJsonString(),
            _ => null,
        };

        static bool Same(JsonNode? n, string? value) =>
            value != null && Str(n) is { } s && s.Equals(value, StringComparison.OrdinalIgnoreCase);

        static bool True(JsonNode? n) => n is JsonValue v && v.TryGetValue<bool>(out var b) && b;
    }
}
