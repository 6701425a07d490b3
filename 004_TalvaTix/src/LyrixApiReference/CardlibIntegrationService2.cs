namespace LyrixApiReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://cardlibrary2.webservices.integration.css.aamsystems.com", ConfigurationName="LyrixApiReference.CardlibIntegrationService2")]
    public interface CardlibIntegrationService2 {
        
        // CODEGEN: Generating message contract since element name getCards from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getCardsResponse> getCardsAsync(LyrixApiReference.getCardsRequest request);
        
        // CODEGEN: Generating message contract since element name updateDatas from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.updateDatasResponse> updateDatasAsync(LyrixApiReference.updateDatasRequest request);
        
        // CODEGEN: Generating message contract since element name getObjects from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getObjectsResponse> getObjectsAsync(LyrixApiReference.getObjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="logonReturn")]
        System.Threading.Tasks.Task<string> logonAsync(string aUserName, string aPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.LicenseException), Action="", Name="fault3"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="logonReturn")]
        System.Threading.Tasks.Task<string> logonDeviceAsync(string aUserName, string aPassword, string aDeviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getUserCountReturn")]
        System.Threading.Tasks.Task<int> getUserCountAsync(string aSession, string aName);
        
        // CODEGEN: Generating message contract since element name sendMessages from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.sendMessagesResponse> sendMessagesAsync(LyrixApiReference.sendMessagesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task logoffAsync(string aSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getLyrixVersionReturn")]
        System.Threading.Tasks.Task<string> getLyrixVersionAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getUsersReturn")]
        System.Threading.Tasks.Task<string> getUsersAsync(string aSession, string aSystemID);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getCardCurrentIssueReturn")]
        System.Threading.Tasks.Task<string> getCardCurrentIssueAsync(string aSession, long aCardNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="updateDataReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.UpdateResult> updateDataAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData, LyrixApiReference.ObjectID aIssueId, bool aActive, LyrixApiReference.ObjectID aCardId, LyrixApiReference.CardData aCardData);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task deleteObjectAsync(string aSession, LyrixApiReference.ObjectID aID);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task changePassStateAsync(string aSession, LyrixApiReference.ObjectID aIssueID, string aState);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task getMessagesAsync(string aSession, LyrixApiReference.IntegrationTimeInterval aIntegrationTimeInterval);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task registerForMessagesAsync(string aSession, LyrixApiReference.IntegrationTimeInterval aIntegrationTimeInterval);
        
        // CODEGEN: Generating message contract since element name createIssues from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.createIssuesResponse> createIssuesAsync(LyrixApiReference.createIssuesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task changeIssueAsync(string aSession, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.CardData aCardData, bool aActiveFilter);
        
        // CODEGEN: Generating message contract since element name changeIssues from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.changeIssuesResponse> changeIssuesAsync(LyrixApiReference.changeIssuesRequest request);
        
        // CODEGEN: Generating message contract since element name changeUsers from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.changeUsersResponse> changeUsersAsync(LyrixApiReference.changeUsersRequest request);
        
        // CODEGEN: Generating message contract since element name createCards from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.createCardsResponse> createCardsAsync(LyrixApiReference.createCardsRequest request);
        
        // CODEGEN: Generating message contract since element name changeUser from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.changeUserResponse> changeUserAsync(LyrixApiReference.changeUserRequest request);
        
        // CODEGEN: Generating message contract since element name issueCards from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.issueCardsResponse> issueCardsAsync(LyrixApiReference.issueCardsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="createUserReturn")]
        System.Threading.Tasks.Task<string> createUserAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="createUserWithContainerReturn")]
        System.Threading.Tasks.Task<string> createUserWithContainerAsync(string aSession, string aContainerId, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="createIssueReturn")]
        System.Threading.Tasks.Task<string> createIssueAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.ObjectID aCardId, LyrixApiReference.CardData aCardData);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="updateDataExReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.UpdateResult> updateDataExAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.UserData aUserData, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.BooleanObject aActive, LyrixApiReference.ObjectID aCardId, LyrixApiReference.CardData aCardData);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="issueCardReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.IssueInfo> issueCardAsync(string aSession, LyrixApiReference.ObjectID aUserId, LyrixApiReference.ObjectID aIssueId, LyrixApiReference.ObjectID aCardId, LyrixApiReference.UserData aUserData, LyrixApiReference.CardData aCardData);
        
        // CODEGEN: Generating message contract since element name returnCard from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.returnCardResponse> returnCardAsync(LyrixApiReference.returnCardRequest request);
        
        // CODEGEN: Generating message contract since element name createUsers from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.createUsersResponse> createUsersAsync(LyrixApiReference.createUsersRequest request);
        
        // CODEGEN: Generating message contract since element name getUserCardDataByCardIssue from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getUserCardDataByCardIssueResponse> getUserCardDataByCardIssueAsync(LyrixApiReference.getUserCardDataByCardIssueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="CreateTempPassRequestReturn")]
        System.Threading.Tasks.Task<string> CreateTempPassRequestAsync(string aSession, string aData);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task unregisterMessageListenerAsync(string aSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task registerMessageListenerAsync(string aSession, string aURL, string aPort, LyrixApiReference.IntegrationTimeInterval aIntegrationTimeInterval);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task changeReferenceObjectAsync(string aSession, string aId, string aLabel);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getObjectByObjectIDReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.ObjectInfo> getObjectByObjectIDAsync(string aSession, LyrixApiReference.ObjectID aId);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getExternalObjectIDReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.ObjectID> getExternalObjectIDAsync(string aSession, string aLyrixID, string aSystemID);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getUserByIssueReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.ObjectID> getUserByIssueAsync(string aSession, LyrixApiReference.ObjectID aIssueId);
        
        // CODEGEN: Generating message contract since element name getUsersByGal from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getUsersByGalResponse> getUsersByGalAsync(LyrixApiReference.getUsersByGalRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getObjectByIDReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.ObjectInfo> getObjectByIDAsync(string aSession, string aId);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getReferenceObjectsReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.ReferenceObjectRegistry> getReferenceObjectsAsync(string aSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="addReferenceObjectReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.ReferenceObject> addReferenceObjectAsync(string aSession, LyrixApiReference.ReferenceObject aParent, string aType, string aLabel);
        
        // CODEGEN: Generating message contract since element name getMessageData from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getMessageDataResponse> getMessageDataAsync(LyrixApiReference.getMessageDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task releaseQueryAsync(string aSession, string queryId);
        
        // CODEGEN: Generating message contract since element name fetchMessages from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.fetchMessagesResponse> fetchMessagesAsync(LyrixApiReference.fetchMessagesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="queryId")]
        System.Threading.Tasks.Task<string> prepareUsersCardDataAsync(string aSession, LyrixApiReference.UserData aFilter);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getUsersCardDataReturn")]
        System.Threading.Tasks.Task<LyrixApiReference.UsersCardDataPack> getUsersCardDataAsync(string aSession, int aCount, string queryId);
        
        // CODEGEN: Generating message contract since element name getObjectByType from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getObjectByTypeResponse> getObjectByTypeAsync(LyrixApiReference.getObjectByTypeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task setExternalIDAsync(string aSession, string aLyrixID, LyrixApiReference.ObjectID aExternalID);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getExternalIDReturn")]
        System.Threading.Tasks.Task<string> getExternalIDAsync(string aSession, string aSystemID, string aPrimaryID);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getLyriXReturn")]
        System.Threading.Tasks.Task<string> getLyriXIDAsync(string aSession, string aSystemID, string aPrimaryID, string aAdditionalID);
        
        // CODEGEN: Generating message contract since element name updateDatasEx from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.updateDatasExResponse> updateDatasExAsync(LyrixApiReference.updateDatasExRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task cancelMessageQueryAsync(string aSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.addReferenceObjectsResponse> addReferenceObjectsAsync(LyrixApiReference.addReferenceObjectsRequest request);
        
        // CODEGEN: Generating message contract since element name getUserCardData from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getUserCardDataResponse> getUserCardDataAsync(LyrixApiReference.getUserCardDataRequest request);
        
        // CODEGEN: Generating message contract since element name getAccessLevels from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getAccessLevelsResponse> getAccessLevelsAsync(LyrixApiReference.getAccessLevelsRequest request);
        
        // CODEGEN: Generating message contract since element name changeCardData from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.changeCardDataResponse> changeCardDataAsync(LyrixApiReference.changeCardDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task changeCardAsync(string aSession, LyrixApiReference.ObjectID aCardId, LyrixApiReference.CardData aCardData);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task cancelObjectQueryAsync(string aSession, string aQueryId);
        
        // CODEGEN: Generating message contract since element name getActiveCards from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getActiveCardsResponse> getActiveCardsAsync(LyrixApiReference.getActiveCardsRequest request);
        
        // CODEGEN: Generating message contract since element name createAccessLevels from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.createAccessLevelsResponse> createAccessLevelsAsync(LyrixApiReference.createAccessLevelsRequest request);
        
        // CODEGEN: Generating message contract since element name getUserFieldInfo from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getUserFieldInfoResponse> getUserFieldInfoAsync(LyrixApiReference.getUserFieldInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task deactivateIssueAsync(string aSession, LyrixApiReference.ObjectID aIssueId);
        
        // CODEGEN: Generating message contract since element name getCardFieldInfo from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getCardFieldInfoResponse> getCardFieldInfoAsync(LyrixApiReference.getCardFieldInfoRequest request);
        
        // CODEGEN: Generating message contract since element name getObjectAddFieldsValue from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ObjectNotExistException), Action="", Name="fault2"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getObjectAddFieldsValueResponse> getObjectAddFieldsValueAsync(LyrixApiReference.getObjectAddFieldsValueRequest request);
        
        // CODEGEN: Generating message contract since element name getObjectAddFieldsInfo from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getObjectAddFieldsInfoResponse> getObjectAddFieldsInfoAsync(LyrixApiReference.getObjectAddFieldsInfoRequest request);
        
        // CODEGEN: Generating message contract since element name changeCardsData from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.changeCardsDataResponse> changeCardsDataAsync(LyrixApiReference.changeCardsDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="isExistReturn")]
        System.Threading.Tasks.Task<bool> isExistAsync(string aSession, LyrixApiReference.ObjectID aObjectId);
        
        // CODEGEN: Generating message contract since element name getUserData from namespace http://cardlibrary2.webservices.integration.css.aamsystems.com is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.IncorrectLogonException), Action="", Name="fault"), 
         System.ServiceModel.FaultContractAttribute(typeof(LyrixApiReference.ProcessingError), Action="", Name="fault1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.IntegrationException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LyrixApiReference.ObjectInfo))]
        System.Threading.Tasks.Task<LyrixApiReference.getUserDataResponse> getUserDataAsync(LyrixApiReference.getUserDataRequest request);
    }
}
