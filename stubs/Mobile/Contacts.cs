// Stand-in for the device library's contact model (PriviZo.Mobile.iPhone), which can't be had
// here: the contact, its properties and photos, and the arguments of a contact clash.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PriviZo.Mobile.iPhone
{
    /// <summary>
    /// The address book's property codes, as stored in ABMultiValue.property. The TNET_PP_* names
    /// are the same codes under the names the merge dialog uses.
    /// </summary>
    public enum PropertyTypes
    {
        SinglePhone = 3,
        Phone = SinglePhone,
        EMail = 4,
        Address = 5,
        Birthday = 12,
        IM = 13,
        Url = 22,
        TNET_PP_TELEPHONE = Phone,
        TNET_PP_EMAIL = EMail,
        TNET_PP_URL = Url,
        TNET_PP_DATETIME = Birthday,
        TNET_PP_ADDRESS = Address
    }

    /// <summary>
    /// The formats stored in the images database; Source and Normal are the names the contact
    /// uses for the original and medium pictures.
    /// </summary>
    public enum PhotoFormats
    {
        Unknown = -1,
        Thumbnail = 0,
        Medium = 1,
        Original = 2,
        Source = Original,
        Normal = Medium
    }

    public enum DBStates
    {
        Free,
        Locked
    }

    public enum ConflictHandleType
    {
        Add,
        Cover,
        Skip
    }

    [Serializable]
    public class Photo
    {
        public PhotoFormats Format { get; set; }
        public int InnerX { get; set; }
        public int InnerY { get; set; }
        public int InnerWidth { get; set; }
        public int InnerHeight { get; set; }
        public Image Data { get; set; }
    }

    [Serializable]
    public class AddressDTO
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (string part in new string[] { Street, City, State, Zip, Country })
            {
                if (!string.IsNullOrEmpty(part))
                {
                    parts.Add(part);
                }
            }
            return string.Join(", ", parts.ToArray());
        }
    }

    [Serializable]
    public class IMDTO
    {
        public string Service { get; set; }
        public string Username { get; set; }

        public override string ToString()
        {
            return Service + ": " + Username;
        }
    }

    [Serializable]
    public class PropertyDTO
    {
        private string uniqueId = Guid.NewGuid().ToString();

        public int UID { get; set; }
        public int Label { get; set; }
        public PropertyTypes Property { get; set; }
        public string LabelKey { get; set; }
        public object Value { get; set; }

        public string UniqueId
        {
            get { return uniqueId; }
        }

        public override string ToString()
        {
            if (Value is DateTime)
            {
                return ((DateTime)Value).ToString("yyyy-MM-dd");
            }
            return Value == null ? string.Empty : Value.ToString();
        }
    }

    [Serializable]
    public class ContactPerson
    {
        private List<PropertyDTO> propertyList = new List<PropertyDTO>();

        public int ID { get; set; }
        public string GroupName { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string FirstPhonetic { get; set; }
        public string MiddlePhonetic { get; set; }
        public string LastPhonetic { get; set; }
        public string Organization { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }
        public string NickName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string Note { get; set; }
        public int Kind { get; set; }
        public string CompositeNameFallback { get; set; }
        public DateTime? Birthday { get; set; }
        public DateTime? CreationTime { get; set; }
        public DateTime? LastModificationTime { get; set; }
        public Photo Photo { get; set; }
        public Photo Phote_Src { get; set; }
        public Photo Photo_Thumbnail { get; set; }

        public List<PropertyDTO> PropertyList
        {
            get { return propertyList; }
        }

        public bool IsNoname()
        {
            return string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(MiddleName) && string.IsNullOrEmpty(LastName);
        }

        /// <summary>
        /// A contact without a name keeps the text it is shown under.
        /// </summary>
        public void MakeCompositeNameFallback()
        {
            CompositeNameFallback = IsNoname() ? ToString() : string.Empty;
        }

        public bool DeleteByUniqueId(string uniqueId)
        {
            return propertyList.RemoveAll(p => p.UniqueId == uniqueId) > 0;
        }

        /// <summary>
        /// The name, else the organization, else the fallback name, else the first property.
        /// </summary>
        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (string part in new string[] { FirstName, MiddleName, LastName })
            {
                if (!string.IsNullOrEmpty(part))
                {
                    parts.Add(part);
                }
            }
            if (parts.Count > 0)
            {
                return string.Join(" ", parts.ToArray());
            }
            if (!string.IsNullOrEmpty(Organization))
            {
                return Organization;
            }
            if (!string.IsNullOrEmpty(CompositeNameFallback))
            {
                return CompositeNameFallback;
            }
            return propertyList.Count > 0 ? propertyList[0].ToString() : string.Empty;
        }
    }

    [Serializable]
    public class DataConflictEventArgs : EventArgs
    {
        public ContactPerson SrcData { get; set; }
        public ContactPerson TagData { get; set; }
        public ConflictHandleType HandleType { get; set; }
        public bool DoNotBother { get; set; }
    }

    public delegate bool LoadContactProgressCallback(int current, int total, string text);
}
