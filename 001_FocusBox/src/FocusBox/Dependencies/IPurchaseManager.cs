using System.Threading.Tasks;
using FocusBox.Store;

namespace FocusBox.Dependencies
{
    public interface IPurchaseManager
    {
        /// <summary>
        /// Takes a store type here, and ValidateStoreTokenStatus takes its own.
        /// </summary>
        Task Initialize(ILogTracer tracer, StoreType storeType);

        Task GetStoreStatus();

        Task ValidateStoreTokenStatus(StoreType storeType);
    }
}
