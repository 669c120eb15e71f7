using System;

namespace BririDor.Hardware.Windows.Transfer
{
    /// <summary>
    /// A report held by the BririDor server: the phone opens it with <see cref="Code"/> until
    /// <see cref="ExpiresAt"/>.
    /// </summary>
    internal sealed class TransferSession
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public DateTimeOffset ExpiresAt { get; set; }
        public bool IsExpired => DateTimeOffset.Now >= ExpiresAt;
    }
}
