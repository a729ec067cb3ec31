// Stand-in for the maker's vCard library (PriviZo.PDI.rfc2426), which can't be had here: a small
// reader and writer of vCard 3.0 files. Types of phones, e-mails, URLs, addresses and dates go in
// TYPE, a custom label in X-LABEL; IM entries are X-IM lines with the service in X-SERVICE, other
// dates X-ABDATE lines.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace PriviZo.PDI.rfc2426
{
    /// <summary>
    /// Reads and writes one vCard 3.0 card held in the properties set here. ToFile writes content
    /// lines in a fixed order through Line, which folds at 75 characters, using Escape, Join and
    /// Params to turn values and type tables into text. FromFile joins folded lines, requires the
    /// first line to be BEGIN:VCARD, and splits each line at its first colon outside quotes. It
    /// strips any group prefix such as "item1.", gathers parameters (a bare one counts as TYPE, and
    /// repeats join with commas) and fills the properties until END, skipping unknown names. The
    /// six type tables are indexed by enum value when writing and reading, so their order must
    /// match the enums in vCardParts. A type not found in a table reads back as that table's last,
    /// custom, entry.
    /// </summary>
    public class vCardEx
    {
        private static readonly string[] PhoneTypes = { "HOME", "WORK", "CELL", "MAIN", "PAGER", "HOME,FAX", "WORK,FAX", "FAX", "X-CUSTOM" };
        private static readonly string[] EmailTypes = { "HOME", "WORK", "INTERNET", "X-CUSTOM" };
        private static readonly string[] UrlTypes = { "", "HOME", "WORK", "OTHER", "X-CUSTOM" };
        private static readonly string[] IMTypes = { "", "HOME", "WORK", "OTHER", "X-CUSTOM" };
        private static readonly string[] AddressTypes = { "HOME", "WORK", "MAIN", "OTHER", "X-CUSTOM" };
        private static readonly string[] DateTypes = { "ANNIVERSARY", "OTHER", "X-CUSTOM" };

        public vCardEx()
        {
            NickNames = new NickNameCollection();
            Notes = new NoteCollection();
            PhoneNumbers = new PhoneNumberCollection();
            EmailAddresses = new EmailAddressCollection();
            Urls = new UrlCollection();
            IMAddresses = new IMAddressCollection();
            Addresses = new DeliveryAddressCollection();
            Dates = new DateCollection();
            BirthDate = DateTime.MinValue;
        }

        public Name Name { get; set; }
        public string FormattedName { get; set; }
        public string Organization { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// DateTime.MinValue when the card has none.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public Image Photo { get; set; }
        public NickNameCollection NickNames { get; private set; }
        public NoteCollection Notes { get; private set; }
        public PhoneNumberCollection PhoneNumbers { get; private set; }
        public EmailAddressCollection EmailAddresses { get; private set; }
        public UrlCollection Urls { get; private set; }
        public IMAddressCollection IMAddresses { get; private set; }
        public DeliveryAddressCollection Addresses { get; private set; }
        public DateCollection Dates { get; private set; }

        #region Writing
        public void ToFile(string path)
        {
            StringBuilder card = new StringBuilder();
            Line(card, "BEGIN", "VCARD");
            Line(card, "VERSION", "3.0");
            if (Name != null)
            {
                Line(card, "N", Join(';', Name.LastName, Name.FirstName, Name.AdditionalNames, Name.HonorificPerfix, Name.HonorificSuffix));
            }
            Line(card, "FN", Escape(FormattedName));
            foreach (NickName nick in NickNames)
            {
                Line(card, "NICKNAME", Escape(nick.Data));
            }
            if (!string.IsNullOrEmpty(Organization))
            {
                Line(card, "ORG", Join(';', Organization.Split(';')));
            }
            if (!string.IsNullOrEmpty(Title))
            {
                Line(card, "TITLE", Escape(Title));
            }
            foreach (Note note in Notes)
            {
                Line(card, "NOTE", Escape(note.Data));
            }
            if (BirthDate != DateTime.MinValue)
            {
                Line(card, "BDAY", FormatDate(BirthDate));
            }
            foreach (PhoneNumber phone in PhoneNumbers)
            {
                Line(card, "TEL" + Params(PhoneTypes[(int)phone.NumberType], phone.CustomType), Escape(phone.Number));
            }
            foreach (EmailAddress email in EmailAddresses)
            {
                Line(card, "EMAIL" + Params(EmailTypes[(int)email.EmailType], email.CustomType), Escape(email.Email));
            }
            foreach (Url url in Urls)
            {
                Line(card, "URL" + Params(UrlTypes[(int)url.AddressType], url.CustomType), Escape(url.Data));
            }
            foreach (IMAddress im in IMAddresses)
            {
                Line(card, "X-IM" + Params(IMTypes[(int)im.Type], im.CustomName) + ";X-SERVICE=" + Quote(im.Label), Escape(im.Address));
            }
            foreach (DeliveryAddress adr in Addresses)
            {
                Line(card, "ADR" + Params(AddressTypes[(int)adr.AddressType], adr.CustomType) + ";X-COUNTRYCODE=" + Quote(adr.CountryCode),
                    Join(';', adr.PostOfficeAddress, adr.ExtendedAddress, adr.Street, adr.Locality, adr.Region, adr.PostalCode, adr.Country));
            }
            foreach (Date date in Dates)
            {
                Line(card, "X-ABDATE" + Params(DateTypes[(int)date.DateType], date.CustomType), FormatDate(date.DateValue));
            }
            if (!string.IsNullOrEmpty(Category))
            {
                Line(card, "CATEGORIES", Join(',', Category.Split(',')));
            }
            if (Photo != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    Photo.Save(stream, ImageFormat.Png);
                    Line(card, "PHOTO;ENCODING=b;TYPE=PNG", Convert.ToBase64String(stream.ToArray()));
                }
            }
            Line(card, "END", "VCARD");
            File.WriteAllText(path, card.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Appends a content line, folded at 75 characters.
        /// </summary>
        private static void Line(StringBuilder card, string name, string value)
        {
            string line = name + ":" + value;
            card.Append(line.Substring(0, Math.Min(75, line.Length))).Append("\r\n");
            for (int start = 75; start < line.Length; start += 74)
            {
                card.Append(' ').Append(line.Substring(start, Math.Min(74, line.Length - start))).Append("\r\n");
            }
        }

        private static string Params(string type, string label)
        {
            return (type.Length > 0 ? ";TYPE=" + type : "") + (string.IsNullOrEmpty(label) ? "" : ";X-LABEL=" + Quote(label));
        }

        private static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\"", "'") + "\"";
        }

        private static string Join(char separator, params string[] parts)
        {
            string[] escaped = new string[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                escaped[i] = Escape(parts[i]);
            }
            return string.Join(separator.ToString(), escaped);
        }

        private static string Escape(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        private static string FormatDate(DateTime date)
        {
            return date.TimeOfDay == TimeSpan.Zero ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
        #endregion

        #region Reading
        /// <summary>
        /// Reads the first card of the file; a file that holds no card throws FormatException.
        /// </summary>
        public void FromFile(string path)
        {
            List<string> lines = new List<string>();
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                if ((raw.StartsWith(" ") || raw.StartsWith("\t")) && lines.Count > 0)
                {
                    lines[lines.Count - 1] += raw.Substring(1);
                }
                else if (raw.Length > 0)
                {
                    lines.Add(raw);
                }
            }
            if (lines.Count == 0 || !lines[0].Trim().Equals("BEGIN:VCARD", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Not a vCard: " + path);
            }
            foreach (string line in lines)
            {
                int colon = IndexOutsideQuotes(line, ':');
                if (colon < 0)
                {
                    throw new FormatException("Bad vCard line: " + line);
                }
                List<string> head = SplitOutsideQuotes(line.Substring(0, colon), ';');
                string name = head[0].Substring(head[0].IndexOf('.') + 1).ToUpperInvariant();
                Dictionary<string, string> parms = new Dictionary<string, string>();
                for (int i = 1; i < head.Count; i++)
                {
                    int eq = head[i].IndexOf('=');
                    string key = eq < 0 ? "TYPE" : head[i].Substring(0, eq).ToUpperInvariant();
                    string value = (eq < 0 ? head[i] : head[i].Substring(eq + 1)).Trim('"');
                    parms[key] = parms.ContainsKey(key) ? parms[key] + "," + value : value;
                }
                string type;
                string label;
                parms.TryGetValue("TYPE", out type);
                parms.TryGetValue("X-LABEL", out label);
                type = (type ?? string.Empty).ToUpperInvariant();
                label = label ?? string.Empty;
                string text = line.Substring(colon + 1);
                if (name == "END")
                {
                    break;
                }
                switch (name)
                {
                    case "N":
                        string[] n = Split(text, ';', 5);
                        Name = new Name(n[0], n[1], n[2], n[3], n[4]);
                        break;
                    case "FN": FormattedName = Unescape(text); break;
                    case "NICKNAME":
                        foreach (string nick in Split(text, ',', 1))
                        {
                            NickNames.Add(nick);
                        }
                        break;
                    case "ORG": Organization = string.Join(";", Split(text, ';', 1)); break;
                    case "TITLE": Title = Unescape(text); break;
                    case "NOTE": Notes.Add(Unescape(text)); break;
                    case "BDAY": BirthDate = ParseDate(text); break;
                    case "TEL": PhoneNumbers.Add((PhoneNumberType_enum)TypeIndex(PhoneTypes, type), label, Unescape(text)); break;
                    case "EMAIL": EmailAddresses.Add((EmailAddressType_enum)TypeIndex(EmailTypes, type), label, Unescape(text)); break;
                    case "URL": Urls.Add((UrlType_enum)TypeIndex(UrlTypes, type), label, Unescape(text)); break;
                    case "X-IM":
                        string service;
                        parms.TryGetValue("X-SERVICE", out service);
                        IMAddresses.Add(service ?? string.Empty, Unescape(text), (IMType_enum)TypeIndex(IMTypes, type), label);
                        break;
                    case "ADR":
                        string[] a = Split(text, ';', 7);
                        string countryCode;
                        parms.TryGetValue("X-COUNTRYCODE", out countryCode);
                        Addresses.Add((DeliveryAddressType_enum)TypeIndex(AddressTypes, type), label, a[0], a[1], a[2], a[3], a[4], a[5], a[6], countryCode ?? string.Empty);
                        break;
                    case "X-ABDATE": Dates.Add((DateType_enum)TypeIndex(DateTypes, type), label, ParseDate(text)); break;
                    case "CATEGORIES": Category = string.Join(",", Split(text, ',', 1)); break;
                    case "PHOTO":
                        using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
                        using (Image image = Image.FromStream(stream))
                        {
                            Photo = new Bitmap(image);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The index of the type in the table; a type it lacks is the last, custom, one.
        /// </summary>
        private static int TypeIndex(string[] table, string type)
        {
            int index = Array.IndexOf(table, type);
            return index < 0 ? table.Length - 1 : index;
        }

        private static DateTime ParseDate(string text)
        {
            return DateTime.ParseExact(text, new string[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// Splits a value at its unescaped separators into at least count unescaped parts.
        /// </summary>
        private static string[] Split(string text, char separator, int count)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    part.Append(text[i], 1).Append(text[++i]);
                }
                else if (text[i] == separator)
                {
                    parts.Add(Unescape(part.ToString()));
                    part.Length = 0;
                }
                else
                {
                    part.Append(text[i]);
                }
            }
            parts.Add(Unescape(part.ToString()));
            while (parts.Count < count)
            {
                parts.Add(string.Empty);
            }
            return parts.ToArray();
        }

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 'n' || next == 'N' ? "\r\n" : next.ToString());
                }
                else
                {
                    result.Append(text[i]);
                }
            }
            return result.ToString();
        }

        private static int IndexOutsideQuotes(string text, char c)
        {
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (text[i] == c && !quoted)
                {
                    return i;
                }
            }
            return -1;
        }

        private static List<string> SplitOutsideQuotes(string text, char c)
        {
            List<string> parts = new List<string>();
            int index;
            while ((index = IndexOutsideQuotes(text, c)) >= 0)
            {
                parts.Add(text.Substring(0, index));
                text = text.Substring(index + 1);
            }
            parts.Add(text);
            return parts;
        }
        #endregion
    }
}
