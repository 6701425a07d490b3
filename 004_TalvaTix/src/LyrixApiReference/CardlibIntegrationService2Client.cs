namespace LyrixApiReference
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    public class CardlibIntegrationService2Client : System.ServiceModel.ClientBase<LyrixApiReference.CardlibIntegrationService2>, LyrixApiReference.CardlibIntegrationService2
    {
        public CardlibIntegrationService2Client() : 
                base(CardlibIntegrationService2Client.GetDefaultBinding(), CardlibIntegrationService2Client.GetDefaultEndpointAddress())
        {
            this.Endpoint.Name = EndpointConfiguration.CardlibIntegrationService2Port.ToString();
        }

        public CardlibIntegrationService2Client(EndpointConfiguration endpointConfiguration) : 
                base(CardlibIntegrationService2Client.GetBindingForEndpoint(endpointConfiguration), CardlibIntegrationService2Client.GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public CardlibIntegrationService2Client(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(CardlibIntegrationService2Client.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public CardlibIntegrationService2Client(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(CardlibIntegrationService2Client.GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public CardlibIntegrationService2Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getCardsResponse> LyrixApiReference.CardlibIntegrationService2.getCardsAsync(LyrixApiReference.getCardsRequest request)
        {
            return base.Channel.getCardsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getCardsResponse> getCardsAsync(string aSession, string aSystemID)
        {
            LyrixApiReference.getCardsRequest inValue = new LyrixApiReference.getCardsRequest();
            inValue.aSession = aSession;
            inValue.aSystemID = aSystemID;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getCardsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.updateDatasResponse> LyrixApiReference.CardlibIntegrationService2.updateDatasAsync(LyrixApiReference.updateDatasRequest request)
        {
            return base.Channel.updateDatasAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.updateDatasResponse> updateDatasAsync(string aSession, LyrixApiReference.UpdateResultInfo[] aUpdateResultInfos)
        {
            LyrixApiReference.updateDatasRequest inValue = new LyrixApiReference.updateDatasRequest();
            inValue.aSession = aSession;
            inValue.aUpdateResultInfos = aUpdateResultInfos;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).updateDatasAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getObjectsResponse> LyrixApiReference.CardlibIntegrationService2.getObjectsAsync(LyrixApiReference.getObjectsRequest request)
        {
            return base.Channel.getObjectsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getObjectsResponse> getObjectsAsync(string aSession, string aQueryId, int aCount)
        {
            LyrixApiReference.getObjectsRequest inValue = new LyrixApiReference.getObjectsRequest();
            inValue.aSession = aSession;
            inValue.aQueryId = aQueryId;
            inValue.aCount = aCount;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getObjectsAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<string> logonAsync(string aUserName, string aPassword)
        {
            return base.Channel.logonAsync(aUserName, aPassword);
        }
        
        public System.Threading.Tasks.Task<string> logonDeviceAsync(string aUserName, string aPassword, string aDeviceID)
        {
            return base.Channel.logonDeviceAsync(aUserName, aPassword, aDeviceID);
        }
        
        public System.Threading.Tasks.Task<int> getUserCountAsync(string aSession, string aName)
        {
            return base.Channel.getUserCountAsync(aSession, aName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.sendMessagesResponse> LyrixApiReference.CardlibIntegrationService2.sendMessagesAsync(LyrixApiReference.sendMessagesRequest request)
        {
            return base.Channel.sendMessagesAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.sendMessagesResponse> sendMessagesAsync(string aSession, LyrixApiReference.MessData[] aMessages)
        {
            LyrixApiReference.sendMessagesRequest inValue = new LyrixApiReference.sendMessagesRequest();
            inValue.aSession = aSession;
            inValue.aMessages = aMessages;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).sendMessagesAsync(inValue);
        }
        
        public System.Threading.Tasks.Task logoffAsync(string aSession)
        {
            return base.Channel.logoffAsync(aSession);
        }
        
        public System.Threading.Tasks.Task<string> getLyrixVersionAsync()
        {
            return base.Channel.getLyrixVersionAsync();
        }
        
        public System.Threading.Tasks.Task<string> getUsersAsync(string aSession, string aSystemID)
        {
            return base.Channel.getUsersAsync(aSession, aSystemID);
        }
        
        public System.Threading.Tasks.Task<string> getCardCurrentIssueAsync(string aSession, long aCardNumber)
        {
            return base.Channel.getCardCurrentIssueAsync(aSession, aCardNumber);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.UpdateResult> updateDataAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData, LyrixApiReference.ObjectID aIssueId, bool aActive, LyrixApiReference.ObjectID aCardId, LyrixApiReference.CardData aCardData)
        {
            return base.Channel.updateDataAsync(aSession, aUserId, aUserData, aIssueId, aActive, aCardId, aCardData);
        }
        
        public System.Threading.Tasks.Task deleteObjectAsync(string aSession, LyrixApiReference.ObjectID aID)
        {
            return base.Channel.deleteObjectAsync(aSession, aID);
        }
        
        public System.Threading.Tasks.Task changePassStateAsync(string aSession, LyrixApiReference.ObjectID aIssueID, string aState)
        {
            return base.Channel.changePassStateAsync(aSession, aIssueID, aState);
        }
        
        public System.Threading.Tasks.Task getMessagesAsync(string aSession, LyrixApiReference.IntegrationTimeInterval aIntegrationTimeInterval)
        {
            return base.Channel.getMessagesAsync(aSession, aIntegrationTimeInterval);
        }
        
        public System.Threading.Tasks.Task registerForMessagesAsync(string aSession, LyrixApiReference.IntegrationTimeInterval aIntegrationTimeInterval)
        {
            return base.Channel.registerForMessagesAsync(aSession, aIntegrationTimeInterval);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.createIssuesResponse> LyrixApiReference.CardlibIntegrationService2.createIssuesAsync(LyrixApiReference.createIssuesRequest request)
        {
            return base.Channel.createIssuesAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.createIssuesResponse> createIssuesAsync(string aSession, LyrixApiReference.CreateIssueInfo[] aCreateIssueInfo)
        {
            LyrixApiReference.createIssuesRequest inValue = new LyrixApiReference.createIssuesRequest();
            inValue.aSession = aSession;
            inValue.aCreateIssueInfo = aCreateIssueInfo;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).createIssuesAsync(inValue);
        }
        
        public System.Threading.Tasks.Task changeIssueAsync(string aSession, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.CardData aCardData, bool aActiveFilter)
        {
            return base.Channel.changeIssueAsync(aSession, aIssueId, aCardData, aActiveFilter);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.changeIssuesResponse> LyrixApiReference.CardlibIntegrationService2.changeIssuesAsync(LyrixApiReference.changeIssuesRequest request)
        {
            return base.Channel.changeIssuesAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.changeIssuesResponse> changeIssuesAsync(string aSession, LyrixApiReference.ChangeIssueInfo[] aChangeIssuesInfo)
        {
            LyrixApiReference.changeIssuesRequest inValue = new LyrixApiReference.changeIssuesRequest();
            inValue.aSession = aSession;
            inValue.aChangeIssuesInfo = aChangeIssuesInfo;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).changeIssuesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.changeUsersResponse> LyrixApiReference.CardlibIntegrationService2.changeUsersAsync(LyrixApiReference.changeUsersRequest request)
        {
            return base.Channel.changeUsersAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.changeUsersResponse> changeUsersAsync(string aSession, LyrixApiReference.UserInfo[] aUsersInfo)
        {
            LyrixApiReference.changeUsersRequest inValue = new LyrixApiReference.changeUsersRequest();
            inValue.aSession = aSession;
            inValue.aUsersInfo = aUsersInfo;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).changeUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.createCardsResponse> LyrixApiReference.CardlibIntegrationService2.createCardsAsync(LyrixApiReference.createCardsRequest request)
        {
            return base.Channel.createCardsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.createCardsResponse> createCardsAsync(string aSession, LyrixApiReference.CardInfo[] aCardInfo)
        {
            LyrixApiReference.createCardsRequest inValue = new LyrixApiReference.createCardsRequest();
            inValue.aSession = aSession;
            inValue.aCardInfo = aCardInfo;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).createCardsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.changeUserResponse> LyrixApiReference.CardlibIntegrationService2.changeUserAsync(LyrixApiReference.changeUserRequest request)
        {
            return base.Channel.changeUserAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.changeUserResponse> changeUserAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData)
        {
            LyrixApiReference.changeUserRequest inValue = new LyrixApiReference.changeUserRequest();
            inValue.aSession = aSession;
            inValue.aUserId = aUserId;
            inValue.aUserData = aUserData;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).changeUserAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.issueCardsResponse> LyrixApiReference.CardlibIntegrationService2.issueCardsAsync(LyrixApiReference.issueCardsRequest request)
        {
            return base.Channel.issueCardsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.issueCardsResponse> issueCardsAsync(string aSession, LyrixApiReference.IssueCardInfo[] aIssueCardsInfo)
        {
            LyrixApiReference.issueCardsRequest inValue = new LyrixApiReference.issueCardsRequest();
            inValue.aSession = aSession;
            inValue.aIssueCardsInfo = aIssueCardsInfo;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).issueCardsAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<string> createUserAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData)
        {
            return base.Channel.createUserAsync(aSession, aUserId, aUserData);
        }
        
        public System.Threading.Tasks.Task<string> createUserWithContainerAsync(string aSession, string aContainerId, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData)
        {
            return base.Channel.createUserWithContainerAsync(aSession, aContainerId, aUserId, aUserData);
        }
        
        public System.Threading.Tasks.Task<string> createIssueAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.ObjectID aCardId, LyrixApiReference.CardData aCardData)
        {
            return base.Channel.createIssueAsync(aSession, aUserId, aIssueId, aCardId, aCardData);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.UpdateResult> updateDataExAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.BooleanObject aActive, LyrixApiReference.ObjectID aCardId, LyrixApiReference.CardData aCardData)
        {
            return base.Channel.updateDataExAsync(aSession, aUserId, aUserData, aIssueId, aActive, aCardId, aCardData);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.IssueInfo> issueCardAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.ObjectID aCardId, LyrixApiReference.UserData aUserData, LyrixApiReference.CardData aCardData)
        {
            return base.Channel.issueCardAsync(aSession, aUserId, aIssueId, aCardId, aUserData, aCardData);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.returnCardResponse> LyrixApiReference.CardlibIntegrationService2.returnCardAsync(LyrixApiReference.returnCardRequest request)
        {
            return base.Channel.returnCardAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.returnCardResponse> returnCardAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData, LyrixApiReference.ObjectID aIssueId, long aCardNumber)
        {
            LyrixApiReference.returnCardRequest inValue = new LyrixApiReference.returnCardRequest();
            inValue.aSession = aSession;
            inValue.aUserId = aUserId;
            inValue.aUserData = aUserData;
            inValue.aIssueId = aIssueId;
            inValue.aCardNumber = aCardNumber;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).returnCardAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.createUsersResponse> LyrixApiReference.CardlibIntegrationService2.createUsersAsync(LyrixApiReference.createUsersRequest request)
        {
            return base.Channel.createUsersAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.createUsersResponse> createUsersAsync(string aSession, LyrixApiReference.UserInfo[] aCreateUserInfo)
        {
            LyrixApiReference.createUsersRequest inValue = new LyrixApiReference.createUsersRequest();
            inValue.aSession = aSession;
            inValue.aCreateUserInfo = aCreateUserInfo;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).createUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getUserCardDataByCardIssueResponse> LyrixApiReference.CardlibIntegrationService2.getUserCardDataByCardIssueAsync(LyrixApiReference.getUserCardDataByCardIssueRequest request)
        {
            return base.Channel.getUserCardDataByCardIssueAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getUserCardDataByCardIssueResponse> getUserCardDataByCardIssueAsync(string aSession, long aCardNumber, bool aActive)
        {
            LyrixApiReference.getUserCardDataByCardIssueRequest inValue = new LyrixApiReference.getUserCardDataByCardIssueRequest();
            inValue.aSession = aSession;
            inValue.aCardNumber = aCardNumber;
            inValue.aActive = aActive;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getUserCardDataByCardIssueAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<string> CreateTempPassRequestAsync(string aSession, string aData)
        {
            return base.Channel.CreateTempPassRequestAsync(aSession, aData);
        }
        
        public System.Threading.Tasks.Task unregisterMessageListenerAsync(string aSession)
        {
            return base.Channel.unregisterMessageListenerAsync(aSession);
        }
        
        public System.Threading.Tasks.Task registerMessageListenerAsync(string aSession, string aURL, string aPort, LyrixApiReference.IntegrationTimeInterval aIntegrationTimeInterval)
        {
            return base.Channel.registerMessageListenerAsync(aSession, aURL, aPort, aIntegrationTimeInterval);
        }
        
        public System.Threading.Tasks.Task changeReferenceObjectAsync(string aSession, string aId, string aLabel)
        {
            return base.Channel.changeReferenceObjectAsync(aSession, aId, aLabel);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.ObjectInfo> getObjectByObjectIDAsync(string aSession, LyrixApiReference.ObjectID aId)
        {
            return base.Channel.getObjectByObjectIDAsync(aSession, aId);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.ObjectID> getExternalObjectIDAsync(string aSession, string aLyrixID, string aSystemID)
        {
            return base.Channel.getExternalObjectIDAsync(aSession, aLyrixID, aSystemID);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.ObjectID> getUserByIssueAsync(string aSession, LyrixApiReference.ObjectID aIssueId)
        {
            return base.Channel.getUserByIssueAsync(aSession, aIssueId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getUsersByGalResponse> LyrixApiReference.CardlibIntegrationService2.getUsersByGalAsync(LyrixApiReference.getUsersByGalRequest request)
        {
            return base.Channel.getUsersByGalAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getUsersByGalResponse> getUsersByGalAsync(string aSession, LyrixApiReference.ObjectID[] aGalID, LyrixApiReference.BooleanObject isActive)
        {
            LyrixApiReference.getUsersByGalRequest inValue = new LyrixApiReference.getUsersByGalRequest();
            inValue.aSession = aSession;
            inValue.aGalID = aGalID;
            inValue.isActive = isActive;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getUsersByGalAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.ObjectInfo> getObjectByIDAsync(string aSession, string aId)
        {
            return base.Channel.getObjectByIDAsync(aSession, aId);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.ReferenceObjectRegistry> getReferenceObjectsAsync(string aSession)
        {
            return base.Channel.getReferenceObjectsAsync(aSession);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.ReferenceObject> addReferenceObjectAsync(string aSession, LyrixApiReference.ReferenceObject aParent, string aType, string aLabel)
        {
            return base.Channel.addReferenceObjectAsync(aSession, aParent, aType, aLabel);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getMessageDataResponse> LyrixApiReference.CardlibIntegrationService2.getMessageDataAsync(LyrixApiReference.getMessageDataRequest request)
        {
            return base.Channel.getMessageDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getMessageDataResponse> getMessageDataAsync(string aSession, int aCount)
        {
            LyrixApiReference.getMessageDataRequest inValue = new LyrixApiReference.getMessageDataRequest();
            inValue.aSession = aSession;
            inValue.aCount = aCount;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getMessageDataAsync(inValue);
        }
        
        public System.Threading.Tasks.Task releaseQueryAsync(string aSession, string queryId)
        {
            return base.Channel.releaseQueryAsync(aSession, queryId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.fetchMessagesResponse> LyrixApiReference.CardlibIntegrationService2.fetchMessagesAsync(LyrixApiReference.fetchMessagesRequest request)
        {
            return base.Channel.fetchMessagesAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.fetchMessagesResponse> fetchMessagesAsync(string aSession, int aCount)
        {
            LyrixApiReference.fetchMessagesRequest inValue = new LyrixApiReference.fetchMessagesRequest();
            inValue.aSession = aSession;
            inValue.aCount = aCount;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).fetchMessagesAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<string> prepareUsersCardDataAsync(string aSession, LyrixApiReference.UserData aFilter)
        {
            return base.Channel.prepareUsersCardDataAsync(aSession, aFilter);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.UsersCardDataPack> getUsersCardDataAsync(string aSession, int aCount, string queryId)
        {
            return base.Channel.getUsersCardDataAsync(aSession, aCount, queryId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getObjectByTypeResponse> LyrixApiReference.CardlibIntegrationService2.getObjectByTypeAsync(LyrixApiReference.getObjectByTypeRequest request)
        {
            return base.Channel.getObjectByTypeAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getObjectByTypeResponse> getObjectByTypeAsync(string aSession, string aType, string aSystemID)
        {
            LyrixApiReference.getObjectByTypeRequest inValue = new LyrixApiReference.getObjectByTypeRequest();
            inValue.aSession = aSession;
            inValue.aType = aType;
            inValue.aSystemID = aSystemID;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getObjectByTypeAsync(inValue);
        }
        
        public System.Threading.Tasks.Task setExternalIDAsync(string aSession, string aLyrixID, LyrixApiReference.ObjectID aExternalID)
        {
            return base.Channel.setExternalIDAsync(aSession, aLyrixID, aExternalID);
        }
        
        public System.Threading.Tasks.Task<string> getExternalIDAsync(string aSession, string aSystemID, string aPrimaryID)
        {
            return base.Channel.getExternalIDAsync(aSession, aSystemID, aPrimaryID);
        }
        
        public System.Threading.Tasks.Task<string> getLyriXIDAsync(string aSession, string aSystemID, string aPrimaryID, string aAdditionalID)
        {
            return base.Channel.getLyriXIDAsync(aSession, aSystemID, aPrimaryID, aAdditionalID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.updateDatasExResponse> LyrixApiReference.CardlibIntegrationService2.updateDatasExAsync(LyrixApiReference.updateDatasExRequest request)
        {
            return base.Channel.updateDatasExAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.updateDatasExResponse> updateDatasExAsync(string aSession, LyrixApiReference.UpdateResultInfoEx[] aUpdateResultInfos)
        {
            LyrixApiReference.updateDatasExRequest inValue = new LyrixApiReference.updateDatasExRequest();
            inValue.aSession = aSession;
            inValue.aUpdateResultInfos = aUpdateResultInfos;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).updateDatasExAsync(inValue);
        }
        
        public System.Threading.Tasks.Task cancelMessageQueryAsync(string aSession)
        {
            return base.Channel.cancelMessageQueryAsync(aSession);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.addReferenceObjectsResponse> LyrixApiReference.CardlibIntegrationService2.addReferenceObjectsAsync(LyrixApiReference.addReferenceObjectsRequest request)
        {
            return base.Channel.addReferenceObjectsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.addReferenceObjectsResponse> addReferenceObjectsAsync(string aSession, LyrixApiReference.ReferenceObjectInfo[] aReferenceObjectsInfo)
        {
            LyrixApiReference.addReferenceObjectsRequest inValue = new LyrixApiReference.addReferenceObjectsRequest();
            inValue.aSession = aSession;
            inValue.aReferenceObjectsInfo = aReferenceObjectsInfo;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).addReferenceObjectsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getUserCardDataResponse> LyrixApiReference.CardlibIntegrationService2.getUserCardDataAsync(LyrixApiReference.getUserCardDataRequest request)
        {
            return base.Channel.getUserCardDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getUserCardDataResponse> getUserCardDataAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aFilter)
        {
            LyrixApiReference.getUserCardDataRequest inValue = new LyrixApiReference.getUserCardDataRequest();
            inValue.aSession = aSession;
            inValue.aUserId = aUserId;
            inValue.aFilter = aFilter;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getUserCardDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getAccessLevelsResponse> LyrixApiReference.CardlibIntegrationService2.getAccessLevelsAsync(LyrixApiReference.getAccessLevelsRequest request)
        {
            return base.Channel.getAccessLevelsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getAccessLevelsResponse> getAccessLevelsAsync(string aSession, string aSystemID)
        {
            LyrixApiReference.getAccessLevelsRequest inValue = new LyrixApiReference.getAccessLevelsRequest();
            inValue.aSession = aSession;
            inValue.aSystemID = aSystemID;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getAccessLevelsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.changeCardDataResponse> LyrixApiReference.CardlibIntegrationService2.changeCardDataAsync(LyrixApiReference.changeCardDataRequest request)
        {
            return base.Channel.changeCardDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.changeCardDataResponse> changeCardDataAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.CardData aCardData, bool aActiveFilter)
        {
            LyrixApiReference.changeCardDataRequest inValue = new LyrixApiReference.changeCardDataRequest();
            inValue.aSession = aSession;
            inValue.aUserId = aUserId;
            inValue.aUserData = aUserData;
            inValue.aIssueId = aIssueId;
            inValue.aCardData = aCardData;
            inValue.aActiveFilter = aActiveFilter;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).changeCardDataAsync(inValue);
        }
        
        public System.Threading.Tasks.Task changeCardAsync(string aSession, LyrixApiReference.ObjectID aCardId, LyrixApiReference.CardData aCardData)
        {
            return base.Channel.changeCardAsync(aSession, aCardId, aCardData);
        }
        
        public System.Threading.Tasks.Task cancelObjectQueryAsync(string aSession, string aQueryId)
        {
            return base.Channel.cancelObjectQueryAsync(aSession, aQueryId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getActiveCardsResponse> LyrixApiReference.CardlibIntegrationService2.getActiveCardsAsync(LyrixApiReference.getActiveCardsRequest request)
        {
            return base.Channel.getActiveCardsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getActiveCardsResponse> getActiveCardsAsync(string aSession, string aSystemID)
        {
            LyrixApiReference.getActiveCardsRequest inValue = new LyrixApiReference.getActiveCardsRequest();
            inValue.aSession = aSession;
            inValue.aSystemID = aSystemID;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getActiveCardsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.createAccessLevelsResponse> LyrixApiReference.CardlibIntegrationService2.createAccessLevelsAsync(LyrixApiReference.createAccessLevelsRequest request)
        {
            return base.Channel.createAccessLevelsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.createAccessLevelsResponse> createAccessLevelsAsync(string aSession, LyrixApiReference.ObjectInfo[] aAccessLevels)
        {
            LyrixApiReference.createAccessLevelsRequest inValue = new LyrixApiReference.createAccessLevelsRequest();
            inValue.aSession = aSession;
            inValue.aAccessLevels = aAccessLevels;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).createAccessLevelsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getUserFieldInfoResponse> LyrixApiReference.CardlibIntegrationService2.getUserFieldInfoAsync(LyrixApiReference.getUserFieldInfoRequest request)
        {
            return base.Channel.getUserFieldInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getUserFieldInfoResponse> getUserFieldInfoAsync(string aSession)
        {
            LyrixApiReference.getUserFieldInfoRequest inValue = new LyrixApiReference.getUserFieldInfoRequest();
            inValue.aSession = aSession;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getUserFieldInfoAsync(inValue);
        }
        
        public System.Threading.Tasks.Task deactivateIssueAsync(string aSession, LyrixApiReference.ObjectID aIssueId)
        {
            return base.Channel.deactivateIssueAsync(aSession, aIssueId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getCardFieldInfoResponse> LyrixApiReference.CardlibIntegrationService2.getCardFieldInfoAsync(LyrixApiReference.getCardFieldInfoRequest request)
        {
            return base.Channel.getCardFieldInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getCardFieldInfoResponse> getCardFieldInfoAsync(string aSession)
        {
            LyrixApiReference.getCardFieldInfoRequest inValue = new LyrixApiReference.getCardFieldInfoRequest();
            inValue.aSession = aSession;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getCardFieldInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getObjectAddFieldsValueResponse> LyrixApiReference.CardlibIntegrationService2.getObjectAddFieldsValueAsync(LyrixApiReference.getObjectAddFieldsValueRequest request)
        {
            return base.Channel.getObjectAddFieldsValueAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getObjectAddFieldsValueResponse> getObjectAddFieldsValueAsync(string aSession, LyrixApiReference.ObjectID aObjectID, LyrixApiReference.Field[] aFields)
        {
            LyrixApiReference.getObjectAddFieldsValueRequest inValue = new LyrixApiReference.getObjectAddFieldsValueRequest();
            inValue.aSession = aSession;
            inValue.aObjectID = aObjectID;
            inValue.aFields = aFields;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getObjectAddFieldsValueAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getObjectAddFieldsInfoResponse> LyrixApiReference.CardlibIntegrationService2.getObjectAddFieldsInfoAsync(LyrixApiReference.getObjectAddFieldsInfoRequest request)
        {
            return base.Channel.getObjectAddFieldsInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getObjectAddFieldsInfoResponse> getObjectAddFieldsInfoAsync(string aSession, string aObjectType)
        {
            LyrixApiReference.getObjectAddFieldsInfoRequest inValue = new LyrixApiReference.getObjectAddFieldsInfoRequest();
            inValue.aSession = aSession;
            inValue.aObjectType = aObjectType;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getObjectAddFieldsInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.changeCardsDataResponse> LyrixApiReference.CardlibIntegrationService2.changeCardsDataAsync(LyrixApiReference.changeCardsDataRequest request)
        {
            return base.Channel.changeCardsDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.changeCardsDataResponse> changeCardsDataAsync(string aSession, LyrixApiReference.ChangeCardDataInfo[] aChangeCardsDataInfo)
        {
            LyrixApiReference.changeCardsDataRequest inValue = new LyrixApiReference.changeCardsDataRequest();
            inValue.aSession = aSession;
            inValue.aChangeCardsDataInfo = aChangeCardsDataInfo;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).changeCardsDataAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<bool> isExistAsync(string aSession, LyrixApiReference.ObjectID aObjectId)
        {
            return base.Channel.isExistAsync(aSession, aObjectId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LyrixApiReference.getUserDataResponse> LyrixApiReference.CardlibIntegrationService2.getUserDataAsync(LyrixApiReference.getUserDataRequest request)
        {
            return base.Channel.getUserDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<LyrixApiReference.getUserDataResponse> getUserDataAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aFilter)
        {
            LyrixApiReference.getUserDataRequest inValue = new LyrixApiReference.getUserDataRequest();
            inValue.aSession = aSession;
            inValue.aUserId = aUserId;
            inValue.aFilter = aFilter;
            return ((LyrixApiReference.CardlibIntegrationService2)(this)).getUserDataAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
       
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.CardlibIntegrationService2Port))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.AllowCookies = true;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
     
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.CardlibIntegrationService2Port))
            {
                return new System.ServiceModel.EndpointAddress("http://192.168.88.21:1234/AxisWebApp/services/CardlibIntegrationService2Port");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
     
        private static System.ServiceModel.Channels.Binding GetDefaultBinding()
        {
            return CardlibIntegrationService2Client.GetBindingForEndpoint(EndpointConfiguration.CardlibIntegrationService2Port);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress()
        {
            return CardlibIntegrationService2Client.GetEndpointAddress(EndpointConfiguration.CardlibIntegrationService2Port);
        }
        
        public enum EndpointConfiguration
        {
            
            CardlibIntegrationService2Port,
        }
    }
}
