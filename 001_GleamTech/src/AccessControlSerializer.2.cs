/*
 * Converts access control entries to and from a compact JSON text in which values are identified
 * by their position. Serializing groups entries by the path of their parent list, compared
 * case-insensitively. It writes one object keyed by path, where each value is an array of the
 * list's inherit flag and an object keyed by user or group name. Each entry in that object is an
 * array of the entry's settings in a fixed order. Deserializing walks the same layout token by
 * token, so the order written by SerializeAccessControlLists and the order read by
 * DeserializeAccessControlLists must stay identical. While reading, entries with no settings are
 * dropped, and so are inheriting lists left with no entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GleamTech.FileVista.Models;
using Newtonsoft.Json;

internal class AccessControlSerializer
{
    public static string SerializeAccessControlLists(IEnumerable<AccessControlEntryModel> accessControlEntries)
    {
        // The dictionary is keyed by path with OrdinalIgnoreCase, so entries whose lists differ
        // only in casing, such as "/Docs" and "/docs", fall into one group. The list model of the
        // first entry seen for that path is the one whose Path and Inherit get written.
        Dictionary<string, Tuple<AccessControlListModel, List<AccessControlEntryModel>>> dictionary = new Dictionary<string, Tuple<AccessControlListModel, List<AccessControlEntryModel>>>(StringComparer.OrdinalIgnoreCase);
        foreach (AccessControlEntryModel accessControlEntry in accessControlEntries)
        {
            AccessControlListModel parentAccessControlListModel = accessControlEntry.ParentAccessControlListModel;
            Tuple<AccessControlListModel, List<AccessControlEntryModel>> value;
            if (!dictionary.TryGetValue(parentAccessControlListModel.Path, out value))
            {
                value = Tuple.Create(parentAccessControlListModel, new List<AccessControlEntryModel>());
                dictionary.Add(parentAccessControlListModel.Path, value);
            }
            value.Item2.Add(accessControlEntry);
        }
        using (StringWriter stringWriter = new StringWriter())
        {
            using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
            {
                jsonWriter.WriteStartObject();
                // Each list is written as "path": [inherit, { "name": [isGroup, id,
                // limitDiskUsage, quotaSize, quotaUnit, restrictFileTypes, allowedFileTypes,
                // deniedFileTypes, allowedPermissions, deniedPermissions, allowedNotifications,
                // deniedNotifications] }]. With no entries at all the result is "{}".
                foreach (Tuple<AccessControlListModel, List<AccessControlEntryModel>> group in dictionary.Values)
                {
                    AccessControlListModel accessControlList = group.Item1;
                    List<AccessControlEntryModel> entries = group.Item2;
                    jsonWriter.WritePropertyName(accessControlList.Path);
                    jsonWriter.WriteStartArray();
                    jsonWriter.WriteValue(accessControlList.Inherit);
                    jsonWriter.WriteStartObject();
                    foreach (AccessControlEntryModel entry in entries)
                    {
                        bool hasUser = entry.UserId.HasValue;
                        bool hasGroup = entry.GroupId.HasValue;
                        // Entries with neither id are skipped, but their list is still written,
                        // with an empty entries object if none of its entries qualify. When both
                        // ids are set, the group side supplies the name, the flag and the id.
                        if (hasUser || hasGroup)
                        {
                            // The name is only a JSON property key and the reader discards it, so
                            // two entries that share a name still produce two separate properties.
                            jsonWriter.WritePropertyName(hasGroup ? entry.GroupModel.Name : entry.UserModel.Name);
                            jsonWriter.WriteStartArray();
                            jsonWriter.WriteValue(hasGroup);
                            jsonWriter.WriteValue(hasGroup ? entry.GroupId : entry.UserId);
                            jsonWriter.WriteValue(entry.LimitDiskUsage);
                            jsonWriter.WriteValue(entry.QuotaSize);
                            jsonWriter.WriteValue(entry.QuotaUnit);
                            jsonWriter.WriteValue(entry.RestrictFileTypes);
                            jsonWriter.WriteValue(entry.AllowedFileTypes);
                            jsonWriter.WriteValue(entry.DeniedFileTypes);
                            jsonWriter.WriteValue(entry.AllowedPermissions);
                            jsonWriter.WriteValue(entry.DeniedPermissions);
                            jsonWriter.WriteValue(entry.AllowedNotifications);
                            jsonWriter.WriteValue(entry.DeniedNotifications);
                            jsonWriter.WriteEndArray();
                        }
                    }
                    jsonWriter.WriteEndObject();
                    jsonWriter.WriteEndArray();
                }
                jsonWriter.WriteEndObject();
                jsonWriter.Flush();
                return stringWriter.ToString();
            }
        }
    }

    /// <summary>
    /// Writes one entry as [groupName, [true, groupId, ...settings]], where the inner array has the
    /// same twelve positions as in SerializeAccessControlLists. Here the flag is fixed to true and
    /// the group name and group id are always used. A null entry yields "[]".
    /// </summary>
    public static string SerializeAccessControlEntry(AccessControlEntryModel accessControlEntry)
    {
        using (StringWriter stringWriter = new StringWriter())
        {
            using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
            {
                jsonWriter.WriteStartArray();
                if (accessControlEntry != null)
                {
                    jsonWriter.WriteValue(accessControlEntry.GroupModel.Name);
                    jsonWriter.WriteStartArray();
                    jsonWriter.WriteValue(true);
                    jsonWriter.WriteValue(accessControlEntry.GroupId);
                    jsonWriter.WriteValue(accessControlEntry.LimitDiskUsage);
                    jsonWriter.WriteValue(accessControlEntry.QuotaSize);
                    jsonWriter.WriteValue(accessControlEntry.QuotaUnit);
                    jsonWriter.WriteValue(accessControlEntry.RestrictFileTypes);
                    jsonWriter.WriteValue(accessControlEntry.AllowedFileTypes);
                    jsonWriter.WriteValue(accessControlEntry.DeniedFileTypes);
                    jsonWriter.WriteValue(accessControlEntry.AllowedPermissions);
                    jsonWriter.WriteValue(accessControlEntry.DeniedPermissions);
                    jsonWriter.WriteValue(accessControlEntry.AllowedNotifications);
                    jsonWriter.WriteValue(accessControlEntry.DeniedNotifications);
                    jsonWriter.WriteEndArray();
                }
                jsonWriter.WriteEndArray();
                jsonWriter.Flush();
                return stringWriter.ToString();
            }
        }
    }

    public static List<AccessControlListModel> DeserializeAccessControlLists(string serializedValue)
    {
        List<AccessControlListModel> list = new List<AccessControlListModel>();
        using (StringReader input = new StringReader(serializedValue))
        {
            using (JsonTextReader reader = new JsonTextReader(input))
            {
                // The outer loop reacts only to property names. The inner loop below consumes each
                // list's entry names before control returns here, so every name seen at this level
                // is a list path.
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.PropertyName)
                    {
                        continue;
                    }
                    AccessControlListModel accessControlListModel = new AccessControlListModel
                    {
                        AccessControlEntryModels = new List<AccessControlEntryModel>()
                    };
                    accessControlListModel.Path = reader.Value.ToString();
                    // Moves onto the list's StartArray. ReadAsString then reads the inherit value,
                    // which bool.Parse accepts as true or false in any casing and rejects with a
                    // FormatException otherwise.
                    reader.Read();
                    accessControlListModel.Inherit = bool.Parse(reader.ReadAsString());
                    // Stops at the EndObject that closes this list's entries object. After an
                    // entry's twelve values, the next Read lands on that entry's EndArray, which
                    // is skipped as a non-property token.
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        if (reader.TokenType != JsonToken.PropertyName)
                        {
                            continue;
                        }
                        reader.Read();
                        // The entry's name key is not stored anywhere; only the id read next
                        // identifies the user or group.
                        bool isGroup = bool.Parse(reader.ReadAsString());
                        AccessControlEntryModel accessControlEntryModel = new AccessControlEntryModel();
                        if (isGroup)
                        {
                            accessControlEntryModel.GroupId = reader.ReadAsInt32();
                        }
                        else
                        {
                            accessControlEntryModel.UserId = reader.ReadAsInt32();
                        }
                        // Nullable settings stay unset when the stored token is null: ReadAsString
                        // returns null, so TryParse fails. ReadAsInt32 likewise returns null for
                        // QuotaSize and QuotaUnit.
                        if (bool.TryParse(reader.ReadAsString(), out var limitDiskUsage))
                        {
                            accessControlEntryModel.LimitDiskUsage = limitDiskUsage;
                        }
                        accessControlEntryModel.QuotaSize = reader.ReadAsInt32();
                        accessControlEntryModel.QuotaUnit = reader.ReadAsInt32();
                        if (bool.TryParse(reader.ReadAsString(), out var restrictFileTypes))
                        {
                            accessControlEntryModel.RestrictFileTypes = restrictFileTypes;
                        }
                        accessControlEntryModel.AllowedFileTypes = reader.ReadAsString();
                        accessControlEntryModel.DeniedFileTypes = reader.ReadAsString();
                        // The four permission and notification values must be present as integers,
                        // because .Value throws InvalidOperationException when the token is null.
                        accessControlEntryModel.AllowedPermissions = reader.ReadAsInt32().Value;
                        accessControlEntryModel.DeniedPermissions = reader.ReadAsInt32().Value;
                        accessControlEntryModel.AllowedNotifications = reader.ReadAsInt32().Value;
                        accessControlEntryModel.DeniedNotifications = reader.ReadAsInt32().Value;
                        if (!IsEmptyEntry(accessControlEntryModel))
                        {
                            accessControlListModel.AccessControlEntryModels.Add(accessControlEntryModel);
                        }
                    }
                    // A list is kept if it stops inheritance or still has entries. For example,
                    // Inherit true with every entry empty is dropped, while Inherit false with
                    // zero entries is kept so that its inherit flag is retained.
                    if (!accessControlListModel.Inherit || accessControlListModel.AccessControlEntryModels.Count > 0)
                    {
                        list.Add(accessControlListModel);
                    }
                }
                return list;
            }
        }
    }

    /// <summary>
    /// Returns true only when every setting is unset: the four nullable fields null, both file type
    /// strings null (an empty string counts as set), and the four integer fields zero. GroupId and
    /// UserId are not checked, so an entry holding only an id counts as empty.
    /// </summary>
    private static bool IsEmptyEntry(AccessControlEntryModel accessControlEntryModel)
    {
        if (!accessControlEntryModel.LimitDiskUsage.HasValue && !accessControlEntryModel.QuotaSize.HasValue && !accessControlEntryModel.QuotaUnit.HasValue && !accessControlEntryModel.RestrictFileTypes.HasValue && accessControlEntryModel.AllowedFileTypes == null && accessControlEntryModel.DeniedFileTypes == null && accessControlEntryModel.AllowedPermissions == 0 && accessControlEntryModel.DeniedPermissions == 0 && accessControlEntryModel.AllowedNotifications == 0)
        {
            return accessControlEntryModel.DeniedNotifications == 0;
        }
        return false;
    }
}
