/*
 * Base for hardware data providers. Every hook is a virtual no-op, and DetectChange and
 * IsRegistered return false unless a subclass overrides them. Collector starts null.
 */
using valderen.Dravonix.Model;

namespace ClientAP.Hardware
{
    public class DataProvider
    {
        public DataProvider()
        {
            Collector = null;
        }

        public bool NeedReport { get; set; }
        public PowerDeviceWarp Collector { get; set; }
        protected bool m_bDataException = false;

        public virtual void Initial()
        {
        }

        public virtual void Capture()
        {
        }

        public virtual bool DetectChange()
        {
            return false;
        }

        public virtual bool IsRegistered()
        {
            return false;
        }

        protected virtual void VerifyUpdateInfo()
        {
        }

        public virtual void ResetInfo()
        {
        }
    }
}
