/*
 * Each closed type T gets one static serializer, which ReadFrom and WriteTo share. ReadFrom
 * rejects any DTD, resolves nothing external and leaves the input stream open.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Jaltedex.Communication
{
    public abstract class CommunicationModel<T> where T : CommunicationModel<T>
    {
        protected static XmlSerializer Serializer = new XmlSerializer(typeof(T));

        public static T ReadFrom(Stream input)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(input, settings))
            {
                return (T)Serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Serializes this instance with T's serializer.
        /// </summary>
        public void WriteTo(Stream output)
            => Serializer.Serialize(output, this);
    }
}
