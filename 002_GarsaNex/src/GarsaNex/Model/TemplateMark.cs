/*
 * Identifies a template by Id and Version and compares two marks either by Id alone or by both.
 */
using System;

namespace GarsaNex.Model
{
    public class TemplateMark
    {
        public string Id { get; set; }
        public string Version { get; set; }

        public TemplateMark()
        {
        }

        public TemplateMark(string id, string version)
        {
            Id = id;
            Version = version;
        }

        /// <summary>
        /// Returns false for null; otherwise compares Id exactly and case-sensitively, and this
        /// mark's Id must be non-null.
        /// </summary>
        public bool IdEquals(TemplateMark templateMark)
        {
            if (templateMark == null)
            {
                return false;
            }

            return Id.Equals(templateMark.Id);
        }

        /// <summary>
        /// An overload, not an override of object.Equals, so == and hash-based collections keep
        /// reference comparison. This mark's Id and Version must both be non-null.
        /// </summary>
        public bool Equals(TemplateMark templateMark)
        {
            if (templateMark == null)
            {
                return false;
            }
            return this.Id.Equals(templateMark.Id) && this.Version.Equals(templateMark.Version);
        }
    }
}
