/*
 * Holds an ordered list of ChoiceItem values and moves it to and from XML. ToXmlString joins each
 * item's own XML, numbering items from 1 and flagging those whose key equals DefaultKey.
 * DeserializeMe builds a list from the nodes an XPath iterator yields, and Clone deep-copies the
 * items one by one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Rentador.Types
{
    [XmlRootAttribute("ChoiceItemList")]
    public class ChoiceItemList : List<ChoiceItem>, ICloneable
    {
        #region Constructors
        public ChoiceItemList() : base()
        {
        }

        public ChoiceItemList(IEnumerable<ChoiceItem> collection)
            : base(collection)
        {
        }

        public ChoiceItemList(int capacity)
            : base(capacity)
        {
        }
        #endregion

        #region Properties
        public static ChoiceItemList Empty
        {
            // Each read builds a new list, so filling one result never changes another.
            get { return new ChoiceItemList(); }
        }

        string defaultKey;
        public string DefaultKey
        {
            get { return defaultKey; }
            set { defaultKey = value; }
        }
        #endregion

        #region Methods
        public string ToXmlString()
        {
            StringBuilder result = new StringBuilder();
            int sequenceNumber = 1;
            foreach (ChoiceItem item in this)
            {
                // Keys compare with string Equals, so case matters; with items A, B, C and
                // DefaultKey B, the calls get (1,false), (2,true), (3,false).
                result.Append(item.ToXmlString(sequenceNumber, item.Key.Equals(defaultKey)));
                sequenceNumber++;
            }
            return result.ToString();
        }

        public static ChoiceItemList DeserializeMe(XPathNodeIterator iter)
        {
            ChoiceItemList list = new ChoiceItemList();
            while (iter.MoveNext())
            {
                list.Add(ChoiceItem.DeserializeMe(iter.Current));
            }
            return list;
        }
        #endregion

        #region ICloneable

        public object Clone()
        {
            // Creating the runtime type lets a subclass clone into its own type; DefaultKey is not
            // copied.
            ChoiceItemList clone = (ChoiceItemList) Activator.CreateInstance(this.GetType());
            foreach (ChoiceItem item in this)
            {
                clone.Add((ChoiceItem) item.Clone());
            }

            return clone;
        }
        #endregion

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.AppendLine("ChoiceItemList: ");
            foreach (ChoiceItem item in this)
            {
                // Every item, the last one included, ends with a comma and a line break.
                result.AppendLine(String.Format("{0},",item.ToString()));
            }
            return result.ToString();

        }
    }
}
