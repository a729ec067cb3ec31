// Stand-in for the maker's utility library (PriviZo.SDK.Utility), which can't be had here:
// conversions of database values, phone times and binary serialization of backup files.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace PriviZo.SDK.Utility
{
    public static class Common
    {
        /// <summary>
        /// The base of phone times when the caller names none.
        /// </summary>
        private static readonly DateTime PhoneTimeBase = new DateTime(2001, 1, 1, 8, 0, 0);

        /// <summary>
        /// The value as T; null, DBNull or a value that won't convert gives defaultValue.
        /// </summary>
        public static T DBConvertTo<T>(object value, T defaultValue)
        {
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }
            if (value is T)
            {
                return (T)value;
            }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        public static int DBConvertToInt32(object value)
        {
            return DBConvertTo<int>(value, 0);
        }

        public static int DBConvertToInt32(object value, int defaultValue)
        {
            return DBConvertTo<int>(value, defaultValue);
        }

        public static long DBConvertToInt64(object value)
        {
            return DBConvertTo<long>(value, 0);
        }

        public static string DBConvertToString(object value, string defaultValue)
        {
            return DBConvertTo<string>(value, defaultValue);
        }

        /// <summary>
        /// A phone time is the count of seconds since a base time.
        /// </summary>
        public static DateTime GetPcTime(long seconds)
        {
            return GetPcTime(seconds, PhoneTimeBase);
        }

        public static DateTime GetPcTime(long seconds, DateTime baseTime)
        {
            return baseTime.AddSeconds(seconds);
        }

        public static long GetPhoneTime(DateTime time)
        {
            return GetPhoneTime(time, PhoneTimeBase);
        }

        public static long GetPhoneTime(DateTime time, DateTime baseTime)
        {
            return (long)(time - baseTime).TotalSeconds;
        }

        /// <summary>
        /// Writes the object to the file; false when it can't be written.
        /// </summary>
        public static bool Serialize<T>(string file, T obj)
        {
            try
            {
                using (FileStream stream = File.Create(file))
                {
                    new BinaryFormatter().Serialize(stream, obj);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads an object that Serialize wrote; null when the file can't be read as a T.
        /// </summary>
        public static T Deserialize<T>(string file)
        {
            try
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    return (T)new BinaryFormatter().Deserialize(stream);
                }
            }
            catch
            {
                return default(T);
            }
        }

        public static object DeepClone(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }
    }

    public static class Common2
    {
        /// <summary>
        /// The number with only its digits, and a leading "+" when withPlus is set; so
        /// "+1 (555) 010-2000" and "+15550102000" give the same key. Text that holds no digit,
        /// such as an e-mail address, comes back trimmed.
        /// </summary>
        public static string PhoneNumberFormat(string number, bool withPlus)
        {
            if (string.IsNullOrEmpty(number))
            {
                return string.Empty;
            }
            StringBuilder digits = new StringBuilder();
            foreach (char c in number)
            {
                if (char.IsDigit(c))
                {
                    digits.Append(c);
                }
                else if (char.IsLetter(c) || c == '@')
                {
                    return number.Trim();
                }
            }
            if (digits.Length == 0)
            {
                return number.Trim();
            }
            return (withPlus && number.Trim().StartsWith("+") ? "+" : string.Empty) + digits.ToString();
        }
    }
}
