/*
 * Async read contract: one item by id, or all, with optional forceRefresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace test
{
    public interface IDataStore<T>
    {
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
