using System;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;

namespace GleamTech.Util
{
    /// <summary>
    /// This is a utility class.
    /// </summary>
    public static class AsyncUtil
    {
        private static readonly TaskFactory taskFactory;

        static AsyncUtil()
        {
            taskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        public static void RunSync(Func<Task> task)
        {
            // StartNew on the default scheduler runs the delegate on the thread pool, so its
            // awaits do not capture the caller's context. Unwrap waits for the inner task, and
            // GetResult rethrows the original exception rather than an AggregateException.
            taskFactory.StartNew(task).Unwrap().GetAwaiter().GetResult();
        }

        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
        {
            return taskFactory.StartNew(task).Unwrap().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// This is a utility class.
    /// </summary>
    public static class BinarySerializer
    {
        public static byte[] Serialize(object value)
        {
            if (value == null)
                return null;
            
            using (var ms = new System.IO.MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(ms, value);
                return ms.ToArray();
            }
        }

        public static T Deserialize<T>(byte[] bytes)
        {
            using (var ms = new System.IO.MemoryStream(bytes))
            {
                var binaryFormatter = new BinaryFormatter();
                return (T)binaryFormatter.Deserialize(ms);
            }
        }
    }

    /// <summary>
    /// This is a utility class.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static string ToIsoDateString(this DateTime value)
        {
            // Json.NET writes a DateTime as a quoted JSON string, and the quotes are trimmed off.
            return Newtonsoft.Json.JsonConvert.SerializeObject(value).Trim(new[] {'\"'});
        }

        public static DateTime FromIsoDateString(string value)
        {
            // The value is quoted so it parses as a JSON string literal.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DateTime>("\"" + value + "\"");
        }

        /// <summary>
        /// The date in the current culture's long date pattern without the name of the day, e.g.
        /// "Monday, June 15, 2009" becomes "June 15, 2009".
        /// </summary>
        public static string ToLongDateWithoutDayString(this DateTime value)
        {
            var pattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
            // The day name is removed with its surrounding commas and spaces. For example, "dddd,
            // MMMM d, yyyy" becomes " MMMM d, yyyy", and after trimming, "MMMM d, yyyy".
            return value.ToString(System.Text.RegularExpressions.Regex.Replace(pattern, @"\s*,?\s*dddd\s*,?\s*", " ").Trim());
        }
    }

    /// <summary>
    /// This is a utility class.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns a concatenated list of the Description Attribute of all flags present
        /// in an enumeration as a string, delimited by the specified separator string.
        /// </summary>
        /// <param name="enumValue">The enumeration value.</param>
        /// <param name="separator">The separator string that delimits each member of the concatenated string. Defaults to ", " (comma followed by space)</param>
        /// <returns>A concatenated list of the Description Attribute of all flags present in an enumeration</returns>
        public static string ToDescriptionString(this Enum enumValue, string separator = ", ")
        {
            var sb = new System.Text.StringBuilder();
            var type = enumValue.GetType();

            const string delimiter = ", ";
            const char splitter = ',';
            // Combined flags render as "A, B", so each part is trimmed before lookup. Parts with
            // no named field, such as a bare number, are skipped, and the result can be empty.
            var parts = enumValue.ToString().Split(splitter);

            foreach (var item in parts)
            {
                var fieldInfo = type.GetField(item.Trim());

                if (fieldInfo == null)
                    continue;

                var atts = fieldInfo.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();

                if (sb.Length > 0)
                    sb.Append(separator);

                if (atts != null)
                    sb.Append(atts.Description);
                else
                    sb.Append(item);
            }

            return sb.ToString();
        }
    }
}
