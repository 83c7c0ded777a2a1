// Stand-in for the connection to the storage service (IAStorUtil.Remoting). The service is a host
// that commands the disks and their driver; it is not rebuilt and not on this machine, so this
// plain stand-in gives no model, and accepts each action it is sent without changing one.
using System.IO;
using System.Windows.Threading;
using IAStorUtil.StorageAction;

namespace IAStorUtil.Remoting
{
    public static class ServiceConnection
    {
        /// <summary>
        /// The service's model; none, since there is no service.
        /// </summary>
        public static SystemData DataModel
        {
            get { return null; }
        }

        /// <summary>
        /// Accepts the action: its Error is NoError. A null action is no action and is refused.
        /// </summary>
        public static bool ApplyAction(ref BaseAction action)
        {
            if (action == null)
            {
                return false;
            }

            action.Error = SdiError.NoError;
            return true;
        }
    }

    /// <summary>
    /// Keeps a model in step with the service's on the dispatcher's thread.
    /// </summary>
    public class ObservableTranslator
    {
        public ObservableTranslator(Dispatcher dispatcher)
        {
            throw new FileNotFoundException("The storage service is not on this machine.");
        }

        public SystemData Data { get; private set; }
    }
}
