namespace Jalnetor.Metadata.Data.Enums
{
    /// <summary>
    /// The coded values stored in the metadata database.
    /// </summary>
    public static class StaticValues
    {
        /// <summary>
        /// The status of a document control log.
        /// </summary>
        public enum DocumentStatus
        {
            Sent = 1,
            CompletedWithErrors = 2,
            Ignored = 3,
            ReadyToPrint = 4,
            AwaitingPrintPermission = 5,
            InProgress = 6,
            PrintProcessStarted = 7,
            Emailed = 8,
            EmailFailed = 9,
            Archived = 10
        }

        /// <summary>
        /// The level of a metadata document: 1-3 product documents, 4-5 accounting company, 6 name
        /// usage type, 7-8 ledger account.
        /// </summary>
        public enum DocumentLevel
        {
            ProductLineOfBusiness = 1,
            ProductClaimType = 2,
            ProductPolicy = 3,
            AccountingCompany = 4,
            AccountingCompanyOperation = 5,
            NameUsageType = 6,
            LedgerAccount = 7,
            LedgerAccountBucket = 8
        }

        /// <summary>
        /// The level of an error log message.
        /// </summary>
        public enum MessageLevel
        {
            Error = 1
        }

        /// <summary>
        /// How a document is generated.
        /// </summary>
        public enum DocumentGenerationType
        {
            Interactive = 1,
            NonInteractive = 2
        }

        /// <summary>
        /// How a document is printed.
        /// </summary>
        public enum DocumentPrintAction
        {
            ManualPrint = 1
        }

        /// <summary>
        /// What a production run does to the document's draft status.
        /// </summary>
        public enum DocumentFinalizationAction
        {
            Finalize = 1,
            NotDraft = 2
        }

        /// <summary>
        /// The draft status of a document.
        /// </summary>
        public enum DocumentDraftStatus
        {
            NotDraft = 1,
            FinalVersion = 2
        }

        /// <summary>
        /// What triggers the creation of a document.
        /// </summary>
        public enum CreationEventTriggerType
        {
        }
    }
}
