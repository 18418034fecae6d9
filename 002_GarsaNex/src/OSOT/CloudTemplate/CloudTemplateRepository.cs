/*
 * Holds the data types exchanged with the cloud template service: a filter for listing, template
 * metadata cards and downloaded content.
 */
namespace OSOT.CloudTemplate
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Query settings for List; null strings become empty parameter values, os entries are joined
    /// by commas, and os starts as an empty list.
    /// </summary>
    public class ListFilter
    {
        public List<string> os = new List<string>();
        public string sortBy;
        public string publisher;
        public string keyword;
    }

    /// <summary>
    /// Numbering starts at 1, so a Publisher left unset holds 0, which matches no member.
    /// </summary>
    public enum PublisherType
    {
        VMware = 1,
        Community = 2
    }
    // Function as a template card.
    public class TemplateInfo
    {
        public String Id { get; set; }
        public String DateCreated { get; set; }
        public String DateModified { get; set; }
        public Boolean Certified { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public String Version { get; set; }
        public String AuthorKey { get; set; }
        public String Author { get; set; }
        public String ContactInfo { get; set; }
        public ulong NumDownload { get; set; }
        public ulong NumLike { get; set; }
        public String Content { get; set; }
        public PublisherType Publisher { get; set; }
        public String SupportedOS { get; set; }
        public String Website { get; set; }

        /// <summary>
        /// Gives the class a parameterless constructor alongside the copy constructor, and Json.NET
        /// uses it to create instances when it parses the List reply.
        /// </summary>
        public TemplateInfo() { }

        /// <summary>
        /// Copies all sixteen properties one by one, and string values are shared references; a
        /// null t throws NullReferenceException.
        /// </summary>
        public TemplateInfo(TemplateInfo t)
        {
            this.Id = t.Id;
            this.Certified = t.Certified;
            this.Name = t.Name;
            this.Description = t.Description;
            this.Author = t.Author;
            this.AuthorKey = t.AuthorKey;
            this.ContactInfo = t.ContactInfo;
            this.Version = t.Version;
            this.DateCreated = t.DateCreated;
            this.DateModified = t.DateModified;
            this.NumDownload = t.NumDownload;
            this.NumLike = t.NumLike;
            this.Content = t.Content;
            this.Publisher = t.Publisher;
            this.Website = t.Website;
            this.SupportedOS = t.SupportedOS;
        }

        /// <summary>
        /// Writes one CRLF-terminated line per property, with null strings printed as empty;
        /// Content is not included.
        /// </summary>
        public override string ToString()
        {
            return "Id=" + this.Id + "\r\nCertified=" + this.Certified + "\r\n" +
                "Name=" + this.Name + "\r\nDescription" + this.Description + "\r\n" +
                "Author=" + this.Author + "\r\nAuthorKey=" + this.AuthorKey + "\r\n" +
                "ContactInfo=" + this.ContactInfo + "\r\nVersion=" + this.Version + "\r\n" +
                "DateCreated=" + this.DateCreated + "\r\nDateModified=" + this.DateModified + "\r\n" +
                "NumDownload=" + this.NumDownload + "\r\nNumLike=" + this.NumLike + "\r\n"+
                "Publisher" + this.Publisher + "\r\n"+
                "Website" + this.Website + "\r\n"+
                "SupportedOS" + this.SupportedOS + "\r\n";
        }
    }

    /// <summary>
    /// Shape of the download reply; Download returns only content.
    /// </summary>
    public class TemplateData
    {
        public string id;
        public string content;
    }
}
