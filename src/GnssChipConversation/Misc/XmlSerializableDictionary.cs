/*
 * Dictionary that XmlSerializer can read and write as a sequence of item elements, each holding a
 * key element and a value element serialized with the serializers for TKey and TValue. WriteXml
 * emits only the items, because the serializer writes the enclosing element itself. ReadXml
 * consumes that enclosing element too, including its end tag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GnssChipConversation.Misc;

[XmlSerializerAssembly("ControllerConfig.XmlSerializers")]
[XmlRoot("Dictionary")]
[Serializable]
public class XmlSerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>
        , IXmlSerializable
{
    #region IXmlSerializable Members
    public XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        // An empty element such as <Dictionary /> has no end tag, so once the reader has moved
        // past it nothing more may be consumed.
        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty)
            return;

        while (reader.NodeType != XmlNodeType.EndElement)
        {
            reader.ReadStartElement("item");

            reader.ReadStartElement("key");
            TKey key = (TKey)keySerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("value");
            TValue value = (TValue)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();

            // Add throws on a repeated key, so a document with duplicate keys fails rather than
            // keeping one of the values.
            Add(key, value);

            reader.ReadEndElement();
            reader.MoveToContent();
        }
        reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        foreach (TKey key in this.Keys)
        {
            writer.WriteStartElement("item");

            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, key);
            writer.WriteEndElement();

            writer.WriteStartElement("value");
            TValue value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
    #endregion
}
