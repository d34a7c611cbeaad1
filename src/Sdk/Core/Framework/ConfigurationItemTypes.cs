/*
 * Defines the configuration items that ConfigurationHelper stores: a base class holding a name and
 * an optional user id, from which the table key is built, and two concrete kinds holding a string
 * or an XML element. The base class writes and reads the shared envelope, a property element with
 * a name attribute, a type element carrying the runtime type name, and a value element; subclasses
 * only convert that value element's content.
 */
using System;
using System.Xml;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
        [System.SerializableAttribute()]
        public abstract class ConfigurationItem
        {
                protected string nameProperty;
                protected string userIDProperty;

                public abstract XmlElement ToXmlElement(XmlDocument doc);
                public abstract void FromXmlElement(XmlElement el);

                protected ConfigurationItem()
                {}

                protected ConfigurationItem(string name, string userId)
                {
                        this.nameProperty = name;
                        this.userIDProperty = userId;
                }

                /// <summary>
                /// Full runtime type name of the concrete class, written into the type element and
                /// resolved again by ConfigurationHelper to recreate the item.
                /// </summary>
                public string TypeName
                {
                        get
                        {return this.GetType().ToString();}
                }

                public string Name
                {
                        get
                        { return this.nameProperty;}
                        set
                        { this.nameProperty = value;}
                }

                public string Key
                {
                        get
                        { return ConfigurationItem.CreateKey(this.Name,this.UserID);}
                }

    /// <summary>
    /// Example: name Timeout with a null user gives Timeout, with user u1 gives Timeout::u1, so one
    /// name can be stored once per user plus once without a user.
    /// </summary>
    public static string CreateKey(string itemName, string itemUserId)
    {
      if(itemUserId==null) return itemName;
      return itemName + "::" + itemUserId;
    }

                public string UserID
                {
                        get
                        { return this.userIDProperty;}
                        set
                        { this.userIDProperty = value;}
                }

                public XmlElement ToPropertyXmlElement(XmlDocument doc)
                {
                        XmlElement property = doc.CreateElement("property");
                        property.SetAttribute("name", Name);

                        XmlElement type = doc.CreateElement("type");
                        type.InnerText = TypeName;

                        XmlElement value = ToXmlElement(doc);
                        // The user attribute goes on the value element, not on property, which is
                        // where FromPropertyXmlElement reads it back.
                        if(UserID!=null) value.SetAttribute("user", UserID);

                        property.AppendChild(type);
                        property.AppendChild(value);
                        return property;
                }

                public void FromPropertyXmlElement(XmlElement el)
                {
                        // Platform is instantiating based on Type, so I don't think we have to worry about 
                        // matching the Name attribute in the <type> with the <property> name here...

                        // The XML can contain multiple value elements, so we loop over them, and the last one
                        // wins...  Do we need to care about the "user" attribute?  Probably not, but the code
                        // is there to maintain it...
                        this.Name = el.GetAttribute("name");
                        // A property without a name attribute gets an empty Name from GetAttribute
                        // above. The lookup also returns value elements at any depth, hence the
                        // parent check; if none is a direct child, the item keeps its prior value
                        // and UserID.
                        XmlNodeList valueNodes = el.GetElementsByTagName("value");
                        foreach (XmlElement valueElement in valueNodes)
                        {
                                // Only the property's own value elements count, not those inside a value.
                                if (valueElement.ParentNode != el) continue;
                                this.FromXmlElement(valueElement);
                                if (valueElement.HasAttribute("user"))
                                {
                                        this.UserID = valueElement.GetAttribute("user");
                                } 
                                else 
                                {
                                        // Clearing UserID when the attribute is absent keeps the
                                        // key in step with the last value element read.
                                        this.UserID = null;
                                }
                        }
                }
        }

        [System.SerializableAttribute()]
        public class ConfigurationItemElement : ConfigurationItem
        {
                /// <summary>
                /// Excluded from binary serialization, so a deserialized copy has a null Element.
                /// </summary>
                [System.NonSerialized]
                protected XmlElement theElement;

                public ConfigurationItemElement()
                {
                }

                public XmlElement Element
                {
                        get
                        {return this.theElement;}
                        set
                        {this.theElement = value;}
                }

                public override void FromXmlElement(XmlElement el)
                {
                        // Keeps the value element's first child node, which must be an element or
                        // the cast throws and ConfigurationHelper counts the property as
                        // unreadable; whitespace between tags is normally not kept by XmlDocument,
                        // so indented files still work.
                        this.theElement = (XmlElement)el.FirstChild;
                }

                public override XmlElement ToXmlElement(XmlDocument doc)
                {
                        XmlElement ret = doc.CreateElement("value");
                        // ImportNode makes a deep copy owned by the target document, so the stored
                        // element stays in its own document; Element must be set before the item
                        // is written.
                        ret.AppendChild(doc.ImportNode(this.theElement, true));
                        return ret;
                }
        }

        [System.SerializableAttribute()]
        public class ConfigurationItemString : ConfigurationItem
        {
                protected string stringContent;

                public ConfigurationItemString()
                {}

                public ConfigurationItemString(string name, string userId) : base(name, userId)
                {}

                public string StringValue
                {
                        get
                        {
                                return this.stringContent;
                        }
                        set
                        {
                                this.stringContent = value;
                        }
                }

                public override void FromXmlElement(System.Xml.XmlElement el)
                {
                        // InnerText joins all text below the value element, so any nested markup
                        // is flattened to its text.
                        this.stringContent = el.InnerText;
                }

                public override XmlElement ToXmlElement(XmlDocument doc)
                {
            XmlElement ret = doc.CreateElement("value");
            ret.InnerText = this.stringContent;
            return ret;
                }
        }
}
