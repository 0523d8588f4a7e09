/*
 * Holds a key/value pair that moves through XML in two shapes. One shape is Key and Value
 * attributes, which XmlSerializer writes and DeserializeMe reads back from a navigator. The other
 * is a Row element with child elements and a signed sequence, built by ToXmlString.
 */
namespace Rentador.Types {
    using System;
    using System.Xml.XPath;
    using System.Xml.Serialization;

    [XmlRoot("ChoiceItem")]
    public class ChoiceItem : ICloneable {

        [XmlAttribute]
        public string Key;
        [XmlAttribute]
        public string Value;

        public ChoiceItem(string key, string value) {
            this.Key = key;
            this.Value = value;
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; both fields start empty rather than
        /// null, so ToString does not throw on a fresh item.
        /// </summary>
        public ChoiceItem() {
            this.Key = string.Empty;
            this.Value = string.Empty;
        }

		/// <summary>
		/// A null Value, which the two-argument constructor accepts, makes this throw.
		/// </summary>
		public override string ToString() {
			return this.Value.ToString();
		}

        /// <summary>
        /// Writes a Row element whose sequence is negated for the default item, so sequence 3
        /// becomes -3. Key and Value are HTML-encoded.
        /// </summary>
        public string ToXmlString(int sequenceNumber, bool isDefaultItem) {
			// Sequence 0 produces 0 whether or not the item is the default.
			return String.Format(
				"<{0}>" +
					"<{1}>{2}</{1}>" + 
					"<{3}>{4}</{3}>" +
					"<{5}>{6}</{5}>" +
				"</{0}>",
				nodeNameItem,
				nodeNameKey, System.Web.HttpUtility.HtmlEncode(this.Key),
				nodeNameValue, System.Web.HttpUtility.HtmlEncode(this.Value),
				nodeNameSequence, ((isDefaultItem)? -1 : 1) * sequenceNumber
			);
        }

        public static ChoiceItem DeserializeMe(XPathNavigator nav) {
            // GetAttribute returns an empty string for a missing attribute, so an absent Key or
            // Value becomes empty.
            return new ChoiceItem(nav.GetAttribute("Key", string.Empty), nav.GetAttribute("Value", string.Empty));
        }

        #region ICloneable Members

        public object Clone() {
            return new ChoiceItem(this.Key, this.Value);
        }

        #endregion

        #region Constants

        /// <summary>
        /// These element names are used only by ToXmlString; the attribute names read by
        /// DeserializeMe follow the field names instead.
        /// </summary>
        private static string nodeNameItem = "Row";
        private static string nodeNameKey = "Kod";
        private static string nodeNameValue = "Azonosito";
        private static string nodeNameSequence = "Sorrend";

        #endregion
    }
}
