/*
 * Turns folder access-control entries into a compact positional JSON string and back into
 * access-control list models. Serialize groups entries by their parent list's path and writes one
 * array per path: the inherit flag, then an object mapping each user or group name to an array of
 * its settings. SerializeGroupEntry writes a single group entry in the same per-entry layout.
 * Deserialize walks the JSON tokens and reads those values back in the same fixed order. It
 * ignores the names and discards entries and lists that carry nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using GleamTech.FileVista.Models;
using Newtonsoft.Json.Linq;

internal class AccessControlSerializer
{
public static string Serialize(IEnumerable<AccessControlEntryModel> accessControlEntries)
{
// Paths are grouped case-insensitively, so "C:\Data" and "c:\data" share one key. That key keeps
// the spelling and list object of the first entry seen for it.
var entriesByPath = new Dictionary<string, Tuple<AccessControlListModel, List<AccessControlEntryModel>>>(StringComparer.OrdinalIgnoreCase);

foreach (var accessControlEntry in accessControlEntries)
{
var accessControlList = accessControlEntry.ParentAccessControlListModel;

Tuple<AccessControlListModel, List<AccessControlEntryModel>> group;

if (!entriesByPath.TryGetValue(accessControlList.Path, out group))
{
group = Tuple.Create(accessControlList, new List<AccessControlEntryModel>());
entriesByPath.Add(accessControlList.Path, group);
}

group.Item2.Add(accessControlEntry);
}

using (var stringWriter = new StringWriter())
using (JsonWriter writer = new JsonTextWriter(stringWriter))
{
writer.WriteStartObject();

foreach (var item in entriesByPath.Values)
{
var accessControlList = item.Item1;
var entries = item.Item2;

// Each path maps to [inherit, {name: [...]}]. For example, a non-inheriting folder with group
// "Admins", id 3, gives "path": [false, {"Admins": [true, 3, ...]}].
writer.WritePropertyName(accessControlList.Path);
writer.WriteStartArray();

writer.WriteValue(accessControlList.Inherit);

writer.WriteStartObject();

foreach (var entry in entries)
{
var hasUser = entry.UserId.HasValue;
var isGroup = entry.GroupId.HasValue;

// Entries with neither a user id nor a group id are not written at all. When both are set, the
// group id and group name are used.
if (hasUser || isGroup)
{
// The name is only a label here, since Deserialize never reads it back. Two principals with the
// same name can therefore produce duplicate keys in one object.
writer.WritePropertyName(isGroup ? entry.GroupModel.Name : entry.UserModel.Name);
writer.WriteStartArray();

// The order of these twelve values is the format. Deserialize reads them by position, so any
// change here must be mirrored there.
writer.WriteValue(isGroup);
writer.WriteValue(isGroup ? entry.GroupId : entry.UserId);
writer.WriteValue(entry.LimitDiskUsage);
writer.WriteValue(entry.QuotaSize);
writer.WriteValue(entry.QuotaUnit);
writer.WriteValue(entry.RestrictFileTypes);
writer.WriteValue(entry.AllowedFileTypes);
writer.WriteValue(entry.DeniedFileTypes);
writer.WriteValue(entry.AllowedPermissions);
writer.WriteValue(entry.DeniedPermissions);
writer.WriteValue(entry.AllowedNotifications);
writer.WriteValue(entry.DeniedNotifications);

writer.WriteEndArray();
}
}

writer.WriteEndObject();
writer.WriteEndArray();
}

writer.WriteEndObject();
writer.Flush();

return stringWriter.GetStringBuilder().ToString();
}
}

/// <summary>
/// Writes one group entry as [name, [true, groupId, ...settings]], using the same value order as
/// Serialize. A null entry yields "[]".
/// </summary>
public static string SerializeGroupEntry(AccessControlEntryModel accessControlEntry)
{
using (var stringWriter = new StringWriter())
using (JsonWriter writer = new JsonTextWriter(stringWriter))
{
writer.WriteStartArray();

if (accessControlEntry != null)
{
writer.WriteValue(accessControlEntry.GroupModel.Name);
writer.WriteStartArray();

writer.WriteValue(true);
writer.WriteValue(accessControlEntry.GroupId);
writer.WriteValue(accessControlEntry.LimitDiskUsage);
writer.WriteValue(accessControlEntry.QuotaSize);
writer.WriteValue(accessControlEntry.QuotaUnit);
writer.WriteValue(accessControlEntry.RestrictFileTypes);
writer.WriteValue(accessControlEntry.AllowedFileTypes);
writer.WriteValue(accessControlEntry.DeniedFileTypes);
writer.WriteValue(accessControlEntry.AllowedPermissions);
writer.WriteValue(accessControlEntry.DeniedPermissions);
writer.WriteValue(accessControlEntry.AllowedNotifications);
writer.WriteValue(accessControlEntry.DeniedNotifications);

writer.WriteEndArray();
}

writer.WriteEndArray();
writer.Flush();

return stringWriter.GetStringBuilder().ToString();
}
}

/// <summary>
/// Rebuilds list models from Serialize's output. Each list's Path and Inherit are restored. Entries
/// get only a user or group id plus settings, with no names or models attached.
/// </summary>
public static List<AccessControlListModel> Deserialize(string serializedValue)
{
var accessControlLists = new List<AccessControlListModel>();

using (TextReader stringReader = new StringReader(serializedValue))
using (JsonReader reader = new JsonTextReader(stringReader))
{
while (reader.Read())
{
// Only path names reach this check, because the inner loop below consumes every entry name inside
// a folder's array.
if (reader.TokenType == JsonToken.PropertyName)
{
var accessControlList = new AccessControlListModel { AccessControlEntryModels = new List<AccessControlEntryModel>() };

accessControlList.Path = reader.Value.ToString();

// Steps onto the folder's StartArray. ReadAsString then reads the inherit boolean as text for
// bool.Parse.
reader.Read();
accessControlList.Inherit = bool.Parse(reader.ReadAsString());

// Stops at the folder's EndArray. The StartObject and EndObject tokens around the entries are
// passed over because they are not property names.
while (reader.Read() && reader.TokenType != JsonToken.EndArray)
{
if (reader.TokenType == JsonToken.PropertyName)
{
// Steps onto the entry's StartArray so the next read returns the isGroup flag.
reader.Read();
var isGroup = bool.Parse(reader.ReadAsString());

var entry = new AccessControlEntryModel();

if (isGroup)
entry.GroupId = reader.ReadAsInt32();
else
entry.UserId = reader.ReadAsInt32();

bool limitDiskUsage;

// A null or non-boolean token leaves LimitDiskUsage null instead of throwing.
if (bool.TryParse(reader.ReadAsString(), out limitDiskUsage))
entry.LimitDiskUsage = limitDiskUsage;

entry.QuotaSize = reader.ReadAsInt32();
entry.QuotaUnit = reader.ReadAsInt32();

bool restrictFileTypes;

if (bool.TryParse(reader.ReadAsString(), out restrictFileTypes))
entry.RestrictFileTypes = restrictFileTypes;

entry.AllowedFileTypes = reader.ReadAsString();
entry.DeniedFileTypes = reader.ReadAsString();
// These four permission and notification values must be JSON numbers. Taking .Value on a null read
// throws InvalidOperationException.
entry.AllowedPermissions = reader.ReadAsInt32().Value;
entry.DeniedPermissions = reader.ReadAsInt32().Value;
entry.AllowedNotifications = reader.ReadAsInt32().Value;
entry.DeniedNotifications = reader.ReadAsInt32().Value;
// Steps onto the entry's EndArray, so that the loop goes on to the folder's next entry instead of
// ending there (the folder's own EndArray ends it).
reader.Read();

// Entries with no settings are dropped even though they carry an id.
if (!IsEmpty(entry))
accessControlList.AccessControlEntryModels.Add(entry);
}
}

// An inheriting folder left with no entries adds nothing, so it is omitted. A folder that breaks
// inheritance is kept even when it is empty.
if (!accessControlList.Inherit || accessControlList.AccessControlEntryModels.Count > 0)
accessControlLists.Add(accessControlList);
}
}
}

return accessControlLists;
}

/// <summary>
/// Checks only the settings, not UserId or GroupId. An entry whose ten settings are all null or
/// zero counts as empty.
/// </summary>
private static bool IsEmpty(AccessControlEntryModel accessControlEntryModel)
{
return !accessControlEntryModel.LimitDiskUsage.HasValue &&
!accessControlEntryModel.QuotaSize.HasValue &&
!accessControlEntryModel.QuotaUnit.HasValue &&
!accessControlEntryModel.RestrictFileTypes.HasValue &&
accessControlEntryModel.AllowedFileTypes == null &&
accessControlEntryModel.DeniedFileTypes == null &&
accessControlEntryModel.AllowedPermissions == 0 &&
accessControlEntryModel.DeniedPermissions == 0 &&
accessControlEntryModel.AllowedNotifications == 0 &&
accessControlEntryModel.DeniedNotifications == 0;
}
}
