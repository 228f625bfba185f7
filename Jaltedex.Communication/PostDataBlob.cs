/*
 * Upload message serialized through the shared base. The constructor starts every list empty
 * rather than null, so items can be added at once. BarCodes stays null until a BarcodesData is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jaltedex.Communication
{
    public class PostDataBlob : CommunicationModel<PostDataBlob>
    {
        public PostDataBlob()
        {
            ActionResults = new List<ActionResult>();
            PanelMember = new List<PanelMemberItem>();
            RequestedParameters = new List<Parameter>();
        }

        /// <summary>
        /// Nullable, so an upload may carry no session number, whereas the reply's SessionId is a
        /// plain int.
        /// </summary>
        public int? SessionId { get; set; }

        public string ApplicationVersion { get; set; }
        public string ConfigFileVersion { get; set; }
        public string Version { get; set; }

        public List<PanelMemberItem> PanelMember { get; set; }
        public BarcodesData BarCodes { get; set; }
        public List<ActionResult> ActionResults { get; set; }
        public List<Parameter> RequestedParameters { get; set; }
    }

    public class BarcodesData
    {
        public BarcodesData()
        {
        }

        /// <summary>
        /// Length is set here from the blob's character count, so "ABCDEF" gives 6. It does not
        /// follow later changes to Blob, and a null blob throws.
        /// </summary>
        public BarcodesData(string blob, int count)
        {
            Blob = blob;
            Length = blob.Length;
            Count = count;
        }

        public int Length { get; set; }
        public string Blob { get; set; }
        public int Count { get; set; }
    }

    public class ActionResult
    {
        public ClientActionType Action { get; set; }
        public ActionStatus Status { get; set; }
    }

    public class PanelMemberItem
    {
        public string Id { get; set; }
        public object Value { get; set; }
    }

    public class Parameter
    {
        public int Number { get; set; }
        /// <summary>
        /// A byte, so each value lies in the range 0–255.
        /// </summary>
        public byte Value { get; set; }
    }
}
