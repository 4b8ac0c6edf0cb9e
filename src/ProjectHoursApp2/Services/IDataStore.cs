/*
 * Defines a generic asynchronous store for items of type T. Add, update and delete return success
 * flags, and items are fetched by string id or listed, with an option to force a refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProjectHoursApp2.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
