// Stand-in for CoreWCF (not served here): the service-model attributes, faults and the caller's
// security context that HybridStoreManager uses. It serves no SOAP, so no call ever runs
// through it.
using System;
using System.Security.Principal;

namespace CoreWCF
{
    public enum InstanceContextMode
    {
        PerSession,
        PerCall,
        Single
    }

    public enum ConcurrencyMode
    {
        Single,
        Reentrant,
        Multiple
    }

    public enum ImpersonationOption
    {
        NotAllowed,
        Allowed,
        Required
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public InstanceContextMode InstanceContextMode { get; set; } = InstanceContextMode.PerSession;
        public ConcurrencyMode ConcurrencyMode { get; set; } = ConcurrencyMode.Single;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OperationBehaviorAttribute : Attribute
    {
        public ImpersonationOption Impersonation { get; set; } = ImpersonationOption.NotAllowed;
    }

    /// <summary>
    /// The text a fault gives as its reason.
    /// </summary>
    public class FaultReason
    {
        private readonly string text;

        public FaultReason(string text)
        {
            this.text = text ?? throw new ArgumentNullException(nameof(text));
        }

        public override string ToString() => text;
    }

    public class FaultException : Exception
    {
        public FaultException(FaultReason reason) : base(reason.ToString())
        {
            Reason = reason;
        }

        public FaultReason Reason { get; }
    }

    /// <summary>
    /// A fault that carries a detail object to the client.
    /// </summary>
    public class FaultException<TDetail> : FaultException
    {
        public FaultException(TDetail detail) : this(detail, new FaultReason(typeof(TDetail).Name))
        {
        }

        public FaultException(TDetail detail, string reason) : this(detail, new FaultReason(reason ?? string.Empty))
        {
        }

        public FaultException(TDetail detail, FaultReason reason) : base(reason)
        {
            Detail = detail;
        }

        public TDetail Detail { get; }
    }

    /// <summary>
    /// The security context of the calling client. No call runs through this stand-in, so there is
    /// no current context.
    /// </summary>
    public class ServiceSecurityContext
    {
        public ServiceSecurityContext(WindowsIdentity windowsIdentity)
        {
            WindowsIdentity = windowsIdentity;
        }

        public static ServiceSecurityContext Current { get; }

        public bool IsAnonymous => WindowsIdentity == null;

        public WindowsIdentity WindowsIdentity { get; }
    }
}
