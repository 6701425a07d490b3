/*
 * Declares the data types that the message contracts carry, each mapped by XmlSerializer to a type
 * in the card-library service namespace, so element types in requests and replies line up with the
 * service's schema. Every class is partial, and CardInfo is the one class here that declares a
 * field. CardInfo serves both directions: cards sent in createCardsRequest and cards read back
 * through getCardsResponse. IncorrectLogonException, LicenseException, ObjectNotExistException and
 * ProcessingError all derive from IntegrationException, so a reference typed as
 * IntegrationException can hold any of the four.
 */
namespace LyrixApiReference
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class CardInfo
    {
        /// <summary>
        /// The card number is a 64-bit integer, the same type the requests use for aCardNumber, so
        /// a number read from getCardsReturn can go straight into returnCardRequest or
        /// getUserCardDataByCardIssueRequest. With no XmlElementAttribute, it is written as an
        /// element named cardNumber. Being a value type, it is always present, and a CardInfo whose
        /// number was never set sends 0. No range check is applied, so negative values are sent as
        /// given.
        /// </summary>
        public long cardNumber;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class BooleanObject
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class CardData
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ChangeCardDataInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ChangeIssueInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class CreateIssueInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class Field
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class IntegrationTimeInterval
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class IssueCardInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class IssueInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class MessData
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ObjectID
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ObjectInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ReferenceObject
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ReferenceObjectInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ReferenceObjectRegistry
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class UpdateResult
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class UpdateResultInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class UpdateResultInfoEx
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class UserData
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class UserInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class UsersCardDataPack
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class IntegrationException
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class IncorrectLogonException : IntegrationException
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class LicenseException : IntegrationException
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ObjectNotExistException : IntegrationException
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com")]
    public partial class ProcessingError : IntegrationException
    {
    }
}
