namespace HybridStoreTester.HS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="HS.IHybridStore")]
    internal interface IHybridStore {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/WriteFile", ReplyAction="http://tempuri.org/IHybridStore/WriteFileResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/WriteFileHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        HsWriteResponse WriteFile(HsWriteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/WriteFile", ReplyAction="http://tempuri.org/IHybridStore/WriteFileResponse")]
        System.Threading.Tasks.Task<HsWriteResponse> WriteFileAsync(HsWriteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ReadFile", ReplyAction="http://tempuri.org/IHybridStore/ReadFileResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/ReadFileHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        HsReadResponse ReadFile(HsReadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ReadFile", ReplyAction="http://tempuri.org/IHybridStore/ReadFileResponse")]
        System.Threading.Tasks.Task<HsReadResponse> ReadFileAsync(HsReadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ReadFileRange", ReplyAction="http://tempuri.org/IHybridStore/ReadFileRangeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/ReadFileRangeHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        HsReadRangeResponse ReadFileRange(HsReadRangeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ReadFileRange", ReplyAction="http://tempuri.org/IHybridStore/ReadFileRangeResponse")]
        System.Threading.Tasks.Task<HsReadRangeResponse> ReadFileRangeAsync(HsReadRangeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ReadInfo", ReplyAction="http://tempuri.org/IHybridStore/ReadInfoResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/ReadInfoHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        HsInfoResponse ReadInfo(HsReadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ReadInfo", ReplyAction="http://tempuri.org/IHybridStore/ReadInfoResponse")]
        System.Threading.Tasks.Task<HsInfoResponse> ReadInfoAsync(HsReadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/VerifyFile", ReplyAction="http://tempuri.org/IHybridStore/VerifyFileResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/VerifyFileHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        HsVerificationResponse VerifyFile(HsReadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/VerifyFile", ReplyAction="http://tempuri.org/IHybridStore/VerifyFileResponse")]
        System.Threading.Tasks.Task<HsVerificationResponse> VerifyFileAsync(HsReadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ChangeRetentionTime", ReplyAction="http://tempuri.org/IHybridStore/ChangeRetentionTimeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/ChangeRetentionTimeHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ChangeRetentionTimeResponse ChangeRetentionTime(ChangeRetentionTimeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ChangeRetentionTime", ReplyAction="http://tempuri.org/IHybridStore/ChangeRetentionTimeResponse")]
        System.Threading.Tasks.Task<ChangeRetentionTimeResponse> ChangeRetentionTimeAsync(ChangeRetentionTimeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/DeleteFile", ReplyAction="http://tempuri.org/IHybridStore/DeleteFileResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/DeleteFileHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        DeleteFileResponse DeleteFile(DeleteFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/DeleteFile", ReplyAction="http://tempuri.org/IHybridStore/DeleteFileResponse")]
        System.Threading.Tasks.Task<DeleteFileResponse> DeleteFileAsync(DeleteFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/DuplicateFile", ReplyAction="http://tempuri.org/IHybridStore/DuplicateFileResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/DuplicateFileHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        HsWriteResponse DuplicateFile(HsDuplicateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/DuplicateFile", ReplyAction="http://tempuri.org/IHybridStore/DuplicateFileResponse")]
        System.Threading.Tasks.Task<HsWriteResponse> DuplicateFileAsync(HsDuplicateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/UploadStart", ReplyAction="http://tempuri.org/IHybridStore/UploadStartResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/UploadStartHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UploadStartResponse UploadStart(UploadStartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/UploadStart", ReplyAction="http://tempuri.org/IHybridStore/UploadStartResponse")]
        System.Threading.Tasks.Task<UploadStartResponse> UploadStartAsync(UploadStartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/UploadPart", ReplyAction="http://tempuri.org/IHybridStore/UploadPartResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/UploadPartHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UploadPartResponse UploadPart(UploadPartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/UploadPart", ReplyAction="http://tempuri.org/IHybridStore/UploadPartResponse")]
        System.Threading.Tasks.Task<UploadPartResponse> UploadPartAsync(UploadPartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/WriteUploads", ReplyAction="http://tempuri.org/IHybridStore/WriteUploadsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/WriteUploadsHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WriteUploadsResponse WriteUploads(WriteUploadsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/WriteUploads", ReplyAction="http://tempuri.org/IHybridStore/WriteUploadsResponse")]
        System.Threading.Tasks.Task<WriteUploadsResponse> WriteUploadsAsync(WriteUploadsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/DownloadPart", ReplyAction="http://tempuri.org/IHybridStore/DownloadPartResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/DownloadPartHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        DownloadPartResponse DownloadPart(DownloadPartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/DownloadPart", ReplyAction="http://tempuri.org/IHybridStore/DownloadPartResponse")]
        System.Threading.Tasks.Task<DownloadPartResponse> DownloadPartAsync(DownloadPartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ListSchemes", ReplyAction="http://tempuri.org/IHybridStore/ListSchemesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(HybridStoreFault), Action="http://tempuri.org/IHybridStore/ListSchemesHybridStoreFaultFault", Name="HybridStoreFault", Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ListSchemesResponse ListSchemes(ListSchemesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHybridStore/ListSchemes", ReplyAction="http://tempuri.org/IHybridStore/ListSchemesResponse")]
        System.Threading.Tasks.Task<ListSchemesResponse> ListSchemesAsync(ListSchemesRequest request);
    }
}
