// Stand-in for the Fenlalio common library's business transactions: the context a transaction runs in.
using System;
using Fenlalio.CommonLibrary.Common;

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    public class ApplicationInfo
    {
        public DateTime ClientApplicationDateTime { get; set; }
        public ApplicationNamesEnum ClientApplicationName { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }
        public string LoggedCompanyCode { get; set; }
    }

    public class ProcessInfo
    {
        public string ProcessCodeBuyerSide { get; set; }
        public string DocumentIdentifier { get; set; }
        public string DocumentType { get; set; }
    }

    public class BusinessTransaction
    {
        // The context of the transaction begun last.
        public static BusinessTransaction CurrentContext { get; private set; }

        public BusinessTransaction(string code, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo, bool isReadOnly)
        {
            CurrentContext = this;
        }
    }

    public abstract class BusinessTransactionBase<TInput> : IDisposable
    {
        public TInput Input { get; set; }

        public abstract void Execute();

        public void Dispose()
        {
        }
    }
}
