/*
 * Defines the wrapped SOAP message contracts for a card-library service, one request class and one
 * response class per operation. In each class, WrapperName sets the outer element, and the fields
 * become child elements in the service namespace, written in ascending Order with aSession always
 * first in a request. Array fields carry XmlElementAttribute, so their items are flattened into
 * repeated sibling elements whose types come from the types file in this document.
 * getCardsResponse is the only response contract that carries data back; every other response
 * class declares no body members. Nullable annotations are disabled, so any reference field here
 * may be left null without compiler warnings.
 */
#nullable disable
namespace LyrixApiReference
{
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCards", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getCardsRequest
    {
        /// <summary>
        /// Order 0 puts the session string first inside the getCards wrapper, ahead of aSystemID,
        /// the same position it takes in every request contract in this file.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Order 1 writes this after aSession; swapping the two Order values would swap the element
        /// sequence the service receives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public string aSystemID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getCardsResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getCardsResponse
    {
        /// <summary>
        /// XmlElementAttribute flattens the array: a reply listing three cards arrives as three
        /// sibling getCardsReturn elements directly inside getCardsResponse, each read into one
        /// CardInfo. The element name must match the reply exactly, since XmlSerializer skips
        /// elements it cannot bind and the array would then stay empty.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("getCardsReturn")]
        public CardInfo[] getCardsReturn;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="updateDatas", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class updateDatasRequest
    {
        /// <summary>
        /// The session comes first, followed by the batch of update items.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Two items serialize as
        /// &lt;aSession/&gt;&lt;aUpdateResultInfos/&gt;&lt;aUpdateResultInfos/&gt; with no
        /// enclosing list element. A null array and an empty array both write zero items, so the
        /// service receives the same body for either.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aUpdateResultInfos")]
        public UpdateResultInfo[] aUpdateResultInfos;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="updateDatasResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class updateDatasResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getObjects", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getObjectsRequest
    {
        /// <summary>
        /// Session first, ahead of the query ID and the count.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Sent as plain text at Order 1; nothing in this contract checks its format or whether it
        /// is null.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public string aQueryId;

        /// <summary>
        /// An int is a value type, so it is always written; a request whose count is never set
        /// sends 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public int aCount;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getObjectsResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getObjectsResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="sendMessages", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class sendMessagesRequest
    {
        /// <summary>
        /// Session first, then the flattened message list.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Each MessData becomes its own aMessages element, so a batch of five messages is five
        /// sibling elements after aSession. An empty array sends only the session.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aMessages")]
        public MessData[] aMessages;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="sendMessagesResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class sendMessagesResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createIssues", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class createIssuesRequest
    {
        /// <summary>
        /// Session at Order 0, as in every request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The element name is singular, but the field is an array: each CreateIssueInfo is written
        /// as a separate aCreateIssueInfo sibling.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aCreateIssueInfo")]
        public CreateIssueInfo[] aCreateIssueInfo;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createIssuesResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class createIssuesResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeIssues", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeIssuesRequest
    {
        /// <summary>
        /// Session first, before the issue changes.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Each ChangeIssueInfo produces one aChangeIssuesInfo element. The count of elements sent
        /// equals the array length.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aChangeIssuesInfo")]
        public ChangeIssueInfo[] aChangeIssuesInfo;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeIssuesResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeIssuesResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeUsers", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeUsersRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// This is the batch form of changeUserRequest. UserInfo also travels in
        /// createUsersRequest, but under the element name aCreateUserInfo, so the same item type is
        /// written with a different tag depending on the operation.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aUsersInfo")]
        public UserInfo[] aUsersInfo;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeUsersResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeUsersResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createCards", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class createCardsRequest
    {
        /// <summary>
        /// Session first, then the cards.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// CardInfo is the same type that getCardsResponse returns, here written as repeated
        /// aCardInfo elements. Each item's cardNumber is always present, even when it is 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aCardInfo")]
        public CardInfo[] aCardInfo;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createCardsResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class createCardsResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeUser", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeUserRequest
    {
        /// <summary>
        /// Session first; unlike changeUsersRequest, this contract targets a single user through
        /// separate ObjectID and UserData elements.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The ObjectID identifies the user to change. It goes at Order 1, between the session and
        /// the data.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public ObjectID aUserId;

        /// <summary>
        /// The UserData payload goes at Order 2. returnCardRequest and changeCardDataRequest repeat
        /// this same id-then-data pair at the same positions.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public UserData aUserData;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeUserResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeUserResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="issueCards", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class issueCardsRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Each IssueCardInfo becomes one aIssueCardsInfo sibling inside the issueCards wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aIssueCardsInfo")]
        public IssueCardInfo[] aIssueCardsInfo;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="issueCardsResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class issueCardsResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="returnCard", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class returnCardRequest
    {
        /// <summary>
        /// The first of five ordered elements: session, user id, user data, issue id, card number.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Identifies the user, as in changeUserRequest.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public ObjectID aUserId;

        /// <summary>
        /// The user data for that user, sent at Order 2 as in changeUserRequest.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public UserData aUserData;

        /// <summary>
        /// The issue's ObjectID at Order 3, ahead of the card number.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=3)]
        public ObjectID aIssueId;

        /// <summary>
        /// Last element. As a long it is always written, so an unset number reaches the service as
        /// 0 rather than being omitted.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=4)]
        public long aCardNumber;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="returnCardResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class returnCardResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createUsers", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class createUsersRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Carries UserInfo items, the same type changeUsersRequest sends as aUsersInfo, here under
        /// the element name aCreateUserInfo.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aCreateUserInfo")]
        public UserInfo[] aCreateUserInfo;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createUsersResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class createUsersResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserCardDataByCardIssue", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUserCardDataByCardIssueRequest
    {
        /// <summary>
        /// Session first, then the lookup card number and the active flag.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// A 64-bit card number, the same type as CardInfo.cardNumber, so a value taken from
        /// getCardsReturn can be passed without conversion.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public long aCardNumber;

        /// <summary>
        /// A plain bool is always written, so a caller that never sets it sends false.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public bool aActive;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserCardDataByCardIssueResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUserCardDataByCardIssueResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUsersByGal", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUsersByGalRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// An array of ObjectID, flattened into one aGalID element per ID.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aGalID")]
        public ObjectID[] aGalID;

        /// <summary>
        /// Unlike the plain bool aActive in getUserCardDataByCardIssueRequest, this is a class
        /// reference (BooleanObject), so it can be left null instead of carrying false.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public BooleanObject isActive;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUsersByGalResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUsersByGalResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getMessageData", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getMessageDataRequest
    {
        /// <summary>
        /// Session first, then the count.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The body shape is identical to fetchMessagesRequest; only the getMessageData wrapper
        /// name tells the service which operation is meant. Sends 0 if never set.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public int aCount;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getMessageDataResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getMessageDataResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="fetchMessages", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class fetchMessagesRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// An int that is always written. This request differs from getMessageDataRequest only by
        /// its fetchMessages wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public int aCount;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="fetchMessagesResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class fetchMessagesResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getObjectByType", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getObjectByTypeRequest
    {
        /// <summary>
        /// Session first, then the type and system strings.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The type string at Order 1, sent as text with no check in this contract.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public string aType;

        /// <summary>
        /// The system ID goes last here, after aType, while in getCardsRequest it directly follows
        /// the session.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public string aSystemID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getObjectByTypeResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getObjectByTypeResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="updateDatasEx", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class updateDatasExRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Uses the same element name as updateDatasRequest but holds UpdateResultInfoEx items. The
        /// updateDatasEx wrapper is what separates the two operations on the wire.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aUpdateResultInfos")]
        public UpdateResultInfoEx[] aUpdateResultInfos;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="updateDatasExResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class updateDatasExResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="addReferenceObjects", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class addReferenceObjectsRequest
    {
        /// <summary>
        /// Session first, then the reference objects.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Each ReferenceObjectInfo becomes one aReferenceObjectsInfo element after aSession.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aReferenceObjectsInfo")]
        public ReferenceObjectInfo[] aReferenceObjectsInfo;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="addReferenceObjectsResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class addReferenceObjectsResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserCardData", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUserCardDataRequest
    {
        /// <summary>
        /// Session at Order 0; getUserDataRequest has the same three-element shape and differs only
        /// in its wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The user's ObjectID at Order 1.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public ObjectID aUserId;

        /// <summary>
        /// Named aFilter, but typed as the same UserData class that changeUserRequest sends as a
        /// payload.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public UserData aFilter;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserCardDataResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUserCardDataResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getAccessLevels", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getAccessLevelsRequest
    {
        /// <summary>
        /// Session first; getCardsRequest and getActiveCardsRequest take the same
        /// session-plus-system pair.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The system ID string at Order 1, the only argument besides the session.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public string aSystemID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getAccessLevelsResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getAccessLevelsResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeCardData", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeCardDataRequest
    {
        /// <summary>
        /// The first of six elements, ending with a bool.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The target user's ObjectID at Order 1.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public ObjectID aUserId;

        /// <summary>
        /// UserData at Order 2, the same position it has in changeUserRequest and
        /// returnCardRequest.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public UserData aUserData;

        /// <summary>
        /// The issue's ObjectID at Order 3, ahead of the card data.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=3)]
        public ObjectID aIssueId;

        /// <summary>
        /// The CardData payload at Order 4.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=4)]
        public CardData aCardData;

        /// <summary>
        /// Always written because it is a bool; false goes out if it is never assigned.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=5)]
        public bool aActiveFilter;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeCardDataResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeCardDataResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getActiveCards", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getActiveCardsRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The same session-plus-system shape as getCardsRequest; only the wrapper name differs.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public string aSystemID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getActiveCardsResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getActiveCardsResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createAccessLevels", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class createAccessLevelsRequest
    {
        /// <summary>
        /// Session first, then the access-level objects.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// Items are generic ObjectInfo values, each flattened into one aAccessLevels element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aAccessLevels")]
        public ObjectInfo[] aAccessLevels;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="createAccessLevelsResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class createAccessLevelsResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserFieldInfo", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUserFieldInfoRequest
    {
        /// <summary>
        /// The session is the only body element, so the request is just the getUserFieldInfo
        /// wrapper holding it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserFieldInfoResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUserFieldInfoResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getCardFieldInfo", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getCardFieldInfoRequest
    {
        /// <summary>
        /// Same single-element shape as getUserFieldInfoRequest, under the getCardFieldInfo
        /// wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getCardFieldInfoResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getCardFieldInfoResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getObjectAddFieldsValue", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getObjectAddFieldsValueRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The object whose fields are requested, at Order 1.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public ObjectID aObjectID;

        /// <summary>
        /// Each Field is written as its own aFields element after the object ID; an empty array
        /// sends no field elements.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("aFields")]
        public Field[] aFields;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getObjectAddFieldsValueResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getObjectAddFieldsValueResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getObjectAddFieldsInfo", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getObjectAddFieldsInfoRequest
    {
        /// <summary>
        /// Session first, then the object type.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The object type is passed as a string rather than an ObjectID, sent as text at Order 1.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public string aObjectType;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getObjectAddFieldsInfoResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getObjectAddFieldsInfoResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeCardsData", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeCardsDataRequest
    {
        /// <summary>
        /// Session at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The batch counterpart of changeCardDataRequest: each ChangeCardDataInfo becomes one
        /// aChangeCardsDataInfo sibling.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("aChangeCardsDataInfo")]
        public ChangeCardDataInfo[] aChangeCardsDataInfo;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="changeCardsDataResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class changeCardsDataResponse
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserData", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUserDataRequest
    {
        /// <summary>
        /// Session first; the body matches getUserCardDataRequest element for element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=0)]
        public string aSession;

        /// <summary>
        /// The ObjectID of the user to read, at Order 1.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=1)]
        public ObjectID aUserId;

        /// <summary>
        /// The UserData filter at Order 2, the last element in this file's final request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", Order=2)]
        public UserData aFilter;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserDataResponse", WrapperNamespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", IsWrapped=true)]
    public partial class getUserDataResponse
    {
    }
}
