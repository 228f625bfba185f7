/*
 * Reply message and its field-type enum, read and written through the same base as the upload. The
 * constructor starts every list empty and leaves WebUrl and Config null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jaltedex.Communication
{
    public enum FieldType
    {
        /// <summary>
        /// XML carries these uppercase names, not the numbers. Renaming a member keeps the wire
        /// format, but changing a name string changes it.
        /// </summary>
        [XmlEnum(Name = "PASSWORD")]
        Password = 0,
        [XmlEnum(Name = "ALPHANUMERIC")]
        Alphanumeric = 1,
        [XmlEnum(Name = "DATE")]
        Date = 2,
    }

    public static class FieldTypeExtension
    {
        /// <summary>
        /// True for Alphanumeric and Password, false for Date.
        /// </summary>
        public static bool IsText(this FieldType self)
        {
            return self == FieldType.Alphanumeric || self == FieldType.Password;
        }
    }

    public class ResponseDataBlob : CommunicationModel<ResponseDataBlob>
    {
        public ResponseDataBlob()
        {
            RequiredActions = new List<RequiredAction>();
            SetParameters = new List<Parameter>();
            GetParameters = new List<int>();
            Errors = new List<Error>();
            Messages = new List<string>();
        }

        public int SessionId { get; set; }
        public int ProgressBarValue { get; set; }
        public List<Error> Errors { get; set; }
        public List<RequiredAction> RequiredActions { get; set; }
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Holds only parameter numbers, whereas SetParameters pairs each number with a byte value.
        /// </summary>
        public List<int> GetParameters { get; set; }
        public List<Parameter> SetParameters { get; set; }
        public List<string /* message */> Messages { get; set; }
        public string WebUrl { get; set; }
        public string Config { get; set; }
    }

    public class Error
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }
}
