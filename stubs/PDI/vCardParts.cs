// Stand-in for the maker's vCard library (PriviZo.PDI.rfc2426), which can't be had here: the
// parts of a card and their collections, with the members the plug-in calls.
using System;
using System.Collections.Generic;

namespace PriviZo.PDI.rfc2426
{
    /// <summary>
    /// Each enum's member positions index the matching type table in vCardEx, so reordering members
    /// changes what is written and read. The collections are Lists whose Add overloads build the
    /// part from their arguments, and the shorter overloads pass an empty custom type.
    /// </summary>
    public enum PhoneNumberType_enum { Home, Work, Cellular, Main, Pager, FaxHome, FaxWork, otherFax, Custom }

    public enum EmailAddressType_enum { Home, Work, Intenet, Custom }

    public enum UrlType_enum { Default, Home, Work, Other, Custom }

    public enum IMType_enum { Default, Home, Work, Other, Custom }

    public enum DeliveryAddressType_enum { Home, Work, Main, Other, Custom }

    public enum DateType_enum { Anniversary, Other, Custom }

    public class Name
    {
        public Name(string family, string given, string additional, string prefix, string suffix)
        {
            LastName = family;
            FirstName = given;
            AdditionalNames = additional;
            HonorificPerfix = prefix;
            HonorificSuffix = suffix;
        }

        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string AdditionalNames { get; set; }
        public string HonorificPerfix { get; set; }
        public string HonorificSuffix { get; set; }
    }

    public class NickName
    {
        public string Data { get; set; }
    }

    public class Note
    {
        public string Data { get; set; }
    }

    public class EmailAddress
    {
        public string Email { get; set; }
        public EmailAddressType_enum EmailType { get; set; }
        public string CustomType { get; set; }
    }

    public class PhoneNumber
    {
        public string Number { get; set; }
        public PhoneNumberType_enum NumberType { get; set; }
        public string CustomType { get; set; }
    }

    public class Url
    {
        public string Data { get; set; }
        public UrlType_enum AddressType { get; set; }
        public string CustomType { get; set; }
    }

    public class DeliveryAddress
    {
        public DeliveryAddressType_enum AddressType { get; set; }
        public string CustomType { get; set; }
        public string PostOfficeAddress { get; set; }
        public string ExtendedAddress { get; set; }
        public string Street { get; set; }
        public string Locality { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
    }

    public class IMAddress
    {
        /// <summary>
        /// The service, such as "AIM".
        /// </summary>
        public string Label { get; set; }
        public string Address { get; set; }
        public IMType_enum Type { get; set; }
        public string CustomName { get; set; }
    }

    public class Date
    {
        public DateTime DateValue { get; set; }
        public DateType_enum DateType { get; set; }
        public string CustomType { get; set; }
    }

    public class NickNameCollection : List<NickName>
    {
        public void Add(string data)
        {
            Add(new NickName { Data = data });
        }
    }

    public class NoteCollection : List<Note>
    {
        public void Add(string data)
        {
            Add(new Note { Data = data });
        }
    }

    public class PhoneNumberCollection : List<PhoneNumber>
    {
        public void Add(PhoneNumberType_enum type, string number)
        {
            Add(type, string.Empty, number);
        }

        public void Add(PhoneNumberType_enum type, string customType, string number)
        {
            Add(new PhoneNumber { NumberType = type, CustomType = customType, Number = number });
        }
    }

    public class EmailAddressCollection : List<EmailAddress>
    {
        public void Add(EmailAddressType_enum type, string customType, string email)
        {
            Add(new EmailAddress { EmailType = type, CustomType = customType, Email = email });
        }
    }

    public class UrlCollection : List<Url>
    {
        public void Add(UrlType_enum type, string url)
        {
            Add(type, string.Empty, url);
        }

        public void Add(UrlType_enum type, string customType, string url)
        {
            Add(new Url { AddressType = type, CustomType = customType, Data = url });
        }
    }

    public class IMAddressCollection : List<IMAddress>
    {
        public void Add(string label, string address, IMType_enum type, string customName)
        {
            Add(new IMAddress { Label = label, Address = address, Type = type, CustomName = customName });
        }
    }

    public class DeliveryAddressCollection : List<DeliveryAddress>
    {
        public void Add(DeliveryAddressType_enum type, string customType, string poBox, string extended, string street,
            string locality, string region, string postalCode, string country, string countryCode)
        {
            Add(new DeliveryAddress
            {
                AddressType = type, CustomType = customType, PostOfficeAddress = poBox, ExtendedAddress = extended,
                Street = street, Locality = locality, Region = region, PostalCode = postalCode, Country = country,
                CountryCode = countryCode
            });
        }
    }

    public class DateCollection : List<Date>
    {
        public void Add(DateType_enum type, DateTime value)
        {
            Add(type, string.Empty, value);
        }

        public void Add(DateType_enum type, string customType, DateTime value)
        {
            Add(new Date { DateType = type, CustomType = customType, DateValue = value });
        }
    }
}
