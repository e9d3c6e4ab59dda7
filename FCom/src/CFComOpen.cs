/*
 * Common base for the link types. Each subclass reports its enumOpenType and implements open,
 * close and the connection test. The base holds the bus address, the last error text that
 * GetErrorText returns, and the time of last use that ResetDateOfLastUse refreshes.
 */
using System;

namespace FCom
{
    public enum enumOpenType { com, ip }

    /// <summary>
    /// A link to the field bus: over a serial line (CFComComOpen) or over IP (CFComIPOpen).
    /// </summary>
    public abstract class CFComOpen : IDisposable
    {
        protected Guid m_guidAsNet;
        public uint m_iNovaMaster_Adress;
        public string m_strErrorText = "";
        /// <summary>
        /// Starts at construction, so idle time counts from creation until the first use.
        /// </summary>
        protected DateTime m_dateOfLastUse = DateTime.Now;

        protected CFComOpen(Guid guidAsNet)
        {
            m_guidAsNet = guidAsNet;
        }

        public abstract int ConnectOpen();
        public abstract void ConnectClose();
        public abstract bool IsConnected();
        public abstract enumOpenType OpenType { get; }

        public string GetErrorText()
        {
            return m_strErrorText;
        }

        public void ResetDateOfLastUse()
        {
            m_dateOfLastUse = DateTime.Now;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Standard dispose pattern: subclasses override Dispose(bool) to release their
        /// connections.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
